namespace ValteMex.Orion.Updater
{
    /// <summary>
    /// Raised with the request state whenever more download data has arrived.
    /// </summary>
    public delegate void DownloadedDataUpdated(DownloadFileRequestState download);
}
