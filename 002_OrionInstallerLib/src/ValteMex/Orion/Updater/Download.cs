/*
 * Downloads a URL asynchronously into a temporary file, then moves it to a temp-folder file named
 * after the URL, or to a fresh temporary name. A DownloadFileRequestState carries the request,
 * buffer, byte count and retry budget through the chain of BeginGetResponse, GetResponse, repeated
 * BeginRead and ReadCallback. Failures go to Retry, which waits five seconds and resumes with a
 * range request from the bytes already written, up to three times. The state's callback is invoked
 * once the file is in place, or with Filename set to null once retries are used up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Threading;
using OrionInstallerLib.Downloader.Models;
using System.Configuration;

namespace ValteMex.Orion.Updater
{
    public class Download
    {
        const int BUFFER_SIZE = 4096; //4096 recomended by TCP RFC 2581

        public DownloadFileRequestState DownloadUrl(string url, DownloadedDataUpdated callback, Context context)
        {
            int maxDownloadTimeMS = 30000;
            // When the ADDownloadTimeout app setting parses as an integer, it becomes the request
            // timeout in milliseconds; otherwise the request keeps its default timeout.
            string adDownloadTimeoutStr = ConfigurationManager.AppSettings["ADDownloadTimeout"];
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            if (Int32.TryParse(adDownloadTimeoutStr, out maxDownloadTimeMS)){
                webRequest.Timeout = maxDownloadTimeMS;
            }

            if (!String.IsNullOrEmpty(context.Username))
            {
                // Proxy credentials are set only when the context gives a user name.
                webRequest.Proxy.Credentials = new NetworkCredential(context.Username, context.Password);
            }

            byte[] bytes = new byte[BUFFER_SIZE];

            //get destination file name
            string filename = Path.Combine(Path.GetTempPath(), Path.GetFileName(url));
            try
            {
                // FileInfo throws on a name with characters invalid in a path, and the catch then
                // falls back to a fresh temporary file.
                var fi = new FileInfo(filename);
            }
            catch
            {
                filename = Path.GetTempFileName();
            }


            if (File.Exists(filename))
            {
                try
                {
                    // A leftover file of the same name is removed first; if it cannot be deleted,
                    // a fresh temporary name is used instead.
                    File.Delete(filename);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Unable to delete target:" + e);
                    filename = Path.GetTempFileName();
                }
            }

            // Bytes go to the state's own temporary OutputStream and reach Filename only at the
            // end; Retries = 3 allows three attempts after the first.
            var state = new DownloadFileRequestState(0) //Length Is Set On Retrieval of Response
            {
                Stream = null,
                Bytes = bytes,
                Url = url,
                DownloadedDataUpdated = callback,
                Instance = this,
                Filename = filename,
                Retries = 3,
                webRequest = webRequest,
                DownloadStarted = DateTime.UtcNow,
                Context = context
            };

            try
            {
                webRequest.BeginGetResponse(GetResponse, state);
            }
            catch (Exception ex)
            {
                Retry(state, ex);
            }

            return state;
        }



        /// <summary>
        /// Runs func on a new single-threaded-apartment thread and returns a task that completes
        /// when func returns, or faults with its exception.
        /// </summary>
        public static Task StartSTATask(Action func)
        {
            var tcs = new TaskCompletionSource<object>();
            var thread = new Thread(() =>
            {
                try
                {
                    func();

                    tcs.SetResult(null);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            return tcs.Task;
        }

        private void Retry(DownloadFileRequestState state, Exception ex = null)
        {
            if (ex != null)
            {
                state.Exceptions.Add(ex);
            }
            // Retries counts down to zero; at zero the failure is reported instead of retrying.
            if (state.Retries > 0)
            {
                state.Retries--;
                // wait a few seconds before retrying the download
                Thread.Sleep(5000);
                try
                {
                    int maxDownloadTimeMS = 30000;
                    string adDownloadTimeoutStr = ConfigurationManager.AppSettings["ADDownloadTimeout"]; 
                    state.webRequest = (HttpWebRequest) WebRequest.Create(state.Url);
                    if (Int32.TryParse(adDownloadTimeoutStr, out maxDownloadTimeMS))
                    {
                        state.webRequest.Timeout = maxDownloadTimeMS;
                    }
                    // AddRange asks the server for content from TotalBytesRead onward, so new
                    // bytes append to what OutputStream already holds: after 6000 bytes, the
                    // request starts at byte 6000.
                    state.webRequest.AddRange(state.TotalBytesRead);
                    if (!String.IsNullOrEmpty(state.Context.Username))
                    {
                        state.webRequest.Proxy.Credentials = new NetworkCredential(state.Context.Username, state.Context.Password);
                    }
                    state.webRequest.BeginGetResponse(GetResponse, state);
                }
                catch (Exception retryEx)
                {
                    // A failure to set up the new request consumes another retry the same way.
                    Retry(state, retryEx);
                }
            }
            else
            {
                // A null Filename is the failure signal to the callback, which receives the state
                // with its collected Exceptions.
                state.Filename = null;
                state.DownloadedDataUpdated(state);
            }
        }

        private void GetResponse(IAsyncResult asyncResult)
        {
            var state = (DownloadFileRequestState)asyncResult.AsyncState;
            try
            {
                // End the get response operation
                var response = state.webRequest.EndGetResponse(asyncResult);
                // Only the first response sets the length, so a resumed range response, which
                // reports only the remaining part, does not replace the full size.
                if (state.ContentLength==0)
                    state.ContentLength = response.ContentLength;
                var responseStream = response.GetResponseStream();
                state.Stream = responseStream;
                if (responseStream != null) responseStream.BeginRead(state.Bytes, 0, BUFFER_SIZE, ReadCallback, state);
            }
            catch (Exception ex)
            {
                (ex as WebException)?.Response?.Close();
                Retry(state, ex);                
            }
        }

        // The callback method that gets called when sufficient data is downloaded from the server
        // by the asynchronous read process
        private void ReadCallback(IAsyncResult iAsyncResult)
        {
            var state = (DownloadFileRequestState)iAsyncResult.AsyncState;
            try
            {
                if (state.Cancel)
                {
                    // Zeroing Retries makes the thrown exception end the download through Retry's
                    // failure branch instead of starting a new attempt.
                    state.Retries = 0;
                    throw new Exception("Download was cancelled by user.");
                }
                var responseStream = state.Stream;

                // Read data from the response stream
                int actualReadLength = responseStream.EndRead(iAsyncResult);

                // if data were successfully read continues the reading process from the web response

                if (actualReadLength > 0)
                {
                    // Only the bytes actually read are written; the buffer is then cleared and the
                    // next read is issued with the same callback, looping until a read returns 0.
                    state.OutputStream.Write(state.Bytes.Take(actualReadLength).ToArray(), 0, actualReadLength);
                    state.TotalBytesRead = state.TotalBytesRead + actualReadLength;
                    Array.Clear(state.Bytes, 0, state.Bytes.Length);
                    responseStream.BeginRead(state.Bytes, 0, BUFFER_SIZE, ReadCallback, state);
                }
                else
                {
                    responseStream.Close();
                    // A response without a length (-1) is taken as whole when its stream ends, unless
                    // a retry resumed it.
                    if (state.ContentLength >= 0 ? state.TotalBytesRead != state.ContentLength : state.Exceptions.Any())
                    {
                        // A length mismatch is not retried: for example, 9000 bytes against a
                        // ContentLength of 10000 fails at once.
                        state.Retries = 0;
                        throw new Exception("Content is corrupted.");
                    }
                    Console.WriteLine("Closing handle for file " + state.TempFile);

                    state.OutputStream.Flush();
                    state.OutputStream.Close();

                    Console.WriteLine("Moving to " + state.Filename);
                    // A fallback name from GetTempFileName already exists, empty.
                    File.Delete(state.Filename);
                    File.Move(state.TempFile, state.Filename);

                    // No more data to read
                    state.DownloadedDataUpdated(state);
                }
            }
            catch (Exception ex)
            {
                // The wrapper adds the byte count and elapsed time only when some data had
                // arrived.
                if (state.TotalBytesRead > 0)
                {
                    ex = new Exception(string.Format("Download failed, downloaded bytes: {0}, time spent: {1}",
                        state.TotalBytesRead, DateTime.UtcNow - state.DownloadStarted), ex);
                }
                state.Stream?.Close();
                Retry(state, ex);
            }
        }
    }
}
