/*
 * Buffers installer telemetry events and uploads them, along with a system description and files,
 * to endpoints under a base URI, but only while transmission is allowed. A single process-wide
 * instance is created lazily after Initialize; it reads the user ID, stop flag and opt-in from
 * OipEnvironment and starts a background reachability check. Event enqueues under a lock and, when
 * transmission is allowed, flushes in batches of 30 on background tasks; otherwise the queue is
 * trimmed at 300. ApplyOptInFromUser flushes or discards the buffer, and FinishEventsTransmission
 * sends what remains and waits briefly for pending uploads. All mutable state is guarded by sync,
 * while the uploads themselves run outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Cache;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using OrionInstallerLib.OrionImprovement.Contracts;

namespace OrionInstallerLib.OrionImprovement
{
    public class OipClient
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Once transmission is allowed, the whole queue is flushed when it holds this many events.
        /// </summary>
        private const int EventsBufferSize = 30;
        /// <summary>
        /// Cap while transmission is not allowed: reaching it drops the oldest EventsBufferSize
        /// events.
        /// </summary>
        private const int MaxEventsBufferSize = 300;

        /// <summary>
        /// Replaced by each Initialize call. While it is null, Instance throws.
        /// </summary>
        private static Lazy<OipClient> _instance;

        /// <summary>
        /// Last assigned event index. It is incremented under sync, so the first event gets 1, and
        /// the indexes identify batch ranges in the logs.
        /// </summary>
        private int currentEventIndex;

        private readonly string _sessionID;
        private readonly string _userID;
        private readonly Uri _serverUri;

        private readonly Uri _eventsUrl;
        private readonly Uri _systemDescriptionUrl;
        private readonly Uri _fileUploadUri;

        private bool _isOptedIn;
        private bool _stopCollection;
        private bool _isConnectedToServer;

        private readonly object sync = new object();

        private readonly Queue<OipEvent> _events = new Queue<OipEvent>(MaxEventsBufferSize);
        /// <summary>
        /// Flush tasks still in flight. FlushEvents adds them under sync and OnFlushedEvents
        /// removes them, so FinishEventsTransmission can wait on them.
        /// </summary>
        private readonly List<Task> _outstandingEventTransmissions = new List<Task>();

        private readonly WebApiClient _webClient = new WebApiClient();

        /// <summary>
        /// Set before the collection task starts, so the description is collected at most once per
        /// client, even if the upload fails.
        /// </summary>
        private bool _collectedSystemDescription;

        public string UserID { get { return _userID; } }
        public string SessionID { get { return _sessionID; } }
        /// <summary>
        /// All three conditions must hold. It is read under sync everywhere except in Create,
        /// before the instance is shared.
        /// </summary>
        private bool CanTransmit { get { return !_stopCollection && _isOptedIn && _isConnectedToServer; } }
        

        //------------------------------------------------------------------------------------------
        // Constructor, Initialization
        //------------------------------------------------------------------------------------------

        private OipClient(Uri serverUri, string sessionID, string userID)
        {
            // These checks keep the identifiers non-null for every request contract.
            if (serverUri == null) throw new ArgumentNullException("serverUri");
            if (sessionID == null) throw new ArgumentNullException("sessionID");
            if (userID == null) throw new ArgumentNullException("userID");

            _serverUri = serverUri;
            _sessionID = sessionID;
            _userID = userID;

            // Relative resolution keeps the base path only if it ends in a slash. A base ending in
            // "/oip/" yields ".../oip/Events", while one ending in "/oip" yields "/Events" at the
            // host root.
            _eventsUrl = new Uri(serverUri, "Events");
            _systemDescriptionUrl = new Uri(serverUri, "SystemDescription");
            _fileUploadUri = new Uri(serverUri, "Upload.ashx");

            log.InfoFormat("OIP Base Url: '{0}', Session ID: '{1}', User ID: '{2}'.", serverUri, _sessionID, UserID);
            log.DebugFormat("OIP events buffer size {0}, max buffer size {1}.", EventsBufferSize, MaxEventsBufferSize);
            log.DebugFormat("Events endpoint is '{0}'", _eventsUrl);
            log.DebugFormat("System Description endpoint is '{0}'", _systemDescriptionUrl);
            log.DebugFormat("File upload endpoint is '{0}'", _fileUploadUri);

            // Transmission can begin before CheckServerConnection finishes, and that check may
            // later switch it off.
            _isConnectedToServer = true; // Assumed true until proven otherwise.
        }
        

        /// <summary>
        /// Throws until Initialize has run. The first read runs Create exactly once, even with
        /// concurrent callers.
        /// </summary>
        public static OipClient Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new InvalidOperationException("Must initialize OIP client before it can be used.");
                }

                return _instance.Value;
            }
        }

        public static bool IsInitialized
        {
            get { return _instance != null; }
        }

        /// <summary>
        /// Only stores a factory, so no registry, environment or network access happens until
        /// Instance is first read. Calling it again replaces the holder, and later Instance reads
        /// yield a new client.
        /// </summary>
        public static void Initialize(string sessionID)
        {
            if (sessionID == null)
            {
                throw new ArgumentNullException("sessionID");
            }

            _instance = new Lazy<OipClient>(() => Create(sessionID), LazyThreadSafetyMode.ExecutionAndPublication);
        }

        /// <summary>
        /// Builds the client from OipEnvironment settings and starts the reachability check without
        /// waiting for it, so the first Instance read returns without waiting for the network.
        /// </summary>
        private static OipClient Create(string sessionID)
        {
            log.Debug("Initializing OIP");

            var userID = OipEnvironment.GetOrCreateUserID();
            var client = new OipClient(OipEnvironment.GetBaseUri(), sessionID, userID);
            client._stopCollection = OipEnvironment.GetStopCollecting();
            client._isOptedIn = OipEnvironment.GetOptInFromRegistry();

            log.InfoFormat("OIP data transmission is {0} based on current settings. Opt-In: {1}, Stop Collection: {2}, Connected to Internet {3}.",
                client.CanTransmit ? "ENABLED" : "DISABLED", client._isOptedIn, client._stopCollection, client._isConnectedToServer);

            CheckServerConnectionAsync(client);

            return client;
        }

        private static void CheckServerConnectionAsync(OipClient client)
        {
            Task.Factory.StartNew(() => CheckServerConnection(client));
        }

        /// <summary>
        /// Treats the server as reachable if a cache-bypassing GET of the base URI returns
        /// non-null, or if it fails with a 4xx status other than 401, 404 or 407. For example, 403
        /// counts as connected, while 404, 500 or a name-resolution failure count as not connected.
        /// The result is written under sync because other threads read CanTransmit.
        /// </summary>
        private static void CheckServerConnection(OipClient client)
        {
            log.DebugFormat("Starting OIP server connection check.");

            var isConnected = false;
            try
            {
                isConnected = client._webClient.Get(client._serverUri.ToString(), HttpRequestCacheLevel.BypassCache) != null;
            }
            catch (System.Net.WebException ex)
            {
                log.DebugFormat("Error checking OIP server connection.\r\n{0}", ex);
                var errorResponse = ex.Response as System.Net.HttpWebResponse;
                if (errorResponse != null)
                {
                    int errorCode = (int)errorResponse.StatusCode;
                    bool isClientError = errorCode >= 400 && errorCode < 500; // All error codes from 4xx range indicate a client error, server is reachable.
                    bool isCriticalClientError = errorCode == 401 || errorCode == 404 || errorCode == 407;
                    if (isClientError && !isCriticalClientError)
                    {
                        isConnected = true;
                        log.DebugFormat("Non-critical client error, connection attempt successfull.");
                    }
                }
            }
            catch (Exception ex)
            {
                log.DebugFormat("Error checking OIP server connection.\r\n{0}", ex);
            }

            log.InfoFormat(isConnected
                ? "Connected to OIP server, OIP data will be transmitted."
                : "Not connected to OIP server, OIP data will NOT be transmitted.");
            lock (client.sync)
            {
                client._isConnectedToServer = isConnected;
            }
        }

        //------------------------------------------------------------------------------------------
        // Opt-In, Collect/Stop Collecting
        //------------------------------------------------------------------------------------------

        public void ApplyOptInFromUser(bool isOptedIn)
        {
            // Opting out, or opting in while stopped or unreachable, discards the buffer. Opting
            // in while able to transmit flushes only if at least 30 events are already queued;
            // smaller batches wait for later events or FinishEventsTransmission.
            lock (sync)
            {
                _isOptedIn = isOptedIn;
                log.InfoFormat("OIP Opt-In from User: {0}", isOptedIn);

                if (CanTransmit)
                {
                    FlushEventsIfNeeded();
                }
                else
                {
                    ClearAllEvents();
                }
            }
        }

        /// <summary>
        /// Starts collection on a background task only when transmission is allowed and no earlier
        /// call has done so.
        /// </summary>
        public void CollectSystemDescription()
        {
            lock (sync)
            {
                if (!CanTransmit || _collectedSystemDescription)
                {
                    return;
                }

                _collectedSystemDescription = true;

                // ContinueWith runs whatever the outcome, so UploadSystemDescription checks the
                // task state itself.
                Task.Factory.StartNew(() => SystemDescription.Collect())
                    .ContinueWith(UploadSystemDescription);
            }
        }

        /// <summary>
        /// Runs without the lock. It logs and returns on cancellation or failure; otherwise it
        /// posts the description with the user and session IDs, logging upload errors rather than
        /// rethrowing them.
        /// </summary>
        private void UploadSystemDescription(Task<SystemDescription> task)
        {
            if (task.IsCanceled)
            {
                log.InfoFormat("Could not collect System Description, task was cancelled.");
                return;
            }
            if (task.IsFaulted)
            {
                log.WarnFormat("Could not collect System Description.\r\n{0}", task.Exception);
                return;
            }

            if (task.IsCompleted)
            {
                try
                {
                    log.InfoFormat("Uploading System Description to {0}", _systemDescriptionUrl);

                    var contract = new SystemDescriptionContract
                    {
                        userId = _userID,
                        installSessionId = _sessionID,
                        systemDescription = task.Result
                    };
                    _webClient.Post<object>(_systemDescriptionUrl.ToString(), contract);
                }
                catch (Exception ex)
                {
                    log.WarnFormat("Error uploading System Description to {0}.\r\n{1}", _systemDescriptionUrl, ex);
                }
            }

        }

        /// <summary>
        /// The long overload re-enters this lock, which Monitor allows because it is reentrant. The
        /// duration is truncated to whole milliseconds.
        /// </summary>
        public void Event(string type, string name, string message, bool success, TimeSpan duration)
        {
            lock (sync)
            {
                Event(type, name, message, success, (long)duration.TotalMilliseconds);
            }
        }

        /// <summary>
        /// All event recording is serialized on sync, which keeps indexes and queue order
        /// consistent.
        /// </summary>
        public void Event(string type, string name, string message, bool success = true, long durationms = 0)
        {
            lock (sync)
            {
                TrackEvent(type, name, message, success, durationms);
            }
        }

        //------------------------------------------------------------------------------------------
        // Events tracking
        //------------------------------------------------------------------------------------------

        private void TrackEvent(string type, string name, string message, bool succeeded, long durationMs)
        {
            log.InfoFormat("Tracking event: {0} - {1} - {2} - {3} - {4}", type, name, message, succeeded, durationMs);

            // Timestamps are UTC, and each event takes the next index.
            _events.Enqueue(new OipEvent
            {
                EventType = type,
                EventName = name,
                Message = message,
                Succeeded = succeeded,
                DurationMs = durationMs,
                Index = ++currentEventIndex,
                Timestamp = DateTime.UtcNow
            });

            // Checked after every enqueue, so the queue never holds more than MaxEventsBufferSize
            // events once this returns.
            FlushEventsIfNeeded();
        }

        /// <summary>
        /// Sends whatever is buffered if allowed and snapshots pending uploads under the lock. It
        /// then waits up to 5000 ms outside the lock so OnFlushedEvents can still acquire it.
        /// Events buffered while transmission is off stay queued.
        /// </summary>
        public void FinishEventsTransmission()
        {
            log.Debug("FinishEventsTransmission");
            Task[] tasks;
            lock (sync)
            {
                if (CanTransmit)
                {
                    FlushAllEvents();
                }

                tasks = _outstandingEventTransmissions.ToArray();
            }
            if (Task.WaitAll(tasks, 5000))
            {
                log.InfoFormat("All uploads finished successfully.");
            }
            else
            {
                log.WarnFormat("Some uploads didn't finish and were cancelled.");
            }
        }

        /// <summary>
        /// Called under sync. Queued events are lost, but indexes keep counting from where they
        /// were.
        /// </summary>
        private void ClearAllEvents()
        {
            log.InfoFormat("Dropping all buffered OIP events.");
            _events.Clear();
        }

        /// <summary>
        /// Example: while transmitting, the 30th queued event sends all 30; while not transmitting,
        /// the 300th drops the oldest 30, leaving 270. Flushing takes priority over dropping.
        /// </summary>
        private void FlushEventsIfNeeded()
        {
            bool haveReachedFlushingLimit = CanTransmit && _events.Count >= EventsBufferSize;
            bool haveReachedMaxBufferSize = _events.Count >= MaxEventsBufferSize;

            if (haveReachedFlushingLimit)
            {
                FlushAllEvents();
            }
            else if (haveReachedMaxBufferSize)
            {
                log.InfoFormat("Dropping oldest {0} OIP events, limit of {1} was reached.", EventsBufferSize, MaxEventsBufferSize);
                DropEvents(EventsBufferSize);
            }
        }

        /// <summary>
        /// Needs at least eventsToDrop queued events, since Dequeue throws on an empty queue. Its
        /// only caller runs it with 300 queued.
        /// </summary>
        private void DropEvents(int eventsToDrop)
        {
            while (eventsToDrop > 0) { _events.Dequeue(); eventsToDrop--; }
        }

        private void FlushAllEvents()
        {
            var events = DequeueAllEvents();
            FlushEvents(events);
        }

        /// <summary>
        /// Copies the events oldest first and empties the queue, so each event belongs to at most
        /// one batch.
        /// </summary>
        private OipEvent[] DequeueAllEvents()
        {
            if (!_events.Any())
            {
                return new OipEvent[0];
            }

            var stepsSnapshot = _events.ToArray();
            _events.Clear();

            return stepsSnapshot;
        }

        /// <summary>
        /// Starts one background upload per non-empty batch and wires three continuations: one runs
        /// only if the upload faults, one only if it is cancelled, and one always removes the task
        /// from the outstanding list. If transmission is not allowed, the batch is discarded,
        /// because the caller has already dequeued it.
        /// </summary>
        private void FlushEvents(OipEvent[] stepsToSend)
        {
            if (!stepsToSend.Any())
            {
                return;
            }

            if (!CanTransmit)
            {
                return;
            }

            // Notes on synchronization:
            // We are taking a snapshot of inputs to the task, and the environment doesn't change between the time we start 
            // a task, and the time we finish. We call these task invariants. This allows us to run the task outside 
            // of the lock to not block the main thread when the task is taking long to upload details.

            var flushTask = Task.Factory.StartNew(() => DoFlushEvents(UserID, _sessionID, stepsToSend));
            flushTask.ContinueWith(task => OnFailedToFlushEvents(task, stepsToSend), TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
            flushTask.ContinueWith(task => OnCancelledFlushEvents(task, stepsToSend), TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
            flushTask.ContinueWith(OnFlushedEvents);
            // The add happens while the caller holds sync, and OnFlushedEvents needs sync to
            // remove the task. So the removal cannot come before the add, even if the upload
            // finishes first.
            _outstandingEventTransmissions.Add(flushTask);
        }

        private void OnFlushedEvents(Task task)
        {
            lock (sync)
            {
                _outstandingEventTransmissions.Remove(task);
            }
        }

        /// <summary>
        /// The batch is never empty here, so its first and last indexes give its range, for example
        /// [31-60].
        /// </summary>
        private static void OnFailedToFlushEvents(Task task, OipEvent[] events)
        {
            var firstIndex = events[0].Index;
            var lastIndex = events.Last().Index;
            log.ErrorFormat("Error reporting events [{0}-{1}] to OIP.\r\n{2}", firstIndex, lastIndex, task.Exception);
        }

        private static void OnCancelledFlushEvents(Task task, OipEvent[] events)
        {
            var firstIndex = events[0].Index;
            var lastIndex = events.Last().Index;
            log.WarnFormat("Cancelled reporting events [{0}-{1}] to OIP.", firstIndex, lastIndex);
        }

        /// <summary>
        /// Runs on a pool thread without the lock, using only its arguments and readonly fields.
        /// Post exceptions are logged, not rethrown.
        /// </summary>
        private void DoFlushEvents(string userId, string installSessionId, OipEvent[] steps)
        {
            var firstIndex = steps[0].Index;
            var lastIndex = steps.Last().Index;
            try
            {
                log.InfoFormat("Reporting [{0}-{1}] events to {2}.", firstIndex, lastIndex, _eventsUrl);
                var contract = new EventsContract
                {
                    userId = userId,
                    installSessionId = installSessionId,
                    steps = steps
                };
                _webClient.Post<object>(_eventsUrl.ToString(), contract);
            }
            catch (Exception ex)
            {
                log.WarnFormat("Error reporting [{0}-{1}] events to OIP at {2}.\r\n{3}", firstIndex, lastIndex, _eventsUrl, ex);
            }
        }

        /// <summary>
        /// Reads CanTransmit under the lock but posts the zip outside it. Returns false without
        /// posting when transmission is not allowed.
        /// </summary>
        public bool Upload(string file)
        {
            bool canTransmit;
            lock (sync)
            {
                canTransmit = CanTransmit;
            }
            return canTransmit && _webClient.PostZipFile(_fileUploadUri.ToString(), file);
        }
    }
}
