// Stand-in for the improvement program's web service (base address, Events, SystemDescription,
// Upload.ashx; see OipClient and WebApiClient) and for the location service that answers the
// opt-in default (see GeoLocationClient), neither of which can be reached here. It listens on
// 127.0.0.1 only and keeps what arrives as files in a store folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace ImprovementService
{
    public class ImprovementStandIn
    {
        private readonly string _store;
        private readonly List<KeyValuePair<string, bool>> _optIn = new List<KeyValuePair<string, bool>>();
        private static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
        {
            { "Events", "Events.json" }, { "SystemDescription", "SystemDescription.json" }, { "Upload.ashx", "Upload.zip" }
        };
        private HttpListener _listener;
        private int _sequence;

        /// <summary>Status code answered to the connection check (GET on the base address).</summary>
        public int CheckStatus = 200;
        /// <summary>When set, the location answer is an XML boolean in this namespace, else plain text.</summary>
        public string LocationXmlNamespace;
        /// <summary>Number of connection checks answered so far.</summary>
        public int Checks;

        public int Port { get; private set; }
        public Uri BaseAddress { get { return new Uri(string.Format("http://127.0.0.1:{0}/oip/", Port)); } }
        public Uri LocationAddress { get { return new Uri(string.Format("http://127.0.0.1:{0}/v1/location?checkForOptIn=true", Port)); } }

        public ImprovementStandIn(string store)
        {
            _store = store;
            Directory.CreateDirectory(store);
        }

        /// <summary>Adds an address prefix (e.g. "127.") and its opt-in default; the first match wins.</summary>
        public void AddOptIn(string addressPrefix, bool optIn)
        {
            _optIn.Add(new KeyValuePair<string, bool>(addressPrefix, optIn));
        }

        /// <summary>Starts listening; port 0 picks a free loopback port.</summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "ImprovementService" }.Start();
        }

        public void Stop() { _listener.Close(); }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; } // listener closed
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string body = null;
            try
            {
                if (IsCheck(request))
                {
                    response.StatusCode = CheckStatus;
                    body = "Improvement service stand-in";
                }
                else if (request.HttpMethod == "POST" && request.Url.AbsolutePath.StartsWith("/oip/")
                         && Kinds.ContainsKey(request.Url.AbsolutePath.Substring(5)))
                {
                    body = Store(request, Kinds[request.Url.AbsolutePath.Substring(5)]);
                }
                else if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/v1/location")
                {
                    var optIn = LookUpOptIn(request.RemoteEndPoint.Address.ToString());
                    body = LocationXmlNamespace == null
                        ? (optIn ? "true" : "false")
                        : string.Format("<boolean xmlns=\"{0}\">{1}</boolean>", LocationXmlNamespace, optIn ? "true" : "false");
                }
                else
                {
                    response.StatusCode = 404;
                }
                Console.WriteLine("{0} {1} {2} -> {3}", request.RemoteEndPoint, request.HttpMethod, request.Url.PathAndQuery, response.StatusCode);
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                Console.WriteLine("{0} {1} failed: {2}", request.HttpMethod, request.Url, ex);
            }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Answering {0} failed: {1}", request.Url, ex.Message);
            }
            if (IsCheck(request)) Interlocked.Increment(ref Checks);
        }

        private static bool IsCheck(HttpListenerRequest request)
        {
            return request.HttpMethod == "GET" && request.Url.AbsolutePath == "/oip/";
        }

        /// <summary>Writes the request body to NNNN-kind in the store; the number gives the order of arrival.</summary>
        private string Store(HttpListenerRequest request, string kind)
        {
            var file = Path.Combine(_store, string.Format("{0:D4}-{1}", Interlocked.Increment(ref _sequence), kind));
            using (var output = File.Create(file + ".part"))
            {
                request.InputStream.CopyTo(output);
            }
            File.Move(file + ".part", file);
            return "{}"; // an empty JSON object, which WebApiClient.Post<object> reads back (Mono reads no bare null)
        }

        private bool LookUpOptIn(string address)
        {
            foreach (var entry in _optIn)
            {
                if (address.StartsWith(entry.Key, StringComparison.Ordinal)) return entry.Value;
            }
            return false;
        }

        public static int Main(string[] args)
        {
            int port = 8080;
            string store = "oip-store";
            var optIn = new List<string>();
            for (int i = 0; i < args.Length; i += 2)
            {
                switch (i + 1 < args.Length ? args[i] : "")
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--store": store = args[i + 1]; break;
                    case "--optin": optIn.Add(args[i + 1]); break;
                    default:
                        Console.Error.WriteLine("usage: ImprovementService [--port N] [--store DIR] [--optin PREFIX=true|false]...");
                        return 2;
                }
            }
            var service = new ImprovementStandIn(Path.GetFullPath(store));
            foreach (var entry in optIn)
            {
                var split = entry.LastIndexOf('=');
                service.AddOptIn(entry.Substring(0, split), bool.Parse(entry.Substring(split + 1)));
            }
            service.Start(port);
            Console.WriteLine("Listening: base {0}, location {1}, store {2}. Ctrl+C stops.", service.BaseAddress, service.LocationAddress, Path.GetFullPath(store));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
