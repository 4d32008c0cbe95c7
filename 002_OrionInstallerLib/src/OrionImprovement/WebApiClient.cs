/*
 * Small HTTP client for JSON calls and file uploads. Get and Post create a fresh WebClient per
 * call with UTF-8 encoding and strip NUL characters from responses. Their generic forms convert
 * between objects and JSON with JavaScriptSerializer. PostZipFile builds a POST HttpWebRequest
 * whose body is the file's bytes, then sends it and reports success as a bool, logging or
 * swallowing errors instead of throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;

using log4net;

namespace OrionInstallerLib.OrionImprovement
{
    public class WebApiClient
    {
        /// <summary>
        /// Throws ArgumentNullException for a null url. Network and deserialization errors
        /// propagate. The default cache level skips any cached copy and always asks the server.
        /// </summary>
        public T Get<T>(string url, HttpRequestCacheLevel cache = HttpRequestCacheLevel.BypassCache)
        {
            if (url == null)
                throw new ArgumentNullException("url");

            var serializer = new JavaScriptSerializer();
            using (var webClient = new WebClient())
            {
                webClient.Encoding = Encoding.UTF8;
                webClient.CachePolicy = new HttpRequestCachePolicy(cache);

                // Example: a body of {"a":1} followed by a NUL character is parsed as {"a":1}.
                var json = webClient.DownloadString(url).Replace("\0", string.Empty);
                return serializer.Deserialize<T>(json);
            }
        }

        public string Get(string url, HttpRequestCacheLevel cache = HttpRequestCacheLevel.BypassCache)
        {
            if (url == null)
                throw new ArgumentNullException("url");

            using (var webClient = new WebClient())
            {
                webClient.Encoding = Encoding.UTF8;
                webClient.CachePolicy = new HttpRequestCachePolicy(cache);

                return webClient.DownloadString(url).Replace("\0", string.Empty);
            }
        }

        /// <summary>
        /// UploadString sends the JSON body with POST by default. Network and serialization errors
        /// propagate to the caller.
        /// </summary>
        public T Post<T>(string url, object argument)
        {
            var serializer = new JavaScriptSerializer();
            var json = serializer.Serialize(argument);
            using (var webClient = new WebClient())
            {
                webClient.Headers.Add("Content-Type", "application/json");
                webClient.Encoding = Encoding.UTF8;

                var responseJson = webClient.UploadString(url, json).Replace("\0", string.Empty);
                return serializer.Deserialize<T>(responseJson);
            }
        }

        /// <summary>
        /// Returns false when the request could not be built, in which case the cause is logged, or
        /// when sending failed.
        /// </summary>
        public bool PostZipFile(string url, string filePath)
        {
            HttpWebRequest request = CreateUploadRequest(filePath, url);
            if (request != null)
            {
                return SendRequest(request);
            }
            return false;
        }

        /// <summary>
        /// True only when GetResponse returns normally. A WebException that carries a response,
        /// such as an HTTP error status, still has that response closed. Every exception leads to
        /// false.
        /// </summary>
        private static bool SendRequest(HttpWebRequest request)
        {
            var result = false;
            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
                result = true;
            }
            catch (WebException exception)
            {
                response = (HttpWebResponse)exception.Response;
            }
            catch
            {
                // ignored
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Copies in 32 KB chunks until Read returns zero or less. Neither stream is flushed or
        /// closed here.
        /// </summary>
        private static void CopyStream(Stream input, Stream output)
        {
            var buffer = new byte[32768];
            while (true)
            {
                int read = input.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                {
                    return;
                }
                output.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Any failure while building or writing the request is logged at Info level. The partly
        /// built request is aborted and null is returned.
        /// </summary>
        private static HttpWebRequest CreateUploadRequest(string file, string url)
        {
            HttpWebRequest request = null;
            try
            {
                CreateUploadRequestImpl(file, url, out request);
            }
            catch (Exception ex)
            {
                log.Info("Failed to create request for file upload", ex);
                if (request != null)
                {
                    request.Abort();
                    request = null;
                }
            }
            return request;
        }

        private static void CreateUploadRequestImpl(string file, string url, out HttpWebRequest request)
        {
            // An out parameter, so the caller holds the request to abort when a later step throws.
            request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = $"ValteMexOrionInstaller{Assembly.GetExecutingAssembly().GetName().Version}";
            request.Method = "POST";
            request.ContentType = "application/zipnet4";
            // Must be set before GetRequestStream, and HttpWebRequest then expects exactly this
            // many bytes to be written to the stream.
            request.ContentLength = new FileInfo(file).Length;

            using (Stream requestStream = request.GetRequestStream())
            {
                using (FileStream fileStream = File.OpenRead(file))
                {
                    CopyStream(fileStream, requestStream);
                }
            }
        }

        /// <summary>
        /// Logger used by CreateUploadRequest to record failed upload preparation.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
