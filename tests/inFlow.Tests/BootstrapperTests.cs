/*
 * Raises the bootstrapper application's engine callbacks directly and checks what they leave in
 * the shared InstallerContext, in the engine's variables and queued requests, and in managers from
 * Locator. BootstrapperFixture builds the one application through BootstrapperCore's factory with
 * a BurnEngine whose loop never runs, and the Bootstrapper collection hands it to every class in
 * that collection. Registry values that a test writes are removed again by that test.
 */
using System;
using System.IO;
using System.Linq;
using Burn;
using inFlow.Deployment;
using inFlowInstaller.Common;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using Renrenex.InFlow.InstallerUI;
using Renrenex.InFlow.InstallerUI.InFlowInstallerService;
using Renrenex.InFlow.InstallerUI.ViewModels;
using Xunit;

namespace inFlow.Tests
{
    /// <summary>
    /// The one bootstrapper application of the test process, made by BootstrapperCore's factory
    /// with the Burn stand-in's engine, whose loop is left unstarted.
    /// </summary>
    public class BootstrapperFixture
    {
        public const string InFlowX64 = "inFlowSetup_3.6.1_x64.msi";

        public BurnEngine Engine { get; } = new BurnEngine();
        public inFlowBootstrapperApplication Application { get; }

        public BootstrapperFixture()
        {
            // ParseCommandLine puts both pairs into engine variables, because neither value is
            // Present or Absent. With no switches, the command is Install with full display.
            // Setting Engine.Application after Create links engine to application, and since
            // RunLoop is never called, tests raise the callbacks themselves.
            Command command = Program.ParseCommandLine(new[] { "BundleVersion=3.6.1.0", "VersionNT64=10.0.0.0" }, Engine);
            Application = (inFlowBootstrapperApplication)new BootstrapperApplicationFactory().Create(Engine, ref command);
            Engine.Application = Application;
        }
    }

    /// <summary>
    /// ICollectionFixture makes xunit build one BootstrapperFixture for all classes marked with
    /// this collection and pass it to their constructors.
    /// </summary>
    [CollectionDefinition("Bootstrapper")]
    public class BootstrapperCollection : ICollectionFixture<BootstrapperFixture>
    {
    }

    [Collection("Bootstrapper")]
    public class BootstrapperTests
    {
        private readonly BurnEngine _engine;
        private readonly inFlowBootstrapperApplication _application;
        /// <summary>
        /// The same object as _application, typed as IBootstrapperApplication so tests make the
        /// callbacks through the engine's interface.
        /// </summary>
        private readonly IBootstrapperApplication _callbacks;
        private static InstallerContext Context => InstallerUITests.Context;

        /// <summary>
        /// xunit builds this class again for each test, so this clears the package states and the
        /// cancel flag before every test.
        /// </summary>
        public BootstrapperTests(BootstrapperFixture fixture)
        {
            _engine = fixture.Engine;
            _application = fixture.Application;
            _callbacks = fixture.Application;
            PackageManager.PackageStates.Clear();
            Context.UserCancelled = false;
        }

        /// <summary>
        /// Gives every Packages value an entry: Present if listed, Absent otherwise. For example,
        /// RecordPackages(Packages.SQL2014_x86) marks that package Present and all others Absent.
        /// </summary>
        private static void RecordPackages(params Packages[] present)
        {
            foreach (Packages package in Enum.GetValues(typeof(Packages)))
            {
                PackageManager.PackageStates[package] = present.Contains(package) ? PackageState.Present : PackageState.Absent;
            }
        }

        /// <summary>
        /// Replays a detection. It resets the operation and the long-running flag and sets
        /// inFlowExeVersion to oldVersion. It then reports the x86 and x64 installer packages, both
        /// in the given state, and returns the operation the application chose.
        /// </summary>
        private SetupOperation Detect(string oldVersion, PackageState state = PackageState.Absent)
        {
            Context.SetupOperation = SetupOperation.Unknown;
            Context.IsLongRunningOperation = false;
            _engine["inFlowExeVersion"] = oldVersion;
            _callbacks.OnDetectBegin(false, 2);
            _callbacks.OnDetectPackageComplete("inFlowSetup_3.6.1_x86.msi", 0, state);
            _callbacks.OnDetectPackageComplete(BootstrapperFixture.InFlowX64, 0, state);
            return Context.SetupOperation;
        }

        [Fact]
        public void DetectDecidesTheOperation()
        {
            // Gives detection an HKLM InstallOption and an HKCU value to read and back up. The
            // finally block removes both.
            InFlowRegistryHelper.SetLocalMachineValue("InstallOption", "StandaloneOrServer");
            InFlowRegistryHelper.SetCurrentUserValue("Remembered", "yes");
            try
            {
                Assert.Equal(SetupOperation.Install, Detect(null));
                Assert.Equal(SetupOperation.Upgrade, Detect("3.5.0.0"));
                Assert.False(Context.IsLongRunningOperation);
                Assert.Equal(SetupOperation.Upgrade, Detect("2.5.0.0"));
                Assert.True(Context.IsLongRunningOperation);
                var backup = (RegistryBackup)typeof(inFlowBootstrapperApplication).GetField("_v2backup", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(_application);
                Assert.Contains(backup.Values, value => value.Name == "Remembered");

                Assert.Equal(SetupOperation.BlockSameVersionInstall, Detect("3.6.1.0"));
                Assert.Equal(SetupOperation.Downgrade, Detect("4.0.0.0"));
                // After a fresh-install detect, a related bundle that reports a downgrade still
                // turns the operation into Downgrade.
                Detect(null);
                _callbacks.OnDetectRelatedBundle("{bundle}", RelationType.Upgrade, "", true, 0, RelatedOperation.Downgrade);
                Assert.Equal(SetupOperation.Downgrade, Context.SetupOperation);

                // AlphaInstalled64 set to 1 blocks the install. It is cleared right after, so
                // later detects aren't blocked.
                _engine["AlphaInstalled64"] = "1";
                Assert.Equal(SetupOperation.BlockInstallOverAlpha, Detect(null));
                _engine["AlphaInstalled64"] = null;

                // Present packages at the same version mean uninstall.
                Assert.Equal(SetupOperation.Uninstall, Detect("3.6.1.0", PackageState.Present));
                var installCommand = _application.Command;
                // Command is swapped by reflection for one parsed from -uninstall. A throwaway
                // BurnEngine takes the parse, so the shared engine's variables and packages stay
                // unchanged. Even with no installed version, the result is then Uninstall, and the
                // saved command is put back afterwards.
                typeof(BootstrapperApplication).GetProperty("Command").SetValue(_application, Program.ParseCommandLine(new[] { "-uninstall" }, new BurnEngine()));
                Assert.Equal(SetupOperation.Uninstall, Detect(null));
                typeof(BootstrapperApplication).GetProperty("Command").SetValue(_application, installCommand);
            }
            finally
            {
                InFlowRegistryHelper.SetLocalMachineValue("InstallOption", null);
                InFlowRegistryHelper.SetCurrentUserValue("Remembered", null);
            }
        }

        [Fact]
        public void PlanBeginSetsTheEngineVariables()
        {
            var variables = _application.Engine.StringVariables;
            // Removes the variables that OnPlanBegin sets only in some cases, so each stage below
            // sees only what its own call set among them.
            Action clear = () =>
            {
                foreach (string name in new[] { "SQLPassword", "InstallSQL2008_x64", "InstallSQL2014_x86", "InstallLocalDB_x64", "InstallLocalDB_x86", "BackupFilePath", "BackupFileName" })
                {
                    _engine[name] = null;
                }
            };

            // A fresh install: the present SQL packages and the chosen environment's, a new password.
            clear();
            // A fresh LocalDB install with only SQL2014_x86 present. With InstallOption Unknown,
            // the numeric InstallOption variable comes out as 1.
            RecordPackages(Packages.SQL2014_x86);
            Context.SetupOperation = SetupOperation.Install;
            Context.IsResumedFromReboot = false;
            Context.InstallOption = InstallOption.Unknown;
            Context.DatabaseEnvironment = DatabaseEnvironment.LocalDB;
            Context.HostName = "host";
            Context.Port = 36191;
            _callbacks.OnPlanBegin(19);
            Assert.Equal("(localdb)", variables["SqlHostName"]);
            Assert.Equal("LocalDB", variables["DatabaseEnvironment"]);
            Assert.Equal(1, _application.Engine.NumericVariables["InstallOption"]);
            Assert.Equal("yes", variables["InstallSQL2014_x86"]);
            // The LocalDB package follows the bitness of the operating system.
            Assert.Equal("yes", variables[Environment.Is64BitOperatingSystem ? "InstallLocalDB_x64" : "InstallLocalDB_x86"]);
            Assert.Equal("host", variables["HostName"]);
            Assert.Equal("36191", variables["Port"]);
            // No password is stored yet, so a new 15-character one is made.
            Assert.Equal(15, variables["SQLPassword"].Length);

            // The old install's password is reused.
            clear();
            // An HKLM SQLPwd value is reused as SQLPassword. It is deleted once the upgrade stage
            // has finished.
            using (var key = DeploymentTests.LocalMachineKey(@"Software\inFlow Inventory\inFlow"))
            {
                key.SetValue("SQLPwd", "stored");
            }
            _callbacks.OnPlanBegin(19);
            Assert.Equal("stored", variables["SQLPassword"]);

            // After a reboot the preferences saved under HKCU come back.
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\inFlow Inventory\Setup"))
            {
                // With IsResumedFromReboot true, these HKCU values replace the context's host and
                // port 36191. InstallOption is stored as a number and the rest as strings. The key
                // is deleted and the flag reset afterwards, so later stages use the context again.
                key.SetValue("InstallOption", 2);
                key.SetValue("HostName", "saved");
                key.SetValue("Port", "5700");
                key.SetValue("DatabaseEnvironment", "Sql2014");
            }
            Context.IsResumedFromReboot = true;
            _callbacks.OnPlanBegin(19);
            Assert.Equal(2, _application.Engine.NumericVariables["InstallOption"]);
            Assert.Equal("saved", variables["HostName"]);
            Assert.Equal("5700", variables["Port"]);
            Assert.Equal(DatabaseEnvironment.Sql2014, Context.DatabaseEnvironment);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\inFlow Inventory\Setup");
            Context.IsResumedFromReboot = false;

            // An upgrade flags only the first installed SQL package.
            clear();
            // With two SQL packages present, only InstallSQL2008_x64 is set. Because clear() ran
            // first, the missing LocalDB flag comes from this call.
            RecordPackages(Packages.SQL2008R2_x64, Packages.SQLLocalDB_x64);
            Context.SetupOperation = SetupOperation.Upgrade;
            Context.InstallOption = InstallOption.StandaloneOrServer;
            _callbacks.OnPlanBegin(19);
            Assert.Equal("yes", variables["InstallSQL2008_x64"]);
            Assert.False(variables.Contains("InstallLocalDB_x64"));
            using (var key = DeploymentTests.LocalMachineKey(@"Software\inFlow Inventory\inFlow"))
            {
                key.DeleteValue("SQLPwd");
            }

            // An uninstall passes the backup only when one is asked for.
            clear();
            Context.SetupOperation = SetupOperation.Uninstall;
            var backupManager = Locator.Get<BackupManager>();
            // With DoBackupBeforeUninstall off, no backup variables appear. The second call, made
            // without clear(), must add both values from the manager.
            backupManager.DoBackupBeforeUninstall = false;
            backupManager.BackupFilePath = "/backups";
            backupManager.BackupFileName = "data.ifz";
            _callbacks.OnPlanBegin(19);
            Assert.False(variables.Contains("BackupFilePath"));
            backupManager.DoBackupBeforeUninstall = true;
            _callbacks.OnPlanBegin(19);
            Assert.Equal("/backups", variables["BackupFilePath"]);
            Assert.Equal("data.ifz", variables["BackupFileName"]);
        }

        [Fact]
        public void PlanCompleteAppliesOrShowsTheError()
        {
            // Status 0 navigates to the progress page and queues Apply. E_FAIL navigates to the
            // error page, sets the exit code to -1 and queues nothing, which the unchanged count
            // confirms. The exit code is reset afterwards.
            Context.InstallerExitCode = 0;
            Assert.Equal(Screens.ProgressPage, InstallerUITests.Receive<NavigateMessage>(() => _callbacks.OnPlanComplete(0)).Screen);
            Assert.Equal("Apply", _engine.Queued.Last());

            int queued = _engine.Queued.Length;
            Assert.Equal(Screens.ErrorPage, InstallerUITests.Receive<NavigateMessage>(() => _callbacks.OnPlanComplete(BurnEngine.E_FAIL)).Screen);
            Assert.Equal(-1, Context.InstallerExitCode);
            Assert.Equal(queued, _engine.Queued.Length);
            Context.InstallerExitCode = 0;
        }

        [Fact]
        public void InstallManagerFollowsTheApplyEvents()
        {
            var installManager = Locator.Get<InstallManager>();
            installManager.Initialize();
            Context.SetupOperation = SetupOperation.Install;

            _callbacks.OnCacheBegin();
            Assert.Equal(InstallState.Downloading, Context.InstallState);
            Assert.Equal("Cache", installManager.LastPerformedAction);
            // The cache package's id becomes a readable download status.
            _callbacks.OnCachePackageBegin("SQL2014_x64.exe", 1, 0);
            Assert.Equal("Downloading Microsoft SQL Server 2014...", installManager.Status);

            _callbacks.OnExecuteBegin(2);
            // During execution, LastPerformedAction holds the package id and the status names the
            // product being installed.
            _callbacks.OnExecutePackageBegin(BootstrapperFixture.InFlowX64, true);
            Assert.Equal("Installing inFlow...", installManager.Status);
            Assert.Equal(BootstrapperFixture.InFlowX64, installManager.LastPerformedAction);
            // Progress takes the second argument, so OnProgress(50, 75) gives 75.
            _callbacks.OnProgress(50, 75);
            Assert.Equal(75, installManager.Progress);

            // A failure of the x64 installer leaves SqlServerFailed false. The same failure of the
            // SQL package sets it, and RestartRequired sets IsRebootRequired.
            _callbacks.OnExecutePackageComplete(BootstrapperFixture.InFlowX64, BurnEngine.E_FAIL, ApplyRestart.None, 0);
            Assert.False(installManager.SqlServerFailed);
            _callbacks.OnExecutePackageComplete("SQL2014_x64.exe", BurnEngine.E_FAIL, ApplyRestart.RestartRequired, 0);
            Assert.True(installManager.SqlServerFailed);
            Assert.True(installManager.IsRebootRequired);

            // Under Uninstall, the status wording changes to Removing. BundleVersion comes from
            // the engine variable that BootstrapperFixture set.
            Context.SetupOperation = SetupOperation.Uninstall;
            _callbacks.OnExecutePackageBegin("SqlLocalDB_2014_SP1_x64.msi", true);
            Assert.Equal("Removing Microsoft SQL Server 2014 LocalDB...", installManager.Status);
            Assert.Equal("3.6.1.0", installManager.BundleVersion);
        }

        [Fact]
        public void LogManagerMergesTheInstallerLogs()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string bundleLog = Path.Combine(folder, "Setup.log");
            File.WriteAllText(bundleLog, "bundle line");
            // The package log sits beside the bundle log and is named after it. Only its
            // CAQuietExec line should reach the merged log.
            File.WriteAllLines(Path.Combine(folder, "Setup_0_inFlowSetup_x64.log"), new[] { "CAQuietExec: created the database", "other line" });
            // WixBundleLog tells the manager where the bundle log is.
            _engine["WixBundleLog"] = bundleLog;
            Context.SetupOperation = SetupOperation.Install;
            Context.InstallOption = InstallOption.ClientOnly;
            var logManager = Locator.Get<LogManager>();
            try
            {
                logManager.GenerateInstallerLog();
                string log = logManager.GetInstallerLog();
                Assert.Contains("Install Option: Client Only", log);
                Assert.Contains("Setup Operation: Install", log);
                Assert.Contains("bundle line", log);
                Assert.Contains("CAQuietExec: created the database", log);
                Assert.DoesNotContain("other line", log);
                // There is no summary file here, so the log carries the note saying so.
                Assert.Contains("Could not find Microsoft SQL Server installation Summary.txt file.", log);

                Context.SetupOperation = SetupOperation.Uninstall;
                log = logManager.GetUninstallLog();
                Assert.Contains("Setup Operation: Uninstall", log);
                Assert.Contains("bundle line", log);

                // With the bundle log deleted, the uninstall log reports the missing file instead.
                File.Delete(bundleLog);
                Assert.Contains("Could not find inFlow Inventory installation log file.", logManager.GetUninstallLog());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ErrorsAndMissingSourcesAreHandled()
        {
            // The flag is cleared first, so only the calls below can set it.
            Context.InstallState = InstallState.Executing;
            Context.AnotherInstallationInProgress = false;
            // Code 1603 leaves the flag false, while code 1500 with its message sets
            // AnotherInstallationInProgress.
            _callbacks.OnError(ErrorType.WindowsInstaller, BootstrapperFixture.InFlowX64, 1603, "failed", 0, 0, new string[0], 0);
            Assert.False(Context.AnotherInstallationInProgress);
            _callbacks.OnError(ErrorType.WindowsInstaller, BootstrapperFixture.InFlowX64, 1500, "another installation", 0, 0, new string[0], 0);
            Assert.True(Context.AnotherInstallationInProgress);

            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // A missing local path with a download URL is answered with Download. Without a URL,
            // or when the local file exists (the test assembly itself), the answer is not
            // Download.
            Assert.Equal(Result.Download, _callbacks.OnResolveSource("SQL2014_x64.exe", "payload", missing, "http://download.example/sql.exe"));
            Assert.NotEqual(Result.Download, _callbacks.OnResolveSource("SQL2014_x64.exe", "payload", missing, null));
            Assert.NotEqual(Result.Download, _callbacks.OnResolveSource("SQL2014_x64.exe", "payload", typeof(BootstrapperTests).Assembly.Location, "http://download.example/sql.exe"));
        }

        [Fact]
        public void PageCommandsAskTheEngineToPlan()
        {
            var backupManager = Locator.Get<BackupManager>();
            var uninstall = Locator.Get<UninstallWelcomePageViewModel>();
            // For a server install with a backup, the command splits BackupFilePath into the
            // manager's folder /backups and file name mine.ifz, then queues Plan Uninstall.
            uninstall.IsClientOnly = false;
            uninstall.BackupData = true;
            uninstall.BackupFilePath = "/backups/mine.ifz";
            uninstall.UninstallCommand.Execute(null);
            Assert.True(backupManager.DoBackupBeforeUninstall);
            Assert.Equal("/backups", backupManager.BackupFilePath);
            Assert.Equal("mine.ifz", backupManager.BackupFileName);
            Assert.Equal("Plan Uninstall", _engine.Queued.Last());

            backupManager.DoBackupBeforeUninstall = false;
            // A client-only uninstall leaves the backup off, even though BackupData is still true.
            uninstall.IsClientOnly = true;
            uninstall.UninstallCommand.Execute(null);
            Assert.False(backupManager.DoBackupBeforeUninstall);

            // Counted before the reminder's Continue, which adds one Plan Install. The update
            // page's Install adds another, so the count ends at queued + 2, checked without any
            // wait.
            int queued = _engine.Queued.Length;
            Locator.Get<UpgradeServerReminderPageViewModel>().ContinueCommand.Execute(null);
            Assert.Equal("Plan Install", _engine.Queued.Last());

            Context.InstallOption = InstallOption.StandaloneOrServer;
            var update = Locator.Get<UpdateWelcomePageViewModel>();
            update.AcceptedLicenseAgreement = true;
            update.InstallCommand.Execute(null);
            Assert.Equal(queued + 2, _engine.Queued.Length);
            Assert.Equal("Plan Install", _engine.Queued.Last());
        }
    }
}
