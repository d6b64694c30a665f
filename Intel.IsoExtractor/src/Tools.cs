using System;
using System.IO;

namespace Intel.IsoExtractor
{
    /// <summary>
    /// Helpers shared by the extractor and the core library. Nothing here throws to the caller
    /// except GetDeviceFreeSpace; failures of the remove helpers are only logged.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// The exception's message followed by the messages of its inner exceptions.
        /// </summary>
        public static string GetExceptionMessage(Exception ex)
        {
            string message = ex.Message;
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                message += " ---> " + inner.Message;
            }
            return message;
        }

        /// <summary>
        /// A byte count as text in the largest unit it reaches, for example 1536 gives "1.50 KB".
        /// </summary>
        public static string ConvertBytesToGMKstring(double bytes)
        {
            const double c_KB = 1024;
            const double c_MB = c_KB * 1024;
            const double c_GB = c_MB * 1024;

            if (bytes >= c_GB) return string.Format("{0:0.00} GB", bytes / c_GB);
            if (bytes >= c_MB) return string.Format("{0:0.00} MB", bytes / c_MB);
            if (bytes >= c_KB) return string.Format("{0:0.00} KB", bytes / c_KB);
            return string.Format("{0} bytes", bytes);
        }

        /// <summary>
        /// Free bytes on the drive that holds path: the drive whose root is the longest start of
        /// the full path.
        /// </summary>
        public static ulong GetDeviceFreeSpace(string path)
        {
            string fullPath = Path.GetFullPath(path);
            DriveInfo device = null;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (fullPath.StartsWith(drive.Name, StringComparison.OrdinalIgnoreCase)
                    && (device == null || drive.Name.Length > device.Name.Length))
                {
                    device = drive;
                }
            }
            return device == null ? 0 : (ulong)device.AvailableFreeSpace;
        }

        public static void RemoveFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Log.LogWarning("Can not remove file " + path + ": " + GetExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Removes the folder only when it is empty, so its files must be removed first.
        /// </summary>
        public static void RemoveDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Log.LogWarning("Can not remove folder " + path + ": " + GetExceptionMessage(ex));
            }
        }

        /// <summary>
        /// The time left as hours, minutes and seconds, for example 3725 gives "01:02:05".
        /// </summary>
        public static string ETAString(double seconds)
        {
            TimeSpan left = TimeSpan.FromSeconds(Math.Ceiling(Math.Max(seconds, 0)));
            return string.Format("{0:00}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
        }
    }
}
