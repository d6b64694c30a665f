/*
 * Writes typed, timestamped lines to one log file through a hidden static instance that the static
 * helpers wrap. Open must run before anything is recorded: until a file is open, and again after
 * Close, WriteLine drops every message. Each line carries the date, the time with milliseconds,
 * the managed thread id, a fixed-width type tag and the text. Exceptions from opening, writing and
 * closing are caught and discarded, so a logging failure doesn't stop the caller.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Intel.IsoExtractor
{
    public class Log 
    { 
        /// <summary>
        /// The single instance behind every static method; its two handles are the only log state.
        /// </summary>
        private static Log log=new Log();
        
        public enum MessageType 
        { 
            Message, 
            Error, 
            Warning 
        }; 
        
        /// <summary>
        /// Both handles are null whenever no file is open, and WriteLine tests only _fs, so the two
        /// are always set and cleared together.
        /// </summary>
        FileStream _fs;
        StreamWriter _sw;
                
        public Log()
        {
            _fs=null;
            _sw=null;
        }
        
        /// <summary>
        /// Only drops the references; the stream is flushed and closed by CloseLogFile.
        /// </summary>
        ~Log()
        {
            if(_fs!=null)
            {
                _fs=null;
                _sw=null;
            }
        }

        public void WriteLine(string msg,MessageType msgType)
        {
            // The message is formatted before the lock is taken, so only the write itself is
            // serialized between threads.
            string completeMess=MakeMessage(msg,msgType);
            
            // Locking the instance keeps lines written from different threads from interleaving
            // inside the writer.
            lock(this)
            {
                try
                {
                    if(_fs!=null) 
                    {
                        _sw.WriteLine(completeMess);
                    }
                }
                
                catch
                {}
            }
        }

        static string MakeMessage(string msg,MessageType msgType)
        {
            string completeMess="";
            
            DateTime time=DateTime.Now;

            switch(msgType)
            {
            case Log.MessageType.Message:
                completeMess += "MESSAGE";
                break;
                
            case Log.MessageType.Warning:
                completeMess += "WARNING";
                break;
                
            case Log.MessageType.Error:
                // The trailing spaces pad ERROR to the seven characters of MESSAGE and WARNING, so
                // the columns after the tag line up.
                completeMess += "ERROR  ";
                break;
            }
            
            try
            {
                // In a culture with a 24-hour long time format, a warning at 14:03:07 and 42 ms on
                // thread 5 gives "<date> 14:03:07.042 : 5 : WARNING : text", because {2:000} pads
                // 42 to 042.
                return String.Format("{0} {1}.{2:000} : {3} : {4} : {5}",
                                     time.ToShortDateString(),
                                     time.ToLongTimeString(),
                                     time.Millisecond,
                                     Thread.CurrentThread.ManagedThreadId,
                                     completeMess,
                                     msg);
            }
            
            catch
            {}
            
            // If formatting fails, only the type tag and the text are written.
            return completeMess + " : " + msg;
        }

        public bool OpenLogFile(string fileName)
        {
            // Dropping any earlier handles first means an empty name or a failed open leaves
            // logging off.
            _fs=null;
            _sw=null;
            
            // An empty name skips opening entirely. The method returns true either way, so callers
            // can't tell from the result whether a file was opened.
            if(fileName!="")
            {
                try
                {
                    // FileMode.Create truncates an existing log, and FileShare.ReadWrite lets
                    // other processes read the file while it is being written.
                    _fs=new FileStream(
                        fileName,
                        FileMode.Create, 
                        FileAccess.Write,
                        FileShare.ReadWrite);
                        
                    _sw=new StreamWriter(_fs,System.Text.Encoding.Default);
                    // Each line reaches the file as soon as it is written, so the log is complete
                    // up to the last message even if the process ends abruptly.
                    _sw.AutoFlush=true;
                    _sw.BaseStream.Seek(0, SeekOrigin.End);
                }
                
                catch
                {
                    _fs=null;
                    _sw=null;
                }
            }
            return true;
        }

        public bool CloseLogFile()
        {
            try
            {
                if(_fs!=null)
                {
                    // The writer is flushed before the underlying stream is closed, so buffered
                    // text reaches the file.
                    _sw.Flush();
                    _fs.Close();
                    _fs=null;
                    _sw=null;
                }
            }
            
            catch
            {}

            return true;
        }

        public static void LogMessage(string msg)
        {
            log.WriteLine(msg,Log.MessageType.Message);
        }
        
        public static void LogError(string msg)
        {
            log.WriteLine(msg,Log.MessageType.Error);
        }
        
        public static void LogWarning(string msg)
        {
            log.WriteLine(msg,Log.MessageType.Warning);
        }
        
        public static bool Open(string fileName)
        {
            return log.OpenLogFile(fileName);
        }
        
        public static bool Close()
        {
            return log.CloseLogFile();
        }
    }
}
