/*
 * Runs OipClient and GeoLocationClient against an ImprovementStandIn service on a loopback port
 * chosen at start. The service stores each request it accepts as a file in a per-instance temp
 * folder, and the tests count those files and the events inside them. StartClient sets the
 * process-wide upload root variable to the service's address, initializes the singleton client and
 * waits for its connection check. That way Event and FinishEventsTransmission run on a known
 * connection state. Dispose stops the service and deletes the folder with its stored requests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using ImprovementService;
using OrionInstallerLib.OrionImprovement;
using Xunit;

namespace OrionInstaller.Tests
{
    /// <summary>OipClient and GeoLocationClient against the stand-in service on a free loopback port.</summary>
    public class ImprovementTests : IDisposable
    {
        /// <summary>
        /// A fresh folder for each test instance, so file counts only see this test's requests.
        /// </summary>
        private readonly string _store = Path.Combine(Path.GetTempPath(), "oip-tests-" + Guid.NewGuid().ToString("N"));
        private readonly ImprovementStandIn _service;

        public ImprovementTests()
        {
            _service = new ImprovementStandIn(_store);
        }

        public void Dispose()
        {
            _service.Stop();
            Directory.Delete(_store, true);
        }

        /// <summary>Points the process at the stand-in, builds the client as Program does and waits for its connection check.</summary>
        private OipClient StartClient(int checkStatus = 200)
        {
            // Start(0) picks a free port, so the base address is known only afterwards. The
            // environment variable is therefore set after Start and before Initialize builds the
            // client.
            _service.CheckStatus = checkStatus;
            _service.Start(0);
            Environment.SetEnvironmentVariable("_SWI_UploadServerRoot", _service.BaseAddress.ToString());
            OipClient.Initialize(Guid.NewGuid().ToString());
            var client = OipClient.Instance;
            // Waits up to ten seconds for the first check; the assertion fails if none arrives.
            Assert.True(SpinWait.SpinUntil(() => _service.Checks > 0, 10000));
            Thread.Sleep(300); // the client stores the check's outcome right after the answer
            return client;
        }

        private static void Track(OipClient client, int count)
        {
            for (int i = 0; i < count; i++) client.Event("Test Installer", "Step", "step " + i, true, 0L);
        }

        /// <summary>Number of events in each stored Events request.</summary>
        private int[] Batches()
        {
            // Counting "Index": keys in each stored file gives the number of events it carried.
            // Sorting makes the result independent of file order; for 35 events this yields 5 and
            // 30.
            return Directory.GetFiles(_store, "*-Events.json")
                .Select(f => Regex.Matches(File.ReadAllText(f), "\"Index\":").Count).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void OptedInEventsGoInBatchesOf30AndTheRestOnFinish()
        {
            var client = StartClient();
            client.ApplyOptInFromUser(true);
            // Thirty events fill a batch that is sent on its own; the remaining five go out only
            // with FinishEventsTransmission.
            Track(client, 35);
            client.FinishEventsTransmission();
            Assert.Equal(new[] { 5, 30 }, Batches());
        }

        [Fact]
        public void OptingOutDropsBufferedEvents()
        {
            var client = StartClient();
            client.ApplyOptInFromUser(true);
            Track(client, 10);
            // Opting out discards the ten buffered events, and opting in again does not bring them
            // back, so finishing sends nothing.
            client.ApplyOptInFromUser(false);
            client.ApplyOptInFromUser(true);
            client.FinishEventsTransmission();
            Assert.Empty(Batches());
        }

        [Theory]
        [InlineData(403, 1)]
        [InlineData(404, 0)]
        public void ClientErrorOnConnectionCheckCountsAsConnectedExcept401_404_407(int checkStatus, int batches)
        {
            // With 403 the single event still arrives as one batch; with 404 the client treats
            // itself as offline and nothing is stored.
            var client = StartClient(checkStatus);
            client.ApplyOptInFromUser(true);
            Track(client, 1);
            client.FinishEventsTransmission();
            Assert.Equal(batches, Batches().Length);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("http://location.example/LocationService")]
        [InlineData("http://schemas.microsoft.com/2003/10/Serialization/")]
        [InlineData("")]
        public void DefaultOptInReadsPlainAndXmlBooleans(string xmlNamespace)
        {
            // Registers a default opt-in of true for callers whose address starts with 127., which
            // covers loopback. Each case changes only how the boolean is wrapped: with no
            // namespace, with a given XML namespace, or with an empty one.
            _service.AddOptIn("127.", true);
            _service.LocationXmlNamespace = xmlNamespace;
            _service.Start(0);
            Assert.True(new GeoLocationClient(_service.LocationAddress, TimeSpan.FromSeconds(10)).GetDefaultOptIn());
        }

        [Fact]
        public void DefaultOptInIsFalseOnBadBodyOrTimeout()
        {
            _service.AddOptIn("127.", true);
            _service.Start(0);
            // The base address answers text that is no boolean.
            Assert.False(new GeoLocationClient(_service.BaseAddress, TimeSpan.FromSeconds(10)).GetDefaultOptIn());

            var silent = new TcpListener(IPAddress.Loopback, 0); // accepts the connection, never answers
            silent.Start();
            try
            {
                var address = new Uri("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/v1/location");
                var watch = Stopwatch.StartNew();
                // With a 500 ms timeout against a listener that never answers, the call must give
                // false well within five seconds, so the timeout bounds the whole request.
                Assert.False(new GeoLocationClient(address, TimeSpan.FromMilliseconds(500)).GetDefaultOptIn());
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), watch.Elapsed.ToString());
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void UploadPostsTheFile()
        {
            var client = StartClient();
            client.ApplyOptInFromUser(true);
            var file = Path.GetTempFileName();
            // The 70000 bytes cycle through i*7 mod 256, so any byte that is lost or out of place
            // breaks the comparison with the stored upload.
            var bytes = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(file, bytes);
            try
            {
                Assert.True(client.Upload(file));
                Assert.Equal(bytes, File.ReadAllBytes(Directory.GetFiles(_store, "*-Upload.zip").Single()));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
