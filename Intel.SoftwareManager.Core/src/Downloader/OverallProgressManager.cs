namespace Intel.SoftwareManager.Core.Downloader
{
    /// <summary>
    /// Core creates it; nothing in the library calls it yet.
    /// </summary>
    public class OverallProgressManager
    {
    }
}
