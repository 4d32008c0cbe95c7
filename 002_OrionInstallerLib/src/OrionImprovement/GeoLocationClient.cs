/*
 * Asks a web service for the default opt-in value and reduces the reply to a bool, with false on
 * any timeout, error or unreadable reply. GetDefaultOptIn builds a GET request that uses the
 * system proxy and starts it through Task.Factory.FromAsync. A continuation reads up to
 * MaxResponseLength characters of the body as UTF-8, and the method waits on both tasks for the
 * timeout. Fault continuations log their task's exceptions and mark them handled. The text is then
 * tried as a plain bool and then as an XML boolean under three namespace choices. On a timeout or
 * error, the pending request is aborted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using log4net;

namespace OrionInstallerLib.OrionImprovement
{
    public class GeoLocationClient
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Default endpoint, kept when the constructor receives a null address.
        /// </summary>
        public readonly Uri Address = new Uri(@"https://location.example/v1/location?checkForOptIn=true");
        /// <summary>
        /// Null means the request's own default timeout is used; a zero or negative value is also
        /// turned into that default at call time.
        /// </summary>
        public readonly TimeSpan? Timeout;
        /// <summary>
        /// Upper bound on characters read from the response body; anything past the first 1024
        /// characters is discarded.
        /// </summary>
        public readonly int MaxResponseLength = 1024;

        public GeoLocationClient(Uri address, TimeSpan? timeout)
        {
            // Field initializers run before this body, so Address already holds the default and ??
            // keeps it when address is null.
            Address = address ?? Address;
            Timeout = timeout;
        }

        public GeoLocationClient()
            : this(null, null)
        {
        }

        /// <summary>
        /// Request the initial value for opt-in from a location webapi
        /// </summary>
        /// <returns>
        /// Success=true/false
        /// </returns>
        public bool GetDefaultOptIn()
        {
            // Local copy, because the readonly field cannot be adjusted when it is out of range.
            var effectiveTimeout = Timeout;
            HttpWebRequest serviceRequest = null;
            var serviceWatch = Stopwatch.StartNew();

            try
            {
                log.DebugFormat("Requesting Location from {0}", Address);

                // For example, TimeSpan.Zero or a negative value is treated exactly like null.
                if (effectiveTimeout.HasValue && effectiveTimeout <= TimeSpan.Zero)
                {
                    log.WarnFormat("Timeout has to be greater than Zero. Reverting to default.");
                    effectiveTimeout = null; // Reset to default
                }

                serviceRequest = CreateWebRequest(Address, effectiveTimeout);
                // With no timeout given, the wait uses the request's default Timeout. The common
                // default of 100000 ms becomes 00:01:40, so WaitAll below always has a value.
                effectiveTimeout = effectiveTimeout ?? TimeSpan.FromMilliseconds(serviceRequest.Timeout);
                log.DebugFormat("Service Request Timeout is {0}", effectiveTimeout);
                
                // The request is passed as state so EndGetResponse can cast AsyncState back to it.
                // Because EndGetResponse catches its own errors and returns null, this task
                // normally completes with null instead of faulting.
                var beginGetResponse = Task.Factory.FromAsync(serviceRequest.BeginGetResponse, EndGetResponse, serviceRequest);

                // Runs only when the first task faults, not on success or cancellation, and marks
                // its exceptions handled so they are not left unobserved.
                beginGetResponse.ContinueWith(BeginGetResponseFaulted,
                    TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.NotOnRanToCompletion |
                    TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);

                // OnlyOnRanToCompletion cancels this reading task if the first task faults.
                var endGetResponseStream =
                    beginGetResponse.ContinueWith(GetResponseAsString, TaskContinuationOptions.OnlyOnRanToCompletion);

                // Same fault handling for the reading task.
                endGetResponseStream.ContinueWith(GetResponseAsStringFaulted,
                    TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.NotOnRanToCompletion |
                    TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);

                log.Debug("Waiting for Service Request/Response Tasks");

                // WaitAll returns false when the timeout elapses and throws if either task faulted
                // or was cancelled; both outcomes end in the abort and the false result below.
                if (Task.WaitAll(new Task[] {beginGetResponse, endGetResponseStream}, effectiveTimeout.Value))
                {
                    // Both tasks have finished here, so Result does not block.
                    return ParseServiceResponse(endGetResponseStream.Result, serviceWatch);
                }

                log.WarnFormat("Service Request Timed out after {0}.", serviceWatch.Elapsed);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Service error after {0}. {1}", serviceWatch.Elapsed, ex);
            }

            // Reached after a time-out or an error, with the request still set.
            if (serviceRequest != null)
            {
                log.WarnFormat("Aborting Service Request after {0}", serviceWatch.Elapsed);
                try
                {
                    // Abort stops the outstanding request so it does not keep running after false
                    // is returned; a failure to abort is only logged.
                    serviceRequest.Abort();
                }
                catch (Exception ex)
                {
                    log.WarnFormat("Aborting Service Request failed. {0}", ex);
                }
            }
            // False is the result for a timeout and for every caught error.
            return false;
        }

        /// <summary>
        /// Tries four readings in order and returns the first that works. Null or empty text gives
        /// false. Text like "True" or "false" is handled by bool.TryParse. An XML boolean element
        /// is tried against the vendor namespace, then the WebAPI serialization namespace, then no
        /// namespace, and only the last failure returns false.
        /// </summary>
        private static bool ParseServiceResponse(string value, Stopwatch watch)
        {
            if (string.IsNullOrEmpty(value))
            {
                log.WarnFormat("Service responded in {0}; returning '{1}'.", watch.Elapsed, false);
                return false;
            }

            bool optin;
            if (bool.TryParse(value, out optin))
            {
                log.DebugFormat("Service responded '{0}' in {1}.", optin, watch.Elapsed);
                return optin;
            }

            // Gathers the message from each failed XML attempt so that the final warning shows all
            // three.
            var exceptionLog = new StringBuilder().AppendLine();
            try
            {
                using (var responseReader = new StringReader(value))
                {
                    var responseSerializer = new XmlSerializer(
                        typeof(Boolean),
                        "http://location.example/LocationService");
                    optin = (bool)responseSerializer.Deserialize(responseReader);
                }
                log.DebugFormat("Service responded vendor '{0}' in {1}.", optin, watch.Elapsed);
                return optin;
            }
            catch (Exception ex)
            {
                var message = string.Format("Service response failed to Deserialize as vendor XML: {0}", ex);
                exceptionLog.AppendLine(message);
            }

            try
            {
                using (var responseReader = new StringReader(value))
                {
                    var responseSerializer = new XmlSerializer(
                        typeof(Boolean),
                        "http://schemas.microsoft.com/2003/10/Serialization/");
                    optin = (bool)responseSerializer.Deserialize(responseReader);
                }
                log.DebugFormat("Service responded WebAPI '{0}' in {1}.", optin, watch.Elapsed);
                return optin;
            }
            catch (Exception ex)
            {
                var message = string.Format("Service response failed to Deserialize as WebAPI XML: {0}", ex);
                exceptionLog.AppendLine(message);
            }

            try
            {
                using (var responseReader = new StringReader(value))
                {
                    // Without a namespace this matches an unqualified boolean root element.
                    var responseSerializer = new XmlSerializer(typeof(Boolean));
                    optin = (bool)responseSerializer.Deserialize(responseReader);
                }
                log.DebugFormat("Service responded XML '{0}' in {1}.", optin, watch.Elapsed);
                return optin;
            }
            catch (Exception ex)
            {
                var message = string.Format("Service response failed to Deserialize as raw XML: {0}", ex);
                exceptionLog.AppendLine(message);
            }
            // Reached only after the plain text and all three XML readings have failed.
            log.WarnFormat("Service responded in {0}; returning '{1}' => False. {2}", watch.Elapsed, value,
                exceptionLog);
            return false;
        }

        /// <summary>
        /// Sets Timeout only when a value is given, leaving the request's default otherwise; the
        /// cast to int milliseconds drops any fractional part.
        /// </summary>
        private static HttpWebRequest CreateWebRequest(Uri uri, TimeSpan? timeout)
        {
            var serviceRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
            if (timeout.HasValue)
            {
                serviceRequest.Timeout = (int)timeout.Value.TotalMilliseconds;
            }
            serviceRequest.Proxy = WebRequest.GetSystemWebProxy();
            serviceRequest.Method = "GET";
            return serviceRequest;
        }

        /// <summary>
        /// Returns null on failure instead of throwing. The continuation chain then sees a
        /// completed task, GetResponseAsString returns null, and ParseServiceResponse turns that
        /// into false.
        /// </summary>
        private static WebResponse EndGetResponse(IAsyncResult asyncResult)
        {
            try
            {
                log.Debug("Get Service Response Begin");
                var serviceResponse = ((HttpWebRequest)asyncResult.AsyncState).EndGetResponse(asyncResult);
                log.Debug("Get Service Response End");
                return serviceResponse;
            }
            catch (Exception ex)
            {
                log.WarnFormat("Error getting Service Respose. {0}", ex);
                return null;
            }
        }

        /// <summary>
        /// Instance method because it reads MaxResponseLength. A null response yields null, and a
        /// response that is not an HttpWebResponse is only logged before it is read the same way.
        /// </summary>
        private string GetResponseAsString(Task<WebResponse> task)
        {
            if (task.Result == null)
            {
                log.Warn("Service Response is (null).");
                return null;
            }

            var httpWebResponse = task.Result as HttpWebResponse;
            if (httpWebResponse == null)
            {
                log.WarnFormat("Service Response is-a {0}", task.Result.GetType());
                log.Debug("Getting Response Stream");
            }
            else
            {
                log.DebugFormat("Getting Response Stream {0}", httpWebResponse.ContentType);
            }

            // A null stream is replaced by Stream.Null, so the read below finds nothing and an
            // empty string is returned.
            using (var responseStream = task.Result.GetResponseStream() ?? Stream.Null)
            using (var responseReader = new StreamReader(responseStream, Encoding.UTF8))
            {
                log.Debug("Reading Response Stream");
                var buffer = new char[MaxResponseLength];
                int charsRead;
                // ReadBlock keeps reading until the buffer is full or the stream ends, so one call
                // collects the whole body up to 1024 characters.
                if ((charsRead = responseReader.ReadBlock(buffer, 0, buffer.Length)) > 0)
                {
                    var responseString = new string(buffer, 0, charsRead);
                    log.DebugFormat("Service Response Length read {0}", charsRead);
                    return responseString;
                }

                log.Debug("Service Response is Empty");
                // An empty body gives string.Empty, which ParseServiceResponse turns into false.
                return string.Empty;
            }
        }

        private static void GetResponseAsStringFaulted(Task<String> task)
        {
            var aggregateException = task.Exception;
            log.ErrorFormat("Getting Service Response failed. {0}", aggregateException);
            if (aggregateException != null)
            {
                // Handle with a predicate that is always true marks every inner exception as
                // observed.
                aggregateException.Handle(_ => true);
            }
        }

        private static void BeginGetResponseFaulted(Task<WebResponse> task)
        {
            var aggregateException = task.Exception;
            log.ErrorFormat("Begin Service Request failed. {0}", aggregateException);
            if (aggregateException != null)
            {
                // Same handling as for the reading task, applied to the request task.
                aggregateException.Handle(_ => true);
            }
        }
    }
}
