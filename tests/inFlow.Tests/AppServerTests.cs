/*
 * Tests the installer UI's calls to a server hosted in the test process. AppServerFixture finds
 * two free ports, writes the second into the current user's Port registry value, creates a
 * temporary database file with known text and opens the host. Dispose removes the registry value
 * and the folder. AppServerTests shares the Bootstrapper collection's engine and the static
 * InstallerContext with BootstrapperTests, so a test that aborts the host or changes BundleVersion
 * restores it in a finally block for the tests after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using inFlow.Deployment;
using Renrenex.InFlow.InstallerUI;
using Renrenex.InFlow.InstallerUI.InFlowInstallerService;
using Renrenex.InFlow.InstallerUI.ViewModels;
using Xunit;

namespace inFlow.Tests
{
    /// <summary>
    /// The app server stand-in on free ports of this machine: its version service on Port, its
    /// backup service on the port that the registry's Port names (Mono needs the two apart).
    /// </summary>
    public class AppServerFixture : IDisposable
    {
        public static readonly Version ServerVersion = new Version(3, 6, 1, 0);

        public int Port { get; } = FreePort();
        public int BackupPort { get; } = FreePort();
        public string DatabaseFile { get; }
        public ServiceHost Host { get; private set; }
        public AppServerConnectionInfo Server => new AppServerConnectionInfo(Dns.GetHostName(), Port);

        /// <summary>
        /// Binding to port 0 lets the system pick an unused loopback port. The listener stops right
        /// after reading the number so the host can bind that port.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public AppServerFixture()
        {
            // Written before the host starts, so the registry's Port already names BackupPort when
            // a test builds a client without a port.
            InFlowRegistryHelper.SetCurrentUserValue("Port", BackupPort.ToString());

            // Each fixture gets a new folder, so Dispose can remove everything with one recursive
            // delete. The text written here is what the backup tests expect to read back.
            DatabaseFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "inFlow.mdf");
            Directory.CreateDirectory(Path.GetDirectoryName(DatabaseFile));
            File.WriteAllText(DatabaseFile, "the inFlow database");
            Start();
        }

        /// <summary>
        /// Public so a test that aborts the host can reopen it. Each call makes a new ServiceHost
        /// on the same two ports, because an aborted host can't be opened again.
        /// </summary>
        public void Start()
        {
            // Without the UDP discovery endpoint, which Mono can't answer.
            Host = AppServer.Program.Create(ServerVersion, DatabaseFile, Port, BackupPort);
            Host.Open();
        }

        public void Dispose()
        {
            Host.Abort();
            InFlowRegistryHelper.SetCurrentUserValue("Port", null);
            // The recursive delete also removes a moved copy of the database if one is left beside
            // it.
            Directory.Delete(Path.GetDirectoryName(DatabaseFile), true);
        }
    }

    /// <summary>
    /// The Bootstrapper collection gives this class the same BootstrapperFixture and engine as
    /// BootstrapperTests, and it keeps the two classes from running at the same time.
    /// </summary>
    [Collection("Bootstrapper")]
    public class AppServerTests : IClassFixture<AppServerFixture>
    {
        private readonly AppServerFixture _server;
        private readonly BootstrapperFixture _bootstrapper;
        private static InstallerContext Context => InstallerUITests.Context;

        public AppServerTests(AppServerFixture server, BootstrapperFixture bootstrapper)
        {
            _server = server;
            _bootstrapper = bootstrapper;
        }

        [Fact]
        public async Task AppServerLocatorAsksTheServerForItsVersion()
        {
            Assert.Equal(AppServerFixture.ServerVersion, await Locator.Get<AppServerLocator>().GetAppServerVersionAsync(_server.Server));
        }

        [Fact]
        public async Task BackupClientSavesTheServersBackup()
        {
            // The client is built without a port, so the successes below show it reached the
            // backup service.
            var client = new BackupClient();
            string name = await client.GetBackupFileName();
            Assert.StartsWith("inFlow_", name);
            Assert.EndsWith(".ifz", name);

            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                string plain = Path.Combine(folder, "new", "plain.ifz");
                // The new folder doesn't exist yet, so success shows the backup creates missing
                // folders. With Compress off, the file holds the database text unchanged.
                Assert.Equal(BackupReturnCode.Success, await client.BackupAsync(plain, new BackupOptions { Compress = false }));
                Assert.Equal("the inFlow database", File.ReadAllText(plain));

                string compressed = Path.Combine(folder, "compressed.ifz");
                // Default options compress the backup, so the file is read back through
                // GZipStream.
                Assert.Equal(BackupReturnCode.Success, await client.BackupAsync(compressed, new BackupOptions()));
                using (var reader = new StreamReader(new GZipStream(File.OpenRead(compressed), CompressionMode.Decompress)))
                {
                    Assert.Equal("the inFlow database", reader.ReadToEnd());
                }

                // Over a larger file, which the backup replaces whole.
                Assert.Equal(BackupReturnCode.Success, await client.BackupAsync(compressed, new BackupOptions { Compress = false }));
                // Reading back exactly this text shows that no bytes of the longer compressed file
                // remain.
                Assert.Equal("the inFlow database", File.ReadAllText(compressed));

                // A folder that can't be made, under a file.
                Assert.Equal(BackupReturnCode.UnauthorizedException, await client.BackupAsync(Path.Combine(plain, "sub", "x.ifz"), new BackupOptions()));

                // With the database moved away, the backup fails with IOException. The moved file
                // stays in the fixture's folder, and the finally block puts it back for later
                // tests.
                File.Move(_server.DatabaseFile, _server.DatabaseFile + ".moved");
                try
                {
                    Assert.Equal(BackupReturnCode.IOException, await client.BackupAsync(Path.Combine(folder, "missing.ifz"), new BackupOptions()));
                }
                finally
                {
                    File.Move(_server.DatabaseFile + ".moved", _server.DatabaseFile);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task BackupManagerProposesABackupOfAStandaloneInstall()
        {
            var backupManager = Locator.Get<BackupManager>();

            // With StandaloneOrServer, the manager proposes a server-named backup into the
            // settings' BackupDir. Running InitializeAsync again with ClientOnly turns the
            // proposal off, and the test leaves InstallOption as ClientOnly.
            Context.InstallOption = InstallOption.StandaloneOrServer;
            await backupManager.InitializeAsync();
            Assert.True(backupManager.DoBackupBeforeUninstall);
            Assert.StartsWith("inFlow_", backupManager.BackupFileName);
            Assert.Equal(new DeploymentSettingsRepository().BackupDir, backupManager.BackupFilePath);

            Context.InstallOption = InstallOption.ClientOnly;
            await backupManager.InitializeAsync();
            Assert.False(backupManager.DoBackupBeforeUninstall);
        }

        [Fact]
        public async Task BackupManagerKeepsDefaultsWhenNoServerAnswers()
        {
            // After the abort nothing listens on Port, so the manager keeps its defaults. The
            // finally block opens a new host for later tests.
            _server.Host.Abort();
            try
            {
                Context.InstallOption = InstallOption.StandaloneOrServer;
                var backupManager = Locator.Get<BackupManager>();
                await backupManager.InitializeAsync();

                Assert.Equal(new DeploymentSettingsRepository().BackupDir, backupManager.BackupFilePath);
                Assert.Equal("inflow.ifz", backupManager.BackupFileName);
                Assert.False(backupManager.DoBackupBeforeUninstall);
            }
            finally
            {
                _server.Start();
            }
        }

        [Fact]
        public void ClientOnlyUpdateWaitsForAnUpdatedServer()
        {
            var engine = _bootstrapper.Engine;
            Context.InstallOption = InstallOption.ClientOnly;
            // A finished task that holds only the fixture's server, so the page checks just this
            // server.
            Context.FindAppServersTask = Task.FromResult(new List<AppServerConnectionInfo> { _server.Server });
            var update = Locator.Get<UpdateWelcomePageViewModel>();
            update.AcceptedLicenseAgreement = true;

            // Queued keeps growing across tests, so this count is the baseline. The command
            // finishes off the calling thread, which is why the test waits up to 30 seconds for a
            // new entry.
            int queued = engine.Queued.Length;
            update.InstallCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => engine.Queued.Length > queued, TimeSpan.FromSeconds(30)));
            Assert.Equal("Plan Install", engine.Queued.Last());

            engine["BundleVersion"] = "3.7.0.0";
            try
            {
                Assert.Equal(Screens.UpgradeServerReminderPage, InstallerUITests.Receive<NavigateMessage>(() => update.InstallCommand.Execute(null)).Screen);
            }
            finally
            {
                engine["BundleVersion"] = "3.6.1.0";
            }
        }

        [Fact]
        public void SelectServerWarnsWhenTheVersionsDiffer()
        {
            Context.FindAppServersTask = Task.FromResult(new List<AppServerConnectionInfo> { _server.Server });
            var page = Locator.Get<SelectServerPageViewModel>();
            // Waits up to 30 seconds for IsLoading to turn false after a SelectedHost assignment
            // starts a lookup.
            Func<bool> lookedUp = () => SpinWait.SpinUntil(() => !page.IsLoading, TimeSpan.FromSeconds(30));

            page.SelectedHost = _server.Server;
            Assert.True(lookedUp());
            Assert.False(page.ShowVersionMismatchWarning);

            _bootstrapper.Engine["BundleVersion"] = "3.7.0.0";
            try
            {
                // Assigning the same host again must start a new lookup, or the warning checked
                // next could not change.
                page.SelectedHost = _server.Server;
                Assert.True(lookedUp());
                Assert.True(page.ShowVersionMismatchWarning);
            }
            finally
            {
                _bootstrapper.Engine["BundleVersion"] = "3.6.1.0";
            }
        }
    }
}
