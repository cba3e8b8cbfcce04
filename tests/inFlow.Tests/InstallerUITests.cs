/*
 * Tests the installer UI view models, which are taken from Locator and share one InstallerContext
 * that each test fills in before running a command. A command's outcome arrives as a messenger
 * message, such as StartInstallMessage or NavigateMessage, and Receive captures it. PackageManager
 * keeps package states in a static dictionary, so its test clears it at both ends. The remaining
 * tests write to the current user's registry and the shared program data folder, then remove what
 * they created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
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
    public class InstallerUITests
    {
        /// <summary>
        /// Every view model is expected to read this same context, so a value set here steers the
        /// command a test runs next.
        /// </summary>
        internal static InstallerContext Context => Locator.Get<InstallerContext>();

        /// <summary>
        /// Runs the action and returns the first message of type T that it sends, on any thread.
        /// </summary>
        internal static T Receive<T>(Action action) where T : class
        {
            T received = null;
            var arrived = new ManualResetEventSlim();
            // A fresh recipient object ties the registration to this call, so the Unregister below
            // removes only this handler.
            var recipient = new object();
            // Registration comes before the action runs, so a message sent synchronously during
            // the action is still caught.
            Messenger.Default.Register<T>(recipient, message =>
            {
                // Only the first message is kept; later ones of the same type are ignored.
                if (received == null)
                {
                    received = message;
                    arrived.Set();
                }
            }, true);
            try
            {
                action();
                // A message may come from a background task, so the wait allows up to 30 seconds
                // before failing with the type name.
                Assert.True(arrived.Wait(TimeSpan.FromSeconds(30)), "no " + typeof(T).Name);
                return received;
            }
            finally
            {
                // Unregistering in finally stops this handler from catching messages sent by later
                // tests.
                Messenger.Default.Unregister<T>(recipient);
            }
        }

        private static List<AppServerConnectionInfo> Servers(int count)
        {
            var servers = new List<AppServerConnectionInfo>();
            for (int i = 0; i < count; i++)
            {
                // Server i is "server" + i on port 5700 + i, so Servers(1) yields server0:5700.
                servers.Add(new AppServerConnectionInfo("server" + i, 5700 + i));
            }
            return servers;
        }

        [Fact]
        public void PackageManagerMapsIdsAndAnswersFromDetectedStates()
        {
            // PackageStates is static and shared, so it is cleared before use.
            PackageManager.PackageStates.Clear();
            // File names are matched to packages by product, version-free; "sql2014_x64.exe" is
            // expected to match none.
            Assert.Equal(Packages.inFlowSetup_x64, PackageManager.GetPackageFromString("inFlowSetup_3.6.1_x64.msi"));
            Assert.Equal(Packages.SQLLocalDB_x86, PackageManager.GetPackageFromString("SqlLocalDB_2014_SP1_x86.msi"));
            Assert.Null(PackageManager.GetPackageFromString("sql2014_x64.exe"));
            Assert.Equal("Microsoft SQL Server 2008 R2", Packages.SQL2008R2_x86.GetFriendlyName());
            Assert.True(PackageManager.IsSqlServer(Packages.SQLLocalDB_x64));
            Assert.False(PackageManager.IsSqlServer((Packages?)null));
            Assert.True(PackageManager.IsWindowsInstaller45(Packages.WindowsInstaller45_XP_X86));
            Assert.True(PackageManager.IsInFlowSetup(Packages.inFlowSetup_x86));

            // Before detection has recorded every SQL package, the checks refuse to answer.
            PackageManager.PackageStates[Packages.SQLLocalDB_x64] = PackageState.Present;
            // With only one SQL package recorded, the installed checks are expected to throw
            // rather than guess.
            Assert.Throws<Exception>(() => PackageManager.IsSqlServerInstalled);
            Assert.Throws<Exception>(() => PackageManager.IsInFlowInstalled);

            // Every other package is marked Absent, leaving LocalDB x64 as the only present one.
            foreach (Packages package in Enum.GetValues(typeof(Packages)))
            {
                if (package != Packages.SQLLocalDB_x64)
                {
                    PackageManager.PackageStates[package] = PackageState.Absent;
                }
            }
            Assert.True(Packages.SQLLocalDB_x64.IsInstalled());
            Assert.False(Packages.SQL2014_x64.IsInstalled());
            Assert.True(PackageManager.IsSqlServerInstalled);
            // A present LocalDB counts as SQL Server installed, but not as the inFlow SQL
            // instance.
            Assert.False(PackageManager.IsInFlowSqlInstanceInstalled);
            Assert.False(PackageManager.IsInFlowInstalled);
            PackageManager.PackageStates.Clear();
        }

        [Fact]
        public void InstallWelcomeInstallFollowsTheServerSearch()
        {
            var page = Locator.Get<InstallWelcomePageViewModel>();
            // The license is accepted first so that the install command goes on to look at the
            // server search.
            page.AcceptedLicenseAgreement = true;

            // A null search task and an empty result both lead to a standalone-or-server install;
            // exactly one found server leads to the quick install page.
            Context.FindAppServersTask = null;
            Assert.Equal(InstallOption.StandaloneOrServer, Receive<StartInstallMessage>(() => page.InstallCommand.Execute(null)).Content);

            Context.FindAppServersTask = Task.FromResult(Servers(1));
            Assert.Equal(Screens.QuickInstallPage, Receive<NavigateMessage>(() => page.InstallCommand.Execute(null)).Screen);

            Context.FindAppServersTask = Task.FromResult(Servers(0));
            Assert.Equal(InstallOption.StandaloneOrServer, Receive<StartInstallMessage>(() => page.InstallCommand.Execute(null)).Content);
        }

        [Fact]
        public void QuickInstallConnectsToTheOnlyServerOrAsksForOne()
        {
            var page = Locator.Get<QuickInstallPageViewModel>();

            // One available server is used directly, and its host and port are copied into the
            // context.
            Context.AvailableAppServers = Servers(1);
            Assert.Equal(InstallOption.ClientOnly, Receive<StartInstallMessage>(() => page.ConnectCommand.Execute(null)).Content);
            Assert.Equal("server0", Context.HostName);
            Assert.Equal(5700, Context.Port);

            // With two servers, no choice is made for the user, who is sent to the server
            // selection page.
            Context.AvailableAppServers = Servers(2);
            Assert.Equal(Screens.SelectServerPage, Receive<NavigateMessage>(() => page.ConnectCommand.Execute(null)).Screen);
        }

        [Fact]
        public void CustomInstallClientOnlyTakesTheFoundServer()
        {
            var page = Locator.Get<CustomInstallPageViewModel>();
            Context.FindAppServersTask = Task.FromResult(Servers(1));

            // The single server found by the search becomes the context's host.
            Assert.Equal(InstallOption.ClientOnly, Receive<StartInstallMessage>(() => page.ClientOnlyCommand.Execute(null)).Content);
            Assert.Equal("server0", Context.HostName);
        }

        [Fact]
        public void SelectServerInstallsAsClientOfTheChosenServer()
        {
            // The search task is set before the page is fetched so the page has servers to offer.
            Context.FindAppServersTask = Task.FromResult(Servers(3));
            var page = Locator.Get<SelectServerPageViewModel>();
            // No server listens there, so the version lookup that the choice starts fails.
            page.SelectedHost = new AppServerConnectionInfo("localhost", 1);

            Assert.True(page.IsHostSelected);
            // Installing copies the chosen host and port into the context and starts a client-only
            // install.
            Assert.Equal(InstallOption.ClientOnly, Receive<StartInstallMessage>(() => page.InstallCommand.Execute(null)).Content);
            Assert.Equal("localhost", Context.HostName);
            Assert.Equal(1, Context.Port);
            // The failed lookup must finish loading without showing a version mismatch warning.
            Assert.True(SpinWait.SpinUntil(() => !page.IsLoading, TimeSpan.FromSeconds(30)));
            Assert.False(page.ShowVersionMismatchWarning);
        }

        [Fact]
        public void CancelPageVetoesClosingOnlyOnItsOwnScreen()
        {
            // Fetching the view model lets it handle the close requests sent below.
            Locator.Get<CancelPageViewModel>();

            Context.CurrentScreen = Screens.CancelPage;
            var args = new CancelEventArgs();
            Messenger.Default.Send(new RequestCloseApplicationMessage(args));
            // While the cancel page is current, closing is vetoed; on any other screen the request
            // passes.
            Assert.True(args.Cancel);

            Context.CurrentScreen = Screens.DonePage;
            args = new CancelEventArgs();
            Messenger.Default.Send(new RequestCloseApplicationMessage(args));
            Assert.False(args.Cancel);
        }

        [Fact]
        public void RegistryBackupRestoresWithoutOverwriting()
        {
            string path = @"Software\inFlow Tests\" + Guid.NewGuid().ToString("N");
            using (var key = Registry.CurrentUser.CreateSubKey(path))
            {
                key.SetValue("Kept", "old");
                key.SetValue("Lost", 7, RegistryValueKind.DWord);
            }

            // The backup captures both values before the key is deleted and recreated with only a
            // new Kept.
            var backup = RegistryBackup.BackupValues(Registry.CurrentUser, path);
            Registry.CurrentUser.DeleteSubKeyTree(path);
            using (var key = Registry.CurrentUser.CreateSubKey(path))
            {
                key.SetValue("Kept", "new");
            }
            // Passing false keeps values that already exist, so only missing ones are written
            // back.
            RegistryBackup.RestoreValues(backup, false);

            using (var key = Registry.CurrentUser.OpenSubKey(path))
            {
                Assert.Equal("new", key.GetValue("Kept"));
                // The DWord comes back from the registry as an int, so it compares equal to 7.
                Assert.Equal(7, key.GetValue("Lost"));
            }
            // Backing up a key that does not exist yields null.
            Assert.Null(RegistryBackup.BackupValues(Registry.CurrentUser, path + @"\Missing"));
            Registry.CurrentUser.DeleteSubKeyTree(path);
        }

        [Fact]
        public void MigrationLogIsTheNewestUpgradeLogOnceItHasText()
        {
            string backupFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "inFlow Inventory\\Backup");
            string folder = Path.Combine(backupFolder, Guid.NewGuid().ToString("N"));
            // No backup folder yet (a machine that has never upgraded): no log.
            Assert.Null(MigrationLogProvider.GetMigrationLogPath());
            Directory.CreateDirectory(folder);
            string older = Path.Combine(folder, "UpgradeLog1.txt");
            string newer = Path.Combine(folder, "UpgradeLog2.txt");
            File.WriteAllText(older, "older errors");
            // Timestamps are pushed years ahead so these two files are newer than any upgrade log
            // already on the machine.
            File.SetLastWriteTime(older, DateTime.Now.AddYears(1));
            File.WriteAllText(newer, "");
            File.SetLastWriteTime(newer, DateTime.Now.AddYears(2));
            try
            {
                // The newest log is empty, so no path is expected, even though an older log has
                // text.
                Assert.Null(MigrationLogProvider.GetMigrationLogPath());

                File.WriteAllText(newer, "newer errors");
                // Writing the text updates the file time, so it is pushed ahead again to keep this
                // file the newest.
                File.SetLastWriteTime(newer, DateTime.Now.AddYears(2));
                // The search is expected to reach logs in subfolders of the backup folder.
                Assert.Equal(newer, MigrationLogProvider.GetMigrationLogPath());
            }
            finally
            {
                Directory.Delete(folder, true);
                // The backup folder is removed only if this test left it empty, so existing
                // backups survive.
                if (!Directory.EnumerateFileSystemEntries(backupFolder).Any()) Directory.Delete(backupFolder);
            }
        }
    }
}
