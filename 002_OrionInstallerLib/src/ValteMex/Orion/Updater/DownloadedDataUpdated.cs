namespace ValteMex.Orion.Updater
{
    /// <summary>
    /// Raised with the request state once a download has ended, saved or failed.
    /// </summary>
    public delegate void DownloadedDataUpdated(DownloadFileRequestState download);
}
