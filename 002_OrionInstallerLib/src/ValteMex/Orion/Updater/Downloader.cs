/*
 * Tracks running downloads and lets Dispose block until every one has reported, through a shared
 * callback, that it finished or failed. Enqueue adds a Download and resets the event; the callback
 * removes it and sets the event when none remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OrionInstallerLib.Downloader.Models;

namespace ValteMex.Orion.Updater
{
    public class Downloader : IDisposable
    {
        protected List<Download> downloads = new List<Download>();
        /// <summary>
        /// Starts signaled, so Dispose returns at once when nothing was enqueued.
        /// </summary>
        private AutoResetEvent canDispose = new AutoResetEvent(true);
        protected object locker = new object();
        private Context context;

        public Downloader()
        {
            context = new Context();
        }

        public Downloader(Context context)
        {
            this.context = context;
        }

        public void Dispose()
        {
            this.canDispose.WaitOne();
        }

        public void DownloadedDataUpdated(DownloadFileRequestState download)
        {
            lock (locker)
            {
                if (downloads.Contains(download.Instance))
                {
                    // Each state's Instance is the Download added in Enqueue, which identifies the
                    // entry.
                    downloads.Remove(download.Instance);
                }
                if (!downloads.Any())
                {
                    canDispose.Set();
                }
            }
        }

        public DownloadFileRequestState Enqueue(string url)
        {
            var instance = new Download();

            lock (locker)
            {
                this.downloads.Add(instance);
                this.canDispose.Reset();
            }

            return instance.DownloadUrl(url, new DownloadedDataUpdated(this.DownloadedDataUpdated), this.context);
        }
    }
}
