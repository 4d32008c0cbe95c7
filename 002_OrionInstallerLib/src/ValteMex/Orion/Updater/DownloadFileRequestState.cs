/*
 * Holds what one download needs between asynchronous callbacks: the open temporary output file,
 * the read buffer, byte counts, retry budget, current request and collected exceptions. Progress
 * and DownloadDurationEstimated derive from the byte counts and the start time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using OrionInstallerLib.Downloader.Models;

namespace ValteMex.Orion.Updater
{
    /// <summary>
    /// File request state, provides info about file download and progress.
    /// </summary>
    public class DownloadFileRequestState : IAsyncResult
    {
        public DownloadFileRequestState(int contentLength, string tempfile = null)
        {
            if (tempfile == null)
            {
                tempfile = Path.GetTempFileName();
            }
            TempFile = tempfile;
            Exceptions = new List<Exception>();
            // FileMode.Create truncates an existing file, so passing an existing tempfile starts
            // it from empty.
            this.OutputStream = new FileStream(tempfile, FileMode.Create, FileAccess.ReadWrite);
            ContentLength = contentLength;
        }

        public FileStream OutputStream { get; private set; }
        public string TempFile { get; private set; }

        public string Filename { get; set; }
        /// <summary>
        /// 0 until the first response sets it; -1 when the server sends no length.
        /// </summary>
        public long ContentLength { get; set; }

        /// <summary>
        /// get current progress of file in percentages
        /// </summary>
        public int Progress
        {
            get
            {
                if (ContentLength <= 0)
                {
                    return 0;
                }
                // Integer percent: for example, 2500 of 10000 bytes gives 25; 0 while the length
                // is unknown or non-positive.
                return (int)(TotalBytesRead * 100 / ContentLength);
            }
        }

        public Stream Stream { get; set; }

        public byte[] Bytes { get; set; }

        public long TotalBytesRead { get; set; }

        public string Url { get; set; }

        public DownloadedDataUpdated DownloadedDataUpdated { get; set; }

        public Download Instance { get; set; }

        /// <summary>
        /// Remaining extra attempts; Download starts it at 3 and counts it down.
        /// </summary>
        public int Retries { get; set; }

        public HttpWebRequest webRequest { get; set; }

        /// <summary>
        /// Set by a caller to stop the download at the next read callback.
        /// </summary>
        public bool Cancel { get; set; }

        public DateTime DownloadStarted { get; set; }

        public List<Exception> Exceptions { get; set; }

        public TimeSpan DownloadDurationEstimated
        {
            get
            {
                if(TotalBytesRead == 0 || ContentLength <= 0)
                {
                    return TimeSpan.Zero;
                }
                var elapsed = DateTime.UtcNow - DownloadStarted;
                // Scales elapsed time by total bytes over bytes read, then subtracts elapsed: 10 s
                // for 2500 of 10000 bytes projects 40 s, leaving 30 s.
                var remaining = TimeSpan.FromTicks((long)((double)elapsed.Ticks * ContentLength / TotalBytesRead) - elapsed.Ticks);
                return remaining;
            }
        }

        public bool IsCompleted { get; private set; }



        public WaitHandle AsyncWaitHandle { get; private set; }



        public object AsyncState { get; private set; }



        public bool CompletedSynchronously { get; private set; }

        public Context Context { get; set; }
    }
}
