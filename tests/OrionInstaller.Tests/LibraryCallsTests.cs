/*
 * Calls library types directly: the Downloader against a small HTTP server on loopback,
 * InstallationTypeValidator, and ModuleDescription's upgrade check against an installed package
 * and a registry entry. It also covers the Windows version helper, LicenseDetector's logging
 * captured by a log4net memory appender, and ApplicationLauncher's exit code. LoopbackServer
 * answers on a background thread and counts requests per path, so the retry count can be checked.
 * Downloads land in the temp folder under unique names and are deleted after each check.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using log4net.Appender;
using log4net.Config;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using OrionInstallerLib;
using OrionInstallerLib.OrionImprovement;
using ValteMex.Orion.Updater;
using Xunit;
using EnumType = OrionInstallerLib.InstallationType.InstallationEnumType;

namespace OrionInstaller.Tests
{
    /// <summary>Public library calls the program itself does not make (issue 9).</summary>
    public class LibraryCallsTests
    {
        /// <summary>Serves the given files from 127.0.0.1 on a free port; any other path is 404. Counts the requests per path.</summary>
        private sealed class LoopbackServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public readonly ConcurrentDictionary<string, int> Requests = new ConcurrentDictionary<string, int>();
            public readonly string Root;

            public LoopbackServer(params (string Name, byte[] Data)[] files)
            {
                // A TcpListener on port 0 gets a free port from the system. It is stopped at once
                // so HttpListener can take the same port as its prefix.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                _listener.Prefixes.Add(Root);
                _listener.Start();
                new Thread(() =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext ctx;
                        // GetContext throws once Dispose closes the listener, which ends the
                        // thread.
                        try { ctx = _listener.GetContext(); } catch (Exception) { return; }
                        var name = ctx.Request.Url.AbsolutePath.TrimStart('/');
                        Requests.AddOrUpdate(name, 1, (k, n) => n + 1);
                        // A .chunked path serves the first .bin file's data. When nothing matches,
                        // the tuple is default with null Data, so the answer is 404 with an empty
                        // body.
                        var file = files.FirstOrDefault(f => f.Name == name || name.EndsWith(".chunked") && f.Name.EndsWith(".bin"));
                        ctx.Response.StatusCode = file.Data == null ? 404 : 200;
                        if (name.EndsWith(".chunked")) ctx.Response.SendChunked = true; // a .bin file's data, without a length
                        else ctx.Response.ContentLength64 = file.Data?.Length ?? 0;
                        ctx.Response.OutputStream.Write(file.Data ?? new byte[0], 0, file.Data?.Length ?? 0);
                        ctx.Response.Close();
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => _listener.Close();
        }

        /// <summary>
        /// The GUID keeps each download in the shared temp folder distinct from files of earlier
        /// runs.
        /// </summary>
        private static string Unique(string ext) => "libcalls-" + Guid.NewGuid().ToString("N") + ext;

        [Fact]
        public void Downloader_TwoFiles_SavedToTempFolder_DisposeWaits()
        {
            var a = (Name: Unique(".txt"), Data: Encoding.ASCII.GetBytes("first file"));
            var b = (Name: Unique(".bin"), Data: Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray()); // several reads
            using (var server = new LoopbackServer(a, b))
            {
                DownloadFileRequestState first, second;
                // Leaving the using block disposes the downloader, which waits for both queued
                // downloads; only then are the states read.
                using (var downloader = new Downloader())
                {
                    first = downloader.Enqueue(server.Root + a.Name);
                    second = downloader.Enqueue(server.Root + b.Name);
                }
                // A download keeps the URL's last path segment as its file name in the temp
                // folder.
                Assert.Equal(Path.Combine(Path.GetTempPath(), a.Name), first.Filename);
                Assert.Equal(a.Data, File.ReadAllBytes(first.Filename));
                Assert.Equal(b.Data, File.ReadAllBytes(second.Filename));
                // Progress is a percentage, 100 once the whole body is written.
                Assert.Equal(100, second.Progress);
                Assert.Empty(first.Exceptions.Concat(second.Exceptions));
                File.Delete(first.Filename);
                File.Delete(second.Filename);

                // A response without a length (chunked) is whole when its stream ends.
                var chunked = Unique(".chunked");
                using (var downloader = new Downloader())
                    first = downloader.Enqueue(server.Root + chunked);
                Assert.Empty(first.Exceptions);
                Assert.Equal(b.Data, File.ReadAllBytes(first.Filename));
                File.Delete(first.Filename);
            }
            // Nothing enqueued: Dispose returns at once.
            Assert.True(System.Threading.Tasks.Task.Run(() => new Downloader().Dispose()).Wait(5000));
        }

        [Fact]
        public void Downloader_MissingFile_ReportedWithoutFilenameAfterThreeRetries()
        {
            var missing = Unique(".txt");
            using (var server = new LoopbackServer())
            {
                DownloadFileRequestState state;
                using (var downloader = new Downloader())
                {
                    state = downloader.Enqueue(server.Root + missing); // retries wait 5 s each
                }
                Assert.Null(state.Filename);
                // One first request plus three retries gives four requests. Each failed attempt
                // adds a WebException, four in all, and the failure leaves Filename null.
                Assert.Equal(4, server.Requests[missing]);
                Assert.Equal(4, state.Exceptions.Count);
                Assert.All(state.Exceptions, ex => Assert.IsType<WebException>(ex));
            }
        }

        [Fact]
        public void InstallationTypeValidator_FullOnlyOverFull_AnyOverNothing()
        {
            // Each pair builds a validator and reads IsValid. With Unknown, meaning nothing
            // installed, Poller is allowed, and Full may follow Full. Poller may not follow Full,
            // and Full may not follow HotStandby.
            Func<EnumType, EnumType, bool> valid = (prev, now) => new InstallationTypeValidator { PreviousInstallationType = prev, ThisInstallationType = now }.IsValid;
            Assert.True(valid(EnumType.Unknown, EnumType.Poller));
            Assert.True(valid(EnumType.Full, EnumType.Full));
            Assert.True(valid(EnumType.Poller, EnumType.WebOnly));
            Assert.False(valid(EnumType.Full, EnumType.Poller));
            Assert.False(valid(EnumType.HotStandby, EnumType.Full));
        }

        [Fact]
        public void ModuleDescription_RequiresUpgrade_FromInstalledProductOrRegistryEntry()
        {
            // Installs a package with a new upgrade code at 10.4.15 and deletes the file, so
            // InstalledVersion must come from the installed product.
            var upgradeCode = Guid.NewGuid().ToString("B");
            var package = Path.GetTempFileName();
            File.WriteAllText(package, WizardHarness.Package(Guid.NewGuid().ToString("B").ToUpperInvariant(), upgradeCode, "10.4.15"));
            Installer.InstallProduct(package, "");
            File.Delete(package);

            var npm = new ModuleDescription { Key = "NPM", UpgradeCode = upgradeCode, RequiredVersion = "10.5" };
            Assert.Equal("10.4.15", npm.InstalledVersion);
            Assert.True(npm.RequiresUpgrade); // shown as 10.4.1
            // Listing 10.4.1 as a special supported version exempts the install from the 10.5
            // requirement.
            npm.SpecialSupportedVersions = new[] { "10.4.1" };
            Assert.False(npm.RequiresUpgrade);
            // An upgrade code with no installed product yields no upgrade requirement.
            Assert.False(new ModuleDescription { UpgradeCode = Guid.NewGuid().ToString("B"), RequiredVersion = "1.0" }.RequiresUpgrade);

            var key = @"HKEY_LOCAL_MACHINE\SOFTWARE\ValteMex\LibraryCallsTests";
            // The entry holds 2.0.1: against 2.1 it needs an upgrade, against 2.0 it does not.
            Registry.SetValue(key, "Version", "2.0.1");
            Assert.True(new ModuleDescription { Key = "X", RegistryEntry = key, RequiredVersion = "2.1" }.RequiresUpgrade);
            Assert.False(new ModuleDescription { Key = "X", RegistryEntry = key, RequiredVersion = "2.0" }.RequiresUpgrade);
            Assert.Equal("2.0.0.1", new ModuleDescription { Key = "IPSLA", RegistryEntry = key }.InstalledVersion); // three parts
        }

        [Fact]
        public void OSVersionHelper_VistaOrBelowEndsAt6_0()
        {
            // 6.0 is the highest version still counted as Vista or below; 6.1 and 6.3 are not.
            Assert.True(new Version(6, 0).IsWindowsVistaOrBelow() && new Version(5, 2).IsWindowsVistaOrBelow());
            Assert.False(new Version(6, 1).IsWindowsVistaOrBelow() || new Version(6, 3).IsWindowsVistaOrBelow());
        }

        [Fact]
        public void LicenseDetector_LogsStoredFlag_UnreadableValueHandled()
        {
            // A MemoryAppender captures log events so messages and exceptions can be checked. The
            // finally block removes it so later tests don't log into it.
            var memory = new MemoryAppender();
            BasicConfigurator.Configure(memory);
            try
            {
                var key = @"HKEY_LOCAL_MACHINE\SOFTWARE\ValteMex\Orion\OIP";
                Registry.SetValue(key, "HadLicenseAtSetup", "True");
                LicenseDetector.GetOrSetOipHadLicenseAtSetup();
                Assert.Contains(memory.PopAllEvents(), e => e.RenderedMessage.EndsWith("initialized with value True"));

                Registry.SetValue(key, "HadLicenseAtSetup", "maybe");
                // An unparsable value is logged with its FormatException, and the flag is not
                // reported as already initialized.
                LicenseDetector.GetOrSetOipHadLicenseAtSetup();
                var events = memory.PopAllEvents();
                Assert.Contains(events, e => e.ExceptionObject is FormatException);
                Assert.DoesNotContain(events, e => e.RenderedMessage.Contains("already initialized"));
            }
            finally
            {
                ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.RemoveAppender(memory);
            }
        }

        [Fact]
        public void ApplicationLauncher_ReturnsExitCode()
        {
            // LaunchModal runs the program, waits and returns its exit code, here 3; a null first
            // argument is accepted.
            Assert.Equal(3, new ApplicationLauncher().LaunchModal(null, "/bin/sh", "-c \"exit 3\""));
            // A program that can't start: the caller gets the error, the process goes on.
            Assert.Throws<InvalidOperationException>(() => new ApplicationLauncher().LaunchModal(null, "", ""));
        }
    }
}
