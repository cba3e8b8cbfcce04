/*
 * Drives a WiX Burn bootstrapper engine and keeps it in step with a separately running WPF
 * installer UI, with the two talking through MVVM Light messages. Run loads helper assemblies,
 * resets the shared InstallerContext and subscribes to UI messages, then either runs a silent
 * uninstall during a related upgrade or runs the App window until it closes. During detection, the
 * engine callbacks decide the setup operation (install, upgrade, downgrade, uninstall or a blocked
 * case) and recover the database environment and port. OnDetectComplete then plans directly or
 * sends the UI to a welcome page. OnPlanBegin copies context values into engine variables,
 * OnPlanComplete starts Apply once inFlow is no longer running, and OnApplyComplete restores
 * backups, reports the result and navigates. Four ManualResetEvents make engine-thread callbacks
 * wait for UI events: the UI finishing loading, the progress page being shown, and the application
 * closing.
 */
using System;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.IO;
using System.Reflection;
using GalaSoft.MvvmLight.Messaging;
using System.Net;
using System.Windows;
using System.Security.Principal;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using inFlowInstaller.Common;
using inFlow.Deployment;

namespace Renrenex.InFlow.InstallerUI
{
    /// <summary>
    /// Engine callbacks and the UI share state only through the InstallerContext resolved from
    /// Locator. The constructor registers this instance there, and later steps call back into it
    /// through messages and engine events.
    /// </summary>
    public class inFlowBootstrapperApplication : BootstrapperApplication
    {
        /// <summary>
        /// Starts unset and is set when the UI sends UILoadedMessage. OnDetectComplete waits on it
        /// before navigating, but only when a WPF Application exists, so the silent path does not
        /// block here.
        /// </summary>
        private readonly ManualResetEvent _uiWaitHandle = new ManualResetEvent(false);
        /// <summary>
        /// Starts unset and is set only when the progress page is reported shown. OnElevate waits
        /// on it, so elevation cannot continue while another screen is up.
        /// </summary>
        private readonly ManualResetEvent _elevationWaitHandle = new ManualResetEvent(false);
        /// <summary>
        /// Starts set, so the wait at the end of OnApplyComplete passes straight through. It is
        /// reset only when a restart is needed, and set again by ApplicationClosingMessage.
        /// </summary>
        private readonly ManualResetEvent _restartWaitHandle = new ManualResetEvent(true);
        /// <summary>
        /// Starts set and is reset only when the user cancels during execution. CancelExecute then
        /// holds each progress callback until the progress page has been shown again.
        /// </summary>
        private readonly ManualResetEvent _rollbackWaitHandle = new ManualResetEvent(true);
        /// <summary>
        /// False on the first Apply attempt. The retry timer in ApplyAfterInFlowHasClosed sets it
        /// to true, so the second check runs in blocking mode and shows the waiting page.
        /// </summary>
        private bool _blockProcessDueToInFlow;
        /// <summary>
        /// Non-null only for a StandaloneOrServer upgrade from major version 2 to a higher major
        /// version. It is restored after a successful apply and also selects the migration errors
        /// page.
        /// </summary>
        private RegistryBackup _v2backup;

        public const string ProductDisplayVersion = "3.6.1";

        /// <summary>
        /// These properties look up Locator on every read and cache nothing, so each use sees
        /// whatever instance Locator holds at that moment.
        /// </summary>
        private InstallerContext _context { get { return Locator.Get<InstallerContext>(); } }
        private InstallManager _installManager { get { return Locator.Get<InstallManager>(); } }
        private AppServerLocator _appServerLocator { get { return Locator.Get<AppServerLocator>(); } }
        private BackupManager _backupManager { get { return Locator.Get<BackupManager>(); } }
        private UsageTracker _usageTracker { get { return Locator.Get<UsageTracker>(); } }
        private ProcessManager _processManager { get { return Locator.Get<ProcessManager>(); } }
        private LogManager _logManager { get { return Locator.Get<LogManager>(); } }

        public inFlowBootstrapperApplication()
        {
            Locator.Register(this);
        }

        /// <summary>
        /// Runs once on the bootstrapper thread. Every exception, including one thrown by the App,
        /// ends in Engine.Quit(-1) after the exception chain is logged.
        /// </summary>
        protected override void Run()
        {
            try
            {
                // Must come first, because the App and the Messenger registrations below depend on
                // the assemblies loaded here.
                LoadAssemblies();

                _context.SetupOperation = InFlowInstallerService.SetupOperation.Unknown;
                _context.UserCancelled = false;
                _context.InstallOption = InFlowInstallerService.InstallOption.Unknown;
                // Only a reboot resume counts. Other resume types leave this false, and
                // OnPlanBegin then does not read the saved setup preferences.
                _context.IsResumedFromReboot = (Command.Resume == ResumeType.Reboot);
                _context.InstallState = InstallState.NotStarted;
                _context.ShareMyData = true;

                _context.HostName = Dns.GetHostName();
                // This is the first default. OnDetectComplete may replace it from the registry or
                // GuessDefaultPort, and OnPlanBegin may replace it from preferences saved before a
                // reboot.
                _context.Port = AppServerConnectionInfo.DefaultAppServerPortStarting36;

                // Registration happens before App runs, so no UI message sent at startup is
                // missed.
                HookupEvents();

                // This is the silent branch: no full UI and an uninstall that is part of an
                // upgrade of a related bundle. The extra handlers below run alongside the
                // overridden On* methods, not instead of them.
                if ((Command.Display == Display.Embedded || Command.Display == Display.None)
                    && Command.Action == LaunchAction.Uninstall
                    && Command.Relation == RelationType.Upgrade)
                {
                    // For each SQL Server package that detection found Present, the requested
                    // state is forced to Present, so this uninstall leaves that SQL Server in
                    // place.
                    PlanPackageBegin += (s, e) =>
                    {
                        Packages? package = PackageManager.GetPackageFromString(e.PackageId);
                        // PackageStates is filled by OnDetectPackageComplete during Detect, which
                        // is requested before Plan below, so the lookup sees detected states.
                        if (package.HasValue && PackageManager.IsSqlServer(package)
                        && PackageManager.PackageStates.ContainsKey(package.Value) && PackageManager.PackageStates[package.Value] == PackageState.Present)
                        {
                            e.State = RequestState.Present;
                        }
                    };
                    // Quits once the plan has failed or the apply has completed. The exit code is
                    // passed on, because OnPlanComplete and OnApplyComplete set it only after
                    // these events.
                    PlanComplete += (s, e) =>
                    {
                        if (e.Status < 0)
                        {
                            Engine.Quit(-1);
                        }
                    };
                    // Apply itself is started by OnPlanComplete through ApplyAfterInFlowHasClosed,
                    // the same way as in the UI path. A non-negative status quits with the context
                    // exit code, anything else with -1.
                    ApplyComplete += (s, e) => Engine.Quit(e.Status >= 0 ? _context.InstallerExitCode : -1);
                    Engine.Detect();
                    Engine.Plan(LaunchAction.Uninstall);
                }
                else
                {
                    // Normal scenario
                    App app = new App();
                    // Blocks until the WPF application shuts down. InstallerExitCode holds
                    // whatever the callbacks set during the run, for example -1 after a failed
                    // plan or apply.
                    app.Run();

                    Engine.Quit(_context.InstallerExitCode);
                }
            }
            catch (Exception ex)
            {
                // Walks the InnerException chain from the outermost exception inward, logging
                // message and stack trace for each level.
                while (ex != null)
                {
                    Engine.Log(LogLevel.Error, ex.Message);
                    Engine.Log(LogLevel.Error, ex.StackTrace);
                    ex = ex.InnerException;
                }

                Engine.Quit(-1);
            }
        }

        /// <summary>
        /// Loads the dependencies by full path from the directory of the executing assembly. If a
        /// file is missing, LoadFile throws, and Run's catch logs the error and quits with -1.
        /// </summary>
        private void LoadAssemblies()
        {
            var basepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Assembly.LoadFile(Path.Combine(basepath, "System.Windows.Interactivity.dll"));
            Assembly.LoadFile(Path.Combine(basepath, "CommonServiceLocator.dll"));
            Assembly.LoadFile(Path.Combine(basepath, "GalaSoft.MvvmLight.dll"));
            Assembly.LoadFile(Path.Combine(basepath, "GalaSoft.MvvmLight.Extras.dll"));
            Assembly.LoadFile(Path.Combine(basepath, "Nito.KitchenSink.NotifyPropertyChanged.dll"));
        }

        private void HookupEvents()
        {
            // This only releases the wait in OnDetectComplete. The message content is ignored.
            Messenger.Default.Register<UILoadedMessage>(this, (msg) => _uiWaitHandle.Set());
            // The install option chosen by the UI travels as the message content into
            // StartInstallAsync.
            Messenger.Default.Register<StartInstallMessage>(this, (msg) => StartInstallAsync(msg.Content));
            Messenger.Default.Register<CancelSetupMessage>(this, OnCancelSetupMessage);
            Messenger.Default.Register<ScreenChangedMessage>(this, OnScreenChangedMessage);
            Messenger.Default.Register<ApplicationClosingMessage>(this, OnCloseApplicationMessage);
        }

        /// <summary>
        /// Starts the search without waiting for it. The task is stored in the context so other
        /// code can wait on it, and the continuation stores the result when the task finishes. If
        /// the task faults, task.Result throws inside the continuation and AvailableAppServers
        /// keeps its previous value.
        /// </summary>
        public void FindAppServers()
        {
            _context.FindAppServersTask = _appServerLocator.FindAppServerAsync();

            _context.FindAppServersTask.ContinueWith((task) =>
            {
                return _context.AvailableAppServers = task.Result;
            });
        }

        /// <summary>
        /// The option is stored before Plan is requested, because OnPlanBegin reads InstallOption
        /// to set engine variables and to pick the SQL packages.
        /// </summary>
        public void StartInstallAsync(InFlowInstallerService.InstallOption installOptionPreference)
        {
            Messenger.Default.Send(new NavigateMessage(Screens.ProgressPage));
            _context.InstallOption = installOptionPreference;
            Engine.Plan(LaunchAction.Install);
        }

        /// <summary>
        /// Runs before any package callback, so the option read here is what
        /// OnDetectPackageComplete sees when it checks for a long running upgrade.
        /// </summary>
        protected override void OnDetectBegin(DetectBeginEventArgs args)
        {
            base.OnDetectBegin(args);
            
            // read the install option
            try
            {
                // On a 64-bit OS the 64-bit view is opened whatever the bitness of this process,
                // so the value comes from the native hive.
                var registryView =
                    (Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView).OpenSubKey(@"Software\inFlow Inventory");
                var value = key.GetValue("InstallOption") as string;
                // A missing key gives a null key, and GetValue then throws; an unknown name makes
                // Enum.Parse throw. Both land in the catch as Unknown. An empty or missing value
                // also gives Unknown, while a name such as ClientOnly parses directly.
                _context.InstallOption = string.IsNullOrEmpty(value) ? InFlowInstallerService.InstallOption.Unknown : (InFlowInstallerService.InstallOption)
                    Enum.Parse(typeof (InFlowInstallerService.InstallOption), value);
            }
            catch
            {
                _context.InstallOption = InFlowInstallerService.InstallOption.Unknown;
            }
        }

        /// <summary>
        /// Called once per package. Packages that GetPackageFromString does not recognise are
        /// ignored. Only the two inFlow setup packages change SetupOperation, and a later package's
        /// callback can overwrite what an earlier one set.
        /// </summary>
        protected override void OnDetectPackageComplete(DetectPackageCompleteEventArgs e)
        {
            base.OnDetectPackageComplete(e);

            Packages? package = PackageManager.GetPackageFromString(e.PackageId);
            if (package == null)
            {
                return;
            }

            // Recorded for every recognised package. The PlanPackageBegin handler in Run reads
            // these states to keep SQL Server packages during a silent uninstall.
            PackageManager.PackageStates[package.Value] = e.State;

            if (package.Value == Packages.inFlowSetup_x64 || package.Value == Packages.inFlowSetup_x86)
            {
                // Either architecture's package being Present, or an uninstall launch, gives
                // Uninstall. For example, x86 Absent followed by x64 Present ends as Uninstall.
                if (e.State == PackageState.Present || Command.Action == LaunchAction.Uninstall)
                {
                    _context.SetupOperation = InFlowInstallerService.SetupOperation.Uninstall;
                }
                else if (Engine.StringVariables.Contains("AlphaInstalled32") && Engine.StringVariables["AlphaInstalled32"] == "1" ||
                   Engine.StringVariables.Contains("AlphaInstalled64") && Engine.StringVariables["AlphaInstalled64"] == "1")
                {
                    // Either AlphaInstalled variable equal to "1" blocks the install. This branch
                    // does not require Unknown, so it can replace a result set by an earlier
                    // package.
                    _context.SetupOperation = InFlowInstallerService.SetupOperation.BlockInstallOverAlpha;
                }
                else if (_context.SetupOperation == InFlowInstallerService.SetupOperation.Unknown && e.State == PackageState.Absent)
                {
                    // The presence of VersionNT64 is taken to mean a 64-bit OS. Only the package
                    // matching that architecture goes on, and the other returns with the operation
                    // still Unknown.
                    if (Engine.VersionVariables.Contains("VersionNT64"))
                    {
                        if (package.Value != Packages.inFlowSetup_x64)
                        {
                            return;
                        }
                    }
                    else if (package.Value != Packages.inFlowSetup_x86)
                    {
                        return;
                    }
             
                    _context.SetupOperation = InFlowInstallerService.SetupOperation.Install;
                    // Compared with BundleVersion below, for example old 3.5 and new 3.6.1 gives
                    // Upgrade, equal versions block, and a lower new version gives Downgrade. A
                    // null old version leaves the operation as Install.
                    Version oldInFlowVersion = this.GetOldInFlowVersion();
                    Version newInFlowVersion = Engine.VersionVariables["BundleVersion"];

                    Engine.Log(LogLevel.Standard, string.Format("Old version: {0}, New Version: {1}", oldInFlowVersion, newInFlowVersion));

                    if (oldInFlowVersion != null)
                    {
                        if (newInFlowVersion < oldInFlowVersion)
                        {
                            _context.SetupOperation = InFlowInstallerService.SetupOperation.Downgrade;
                        }
                        else if (newInFlowVersion == oldInFlowVersion)
                        {
                            _context.SetupOperation = InFlowInstallerService.SetupOperation.BlockSameVersionInstall;
                        }
                        else
                        {
                            _context.SetupOperation = InFlowInstallerService.SetupOperation.Upgrade;

                            // A long running upgrade needs both a StandaloneOrServer option read
                            // in OnDetectBegin and a higher major version. For example, 2.x to
                            // 3.6.1 qualifies, but 3.5 to 3.6.1 does not.
                            if (_context.InstallOption == InFlowInstallerService.InstallOption.StandaloneOrServer &&
                                oldInFlowVersion.Major < newInFlowVersion.Major)
                            {
                                Engine.Log(LogLevel.Standard, "Detected long running upgrade.");
                                _context.IsLongRunningOperation = true;

                                if (oldInFlowVersion.Major == 2)
                                {
                                    Engine.Log(LogLevel.Standard, "Backing up registry keys for V3 upgrade.");
                                    // Takes a snapshot of the current user's values.
                                    // OnApplyComplete restores it only if the apply succeeds.
                                    _v2backup = RegistryBackup.BackupValues(Registry.CurrentUser, @"Software\inFlow Inventory");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The 32-bit exe version wins. The 64-bit one is used only when the first variable is
        /// missing, and null comes back when neither exists.
        /// </summary>
        private Version GetOldInFlowVersion()
        {
            Version version = Engine.VersionVariables.Contains("inFlowExeVersion") ?
                Engine.VersionVariables["inFlowExeVersion"] : null;
            Version version64 = Engine.VersionVariables.Contains("inFlowExe64Version") ?
                Engine.VersionVariables["inFlowExe64Version"] : null;

            if (version == null)
            {
                version = version64;
            }

            return version;
        }

        protected override void OnDetectRelatedMsiPackage(DetectRelatedMsiPackageEventArgs e)
        {
            base.OnDetectRelatedMsiPackage(e);
        }

        /// <summary>
        /// Whichever of this and the package callbacks runs later decides the operation. The
        /// version branch of OnDetectPackageComplete needs Unknown, so it will not replace
        /// Downgrade when this ran first.
        /// </summary>
        protected override void OnDetectRelatedBundle(DetectRelatedBundleEventArgs e)
        {
            base.OnDetectRelatedBundle(e);

            if (e.Operation == RelatedOperation.Downgrade)
            {
                _context.SetupOperation = InFlowInstallerService.SetupOperation.Downgrade;
            }
        }

        /// <summary>
        /// Decides what happens after detection: the database environment and port are settled
        /// first, then either Plan is requested at once or the UI is sent to a page that matches
        /// the operation.
        /// </summary>
        protected override void OnDetectComplete(DetectCompleteEventArgs e)
        {
            base.OnDetectComplete(e);

            if (Application.Current != null)
            {
                // Without this wait, the navigation messages below could be sent before the UI has
                // reported that it loaded.
                _uiWaitHandle.WaitOne();
            }

            if (_context.SetupOperation == InFlowInstallerService.SetupOperation.Upgrade ||
                _context.SetupOperation == InFlowInstallerService.SetupOperation.Uninstall)
            {
                try
                {
                    Engine.Log(LogLevel.Standard, "Attempting to recover DatabaseEnvironment from registry");
                    var registryView =
                        (Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                    var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView).OpenSubKey(@"Software\inFlow Inventory");
                    var value = key.GetValue("DatabaseEnvironment") as string;
                    // A missing key or value makes the lookup or Enum.Parse throw, and the catch
                    // falls back to Sql2008.
                    _context.DatabaseEnvironment = (DatabaseEnvironment) Enum.Parse(typeof (DatabaseEnvironment), value);
                }
                catch
                {
                    _context.DatabaseEnvironment = DatabaseEnvironment.Sql2008;
                }

                try
                {
                    // there might be an entry in localmachine\software\inflow inventory\port, meaning the server instance is running on a non-default port
                    Engine.Log(LogLevel.Standard, "Attempting to recover Port from registry");
                    var registryView =
                        (Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

                    var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView).OpenSubKey(@"Software\inFlow Inventory");
                    // The null-conditional operator keeps a missing key from throwing. The value
                    // then stays null and is covered by the fallback below.
                    var portValueLocalMachine = key?.GetValue("Port") as string;

                    // there might be an entry in currentuser\software\inflow inventory\port, meaning the client port has been changed
                    key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, registryView).OpenSubKey(@"Software\inFlow Inventory");
                    var portValueCurrentUser = key?.GetValue("Port") as string;


                    // prioritize the client machine port
                    var portValue = portValueCurrentUser ?? portValueLocalMachine;

                    int port;

                    if (int.TryParse(portValue, out port))
                    {
                        _context.Port = port;
                    }
                    else
                    {
                        // fall back to guessing the port based on version
                        Engine.Log(LogLevel.Standard, "Failed to recover Port from registry");
                        _context.Port = GuessDefaultPort();
                    }
                }
                catch
                {
                    Engine.Log(LogLevel.Standard, "Error recovering Port from registry");
                    _context.Port = GuessDefaultPort();
                }

                Engine.Log(LogLevel.Standard, $"Port set to {this._context.Port}");
            }
            else if (_context.SetupOperation == InFlowInstallerService.SetupOperation.Install)
            {
                // Version comparison is component by component, so 6.1 (Windows 7) and later get
                // LocalDB, while 6.0.6002 falls to Sql2008.
                if (Environment.OSVersion.Version >= new Version("6.1"))
                {
                    _context.DatabaseEnvironment = DatabaseEnvironment.LocalDB;
                }
                else
                {
                    _context.DatabaseEnvironment = DatabaseEnvironment.Sql2008;
                }
            }

            // An install resumed after a reboot skips the welcome screen and plans with the saved
            // preferences. An uninstall while inFlow is not installed also plans straight away.
            if (_context.SetupOperation == InFlowInstallerService.SetupOperation.Install && _context.IsResumedFromReboot)
            {
                Engine.Plan(LaunchAction.Install);
            }
            else if (_context.SetupOperation == InFlowInstallerService.SetupOperation.Uninstall && !PackageManager.IsInFlowInstalled)
            {
                Engine.Plan(LaunchAction.Uninstall);
            }
            else if (_context.SetupOperation == InFlowInstallerService.SetupOperation.Downgrade || _context.SetupOperation == InFlowInstallerService.SetupOperation.BlockSameVersionInstall)
            {
                Messenger.Default.Send(new NavigateMessage(Screens.DowngradePage));
            }
            else if (_context.SetupOperation == InFlowInstallerService.SetupOperation.BlockInstallOverAlpha)
            {
                Messenger.Default.Send(new NavigateMessage(Screens.AlphaInstalledPage));
            }
            else if (_context.SetupOperation == InFlowInstallerService.SetupOperation.Uninstall)
            {
                Messenger.Default.Send(new NavigateMessage(Screens.UninstallWelcomePage));
            }
            else if (_context.SetupOperation == InFlowInstallerService.SetupOperation.Upgrade)
            {
                Messenger.Default.Send(new NavigateMessage(Screens.UpdateWelcomePage));

                // Do not search for App Servers in Server Only mode
                if (_context.InstallOption != InFlowInstallerService.InstallOption.StandaloneOrServer)
                    FindAppServers();
            }
            else
            {
                Messenger.Default.Send(new NavigateMessage(Screens.InstallWelcomePage));
                FindAppServers();
            }
        }

        /// <summary>
        /// Maps the old version to a default port: no version or major 2 gives the 3.6 default, and
        /// any other major is judged by its minor alone. For example, 3.5 gives the pre-3.6 port,
        /// 3.6 the new one, and 4.0 also gives the pre-3.6 port.
        /// </summary>
        private int GuessDefaultPort()
        {
            Version oldInFlowVersion = this.GetOldInFlowVersion();
            if (oldInFlowVersion == null)
            {
                return AppServerConnectionInfo.DefaultAppServerPortStarting36;
            }
            if (oldInFlowVersion.Major == 2)
            {
                return AppServerConnectionInfo.DefaultAppServerPortStarting36;
            }
            else
            {
                if (oldInFlowVersion.Minor < 6)
                {
                    return AppServerConnectionInfo.DefaultAppServerPortBefore36;
                }

                return AppServerConnectionInfo.DefaultAppServerPortStarting36;
            }
        }

        /// <summary>
        /// Runs for every Plan request and is the only place context values reach the engine
        /// variables read by the packages. The operation-specific blocks below depend on
        /// SetupOperation being final by now.
        /// </summary>
        protected override void OnPlanBegin(PlanBeginEventArgs e)
        {
            base.OnPlanBegin(e);

            // The Authenticated Users SID is translated into the local account name, so the
            // variable holds the name in the machine's language.
            Engine.StringVariables["AuthenticatedUsers"] = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null).Translate(typeof(NTAccount)).Value;
            Engine.StringVariables["ShareMyData"] = (_context.ShareMyData ? "yes" : "no");
            Engine.StringVariables["SqlHostName"] = (_context.UseLocalDB ? "(localdb)" : ".");
            Engine.StringVariables["DatabaseEnvironment"] = _context.DatabaseEnvironment.ToString();
            // UseLocalDB is only ever set to "yes" here and is not cleared when UseLocalDB is
            // false.
            if (_context.UseLocalDB)
            {
                Engine.StringVariables["UseLocalDB"] = "yes";
            }


            if (_context.SetupOperation == InFlowInstallerService.SetupOperation.Install ||
                _context.SetupOperation == InFlowInstallerService.SetupOperation.Upgrade)
            {
                // An existing non-empty SQLPassword, for example one passed on the command line,
                // is kept. Otherwise the old password from HKLM is tried, and any failure there is
                // ignored.
                if (!Engine.StringVariables.Contains("SQLPassword") || string.IsNullOrEmpty(Engine.StringVariables["SQLPassword"]))
                {
                    string sqlPassword = null;

                    try
                    {
                        Engine.Log(LogLevel.Standard, "Attempting to recover SQLPassword from registry");
                        var registryView =
                            (Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                        var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView).OpenSubKey(@"Software\inFlow Inventory\inFlow");
                        sqlPassword = key.GetValue("SQLPwd") as string;
                    }
                    catch { }

                    if (string.IsNullOrEmpty(sqlPassword))
                    {
                        Engine.Log(LogLevel.Standard, "Could not find an old SQL password, generating a new one");
                        // A new 15-character password is generated when none was recovered, so an
                        // empty variable never reaches the packages.
                        sqlPassword = inFlowInstaller.Custom.PasswordGenerator.GenerateStrongPassword(15);
                    }

                    Engine.StringVariables["SQLPassword"] = sqlPassword;
                }
            }

            if (_context.SetupOperation == InFlowInstallerService.SetupOperation.Install)
            {
                // Reads back the preferences that OnApplyComplete wrote to HKCU before the reboot.
                // If that key is absent, the context keeps its current values.
                if (_context.IsResumedFromReboot)
                {
                    var registryView =
                        (Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                    var setupKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, registryView).OpenSubKey(@"Software\inFlow Inventory\Setup");

                    if (setupKey != null)
                    {
                        // InstallOption was saved as an int, and Enum.TryParse also accepts
                        // numeric strings, so a saved 1 becomes the enum member with value 1. On
                        // failure the current option is kept.
                        String option = setupKey.GetValue("InstallOption", InFlowInstallerService.InstallOption.StandaloneOrServer.ToString()).ToString();

                        InFlowInstallerService.InstallOption installOption;
                        if (Enum.TryParse(option, out installOption))
                        {
                            _context.InstallOption = installOption;
                        }

                        _context.HostName = setupKey.GetValue("HostName", Dns.GetHostName()).ToString();

                        try
                        {
                            // The port was saved as a string. If the value is not a string, or not
                            // a number, int.Parse throws and the current port stays.
                            _context.Port = int.Parse(setupKey.GetValue("Port", AppServerConnectionInfo.DefaultAppServerPortStarting36.ToString()) as string);
                        }
                        catch
                        {
                            Engine.Log(LogLevel.Standard, "Failed to parse the port");
                        }


                        _context.DatabaseEnvironment =
                            (DatabaseEnvironment) Enum.Parse(typeof (DatabaseEnvironment),
                                setupKey.GetValue("DatabaseEnvironment", DatabaseEnvironment.Sql2008.ToString())
                                    .ToString());
                    }
                }

                Engine.StringVariables["HostName"] = _context.HostName;

                Engine.Log(LogLevel.Standard, string.Format("Setting Port to {0}", this._context.Port));

                Engine.StringVariables["Port"] = _context.Port.ToString();

                // An option still Unknown at this point, for example when the UI never chose one,
                // defaults to StandaloneOrServer before it is written as a number.
                if (_context.InstallOption == InFlowInstallerService.InstallOption.Unknown)
                {
                    _context.InstallOption = InFlowInstallerService.InstallOption.StandaloneOrServer;
                }

                Engine.NumericVariables["InstallOption"] = (int)_context.InstallOption;

                if (_context.InstallOption == InFlowInstallerService.InstallOption.StandaloneOrServer)
                {
                    // The service accounts come from well-known SIDs translated to local names, so
                    // localized Windows gets the right account names.
                    Engine.StringVariables["SQLAccount"] = new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null).Translate(typeof(NTAccount)).Value;
                    Engine.StringVariables["SQLAdminAccount"] = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).Value;

                    // Every SQL Server package found installed is flagged for install, and the
                    // switch below then adds the flag for the chosen environment and OS bitness,
                    // so both can be set.
                    if (PackageManager.IsSqlServerInstalled)
                    {
                        // SQL Server is Present, so fix it
                        if (PackageManager.IsInstalled(Packages.SQL2005_x64))
                        {
                            Engine.StringVariables["InstallSQL2005_x64"] = "yes";
                        }

                        if (PackageManager.IsInstalled(Packages.SQL2005_x86))
                        {
                            Engine.StringVariables["InstallSQL2005_x86"] = "yes";
                        }

                        if (PackageManager.IsInstalled(Packages.SQL2008R2_x64))
                        {
                            Engine.StringVariables["InstallSQL2008_x64"] = "yes";
                        }

                        if (PackageManager.IsInstalled(Packages.SQL2008R2_x86))
                        {
                            Engine.StringVariables["InstallSQL2008_x86"] = "yes";
                        }

                        if (PackageManager.IsInstalled(Packages.SQL2014_x64))
                        {
                            Engine.StringVariables["InstallSQL2014_x64"] = "yes";
                        }

                        if (PackageManager.IsInstalled(Packages.SQL2014_x86))
                        {
                            Engine.StringVariables["InstallSQL2014_x86"] = "yes";
                        }

                        if (PackageManager.IsInstalled(Packages.SQLLocalDB_x64))
                        {
                            Engine.StringVariables["InstallLocalDB_x64"] = "yes";
                        }

                        if (PackageManager.IsInstalled(Packages.SQLLocalDB_x86))
                        {
                            Engine.StringVariables["InstallLocalDB_x86"] = "yes";
                        }
                    }

                    // Only the package matching the OS bitness is flagged. A DatabaseEnvironment
                    // outside these four cases adds no flag.
                    switch (_context.DatabaseEnvironment)
                    {
                        case DatabaseEnvironment.LocalDB:
                            if (Environment.Is64BitOperatingSystem)
                            {
                                Engine.StringVariables["InstallLocalDB_x64"] = "yes";
                            }
                            else
                            {
                                Engine.StringVariables["InstallLocalDB_x86"] = "yes";
                            }
                            break;

                        case DatabaseEnvironment.Sql2008:
                            if (Environment.Is64BitOperatingSystem)
                            {
                                Engine.StringVariables["InstallSQL2008_x64"] = "yes";
                            }
                            else
                            {
                                Engine.StringVariables["InstallSQL2008_x86"] = "yes";
                            }
                            break;

                        case DatabaseEnvironment.Sql2014:
                            if (Environment.Is64BitOperatingSystem)
                            {
                                Engine.StringVariables["InstallSQL2014_x64"] = "yes";
                            }
                            else
                            {
                                Engine.StringVariables["InstallSQL2014_x86"] = "yes";
                            }
                            break;

                        case DatabaseEnvironment.Sql2005:
                            if (Environment.Is64BitOperatingSystem)
                            {
                                Engine.StringVariables["InstallSQL2005_x64"] = "yes";
                            }
                            else
                            {
                                Engine.StringVariables["InstallSQL2005_x86"] = "yes";
                            }
                            break;
                    }
                }
            }
            else if (_context.SetupOperation == InFlowInstallerService.SetupOperation.Upgrade)
            {
                // Use the presence of the inFlow SQL instance to determine whether to perform a Client Only upgrade
                if (_context.InstallOption == InFlowInstallerService.InstallOption.Unknown)
                {
                    _context.InstallOption = PackageManager.IsInFlowSqlInstanceInstalled ? InFlowInstallerService.InstallOption.StandaloneOrServer : InFlowInstallerService.InstallOption.ClientOnly;
                }

                Engine.NumericVariables["InstallOption"] = (int)_context.InstallOption;
                
                var registryView =
                    (Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                // HostName comes from the current user's key when it exists. Without the key, the
                // machine name set in Run is kept. The port was already settled in
                // OnDetectComplete.
                var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, registryView).OpenSubKey(@"Software\inFlow Inventory");

                if (key != null)
                {
                    _context.HostName = key.GetValue("HostName", Dns.GetHostName()).ToString();
                }

                Engine.StringVariables["HostName"] = _context.HostName;

                Engine.Log(LogLevel.Standard, string.Format("Setting Port to {0}", this._context.Port));

                Engine.StringVariables["Port"] = _context.Port.ToString();

                // Unlike Install, this else-if chain flags only the first installed package in
                // this order. For example, with SQL2005_x64 and LocalDB_x64 both present, only
                // InstallSQL2005_x64 is set.
                if (_context.InstallOption == InFlowInstallerService.InstallOption.StandaloneOrServer)
                {
                    // Fix whichever SQL Server version is detected
                    if (PackageManager.IsInstalled(Packages.SQL2005_x64))
                    {
                        Engine.StringVariables["InstallSQL2005_x64"] = "yes";
                    }
                    else if (PackageManager.IsInstalled(Packages.SQL2005_x86))
                    {
                        Engine.StringVariables["InstallSQL2005_x86"] = "yes";
                    }
                    else if (PackageManager.IsInstalled(Packages.SQL2008R2_x64))
                    {
                        Engine.StringVariables["InstallSQL2008_x64"] = "yes";
                    }
                    else if (PackageManager.IsInstalled(Packages.SQL2008R2_x86))
                    {
                        Engine.StringVariables["InstallSQL2008_x86"] = "yes";
                    }
                    else if (PackageManager.IsInstalled(Packages.SQL2014_x64))
                    {
                        Engine.StringVariables["InstallSQL2014_x64"] = "yes";
                    }
                    else if (PackageManager.IsInstalled(Packages.SQL2014_x86))
                    {
                        Engine.StringVariables["InstallSQL2014_x86"] = "yes";
                    }
                    else if (PackageManager.IsInstalled(Packages.SQLLocalDB_x64))
                    {
                        Engine.StringVariables["InstallLocalDB_x64"] = "yes";
                    }
                    else if (PackageManager.IsInstalled(Packages.SQLLocalDB_x86))
                    {
                        Engine.StringVariables["InstallLocalDB_x86"] = "yes";
                    }
                }
            }
            else if (_context.SetupOperation == InFlowInstallerService.SetupOperation.Uninstall)
            {
                // The backup file variables are set only when a backup was requested, so packages
                // see them only in that case.
                if (_backupManager.DoBackupBeforeUninstall)
                {
                    Engine.StringVariables["BackupFilePath"] = _backupManager.BackupFilePath;
                    Engine.StringVariables["BackupFileName"] = _backupManager.BackupFileName;
                }
            }
        }

        /// <summary>
        /// A failed plan sets exit code -1 and shows the error page without applying. In the silent
        /// path, Run's PlanComplete handler then quits the engine.
        /// </summary>
        protected override void OnPlanComplete(PlanCompleteEventArgs e)
        {
            base.OnPlanComplete(e);

            if (e.Status >= 0)
            {
                Messenger.Default.Send(new NavigateMessage(Screens.ProgressPage));

                ApplyAfterInFlowHasClosed();
            }
            else
            {
                _context.InstallerExitCode = -1;
                Messenger.Default.Send(new NavigateMessage(Screens.ErrorPage));
            }
        }

        protected override void OnApplyBegin(ApplyBeginEventArgs e)
        {
            base.OnApplyBegin(e);

            _installManager.Initialize();
            // The started status is reported without waiting. OnShutdown waits for all pending
            // submissions.
            _usageTracker.SubmitInstallerStatsAsync(InFlowInstallerService.InstallStatus.Started);
        }

        /// <summary>
        /// Runs the end-of-apply steps in order: save state for a restart, write the log, restore
        /// the backup, report and navigate, wait for the window to close, then settle the restart
        /// result.
        /// </summary>
        protected override void OnApplyComplete(ApplyCompleteEventArgs e)
        {
            base.OnApplyComplete(e);

            _context.InstallState = InstallState.Finished;

            if (e.Restart == ApplyRestart.RestartRequired || e.Restart == ApplyRestart.RestartInitiated)
            {
                // preparing to restart... let's save the user's preferences so they don't have to repeat their preferences.
                try
                {
                    // These preferences are what OnPlanBegin reads back when the bundle resumes
                    // after a reboot.
                    using (var key = Registry.CurrentUser.CreateSubKey(@"Software\inFlow Inventory\Setup"))
                    {
                        key.SetValue("InstallOption", (int)_context.InstallOption);
                        key.SetValue("HostName", _context.HostName);
                        key.SetValue("Port", _context.Port.ToString());
                        key.SetValue("DatabaseEnvironment", _context.DatabaseEnvironment);
                    }
                }
                catch
                {
                    Engine.Log(LogLevel.Error, "Failed to save preferences before restarting");
                }

                e.Result = Result.Restart;
                // With the handle reset, the WaitOne further down blocks until the application
                // closes, so the restart decision waits for the user.
                _restartWaitHandle.Reset();
            }

            if (_context.SetupOperation == InFlowInstallerService.SetupOperation.Install ||
            _context.SetupOperation == InFlowInstallerService.SetupOperation.Upgrade)
            {
                // The log is generated whatever the status, because the failure branch below
                // emails it.
                _logManager.GenerateInstallerLog();
            }

            if (e.Status >= 0)
            {
                if (_v2backup != null)
                {
                    Engine.Log(LogLevel.Standard, "Restoring registry keys for V3 upgrade.");
                    // Restored only after a successful apply, so a failed upgrade leaves the
                    // registry as the apply left it.
                    RegistryBackup.RestoreValues(_v2backup, false);
                }

                // A V2 upgrade that produced a migration log goes to the migration errors page. In
                // that case no Succeeded status is submitted here.
                if (_v2backup != null && MigrationLogProvider.GetMigrationLogPath() != null)
                {
                    Messenger.Default.Send(new NavigateMessage(Screens.MigrationErrorsPage));
                }
                else
                {
                    _usageTracker.SubmitInstallerStatsAsync(InFlowInstallerService.InstallStatus.Succeeded);

                    if (_context.SetupOperation == InFlowInstallerService.SetupOperation.Uninstall)
                    {
                        Messenger.Default.Send(new NavigateMessage(Screens.UninstalledPage));
                    }
                    else
                    {
                        Messenger.Default.Send(new NavigateMessage(Screens.DonePage));
                    }
                }
            }
            else
            {
                // A user cancel shows the cancelled page and keeps the exit code. Any other
                // failure emails the matching log, reports Failed and sets -1.
                if (_context.UserCancelled)
                {
                    Messenger.Default.Send(new NavigateMessage(Screens.CancelledPage));
                }
                else
                {
                    if (_context.SetupOperation == InFlowInstallerService.SetupOperation.Install ||
                        _context.SetupOperation == InFlowInstallerService.SetupOperation.Upgrade)
                    {
                        _usageTracker.EmailInstallerLogAsync(_logManager.GetInstallerLog());
                    }
                    else if (_context.SetupOperation == InFlowInstallerService.SetupOperation.Uninstall)
                    {
                        _usageTracker.EmailInstallerLogAsync(_logManager.GetUninstallLog());
                    }

                    _usageTracker.SubmitInstallerStatsAsync(InFlowInstallerService.InstallStatus.Failed);

                    _context.InstallerExitCode = -1;
                    Messenger.Default.Send(new NavigateMessage(Screens.ErrorPage));
                }
            }

            if (Application.Current != null)
            {
                _restartWaitHandle.WaitOne();
            }

            // Read after the wait, so it holds whatever value it has once the application has
            // closed. If set, it replaces the Restart result with Ok.
            if (_installManager.RestartLater)
            {
                e.Result = Result.Ok;
            }
        }

        protected override void OnExecuteBegin(ExecuteBeginEventArgs e)
        {
            base.OnExecuteBegin(e);

            // Once the user has cancelled, the execute phase is refused before it starts, and the
            // state is not changed.
            if (_context.UserCancelled)
            {
                e.Result = Result.Cancel;
                return;
            }

            Messenger.Default.Send(new RefreshScreenMessage());
            _context.InstallState = InstallState.Executing;
        }

        /// <summary>
        /// Mirrors OnExecuteBegin for the cache phase. It sets Downloading unless the user has
        /// already cancelled.
        /// </summary>
        protected override void OnCacheBegin(CacheBeginEventArgs e)
        {
            base.OnCacheBegin(e);

            if (_context.UserCancelled)
            {
                e.Result = Result.Cancel;
                return;
            }
            
            Messenger.Default.Send(new RefreshScreenMessage());
            _context.InstallState = InstallState.Downloading;
        }

        protected override void OnElevate(ElevateEventArgs e)
        {
            base.OnElevate(e);

            if (Application.Current != null)
            {
                // Elevation continues only after the progress page has been shown.
                _elevationWaitHandle.WaitOne();
            }

            _context.InstallState = InstallState.Elevating;
        }

        /// <summary>
        /// Starts the usage submission, then blocks on all three tracker tasks so the process does
        /// not end while they are still running.
        /// </summary>
        protected override void OnShutdown(ShutdownEventArgs args)
        {
            base.OnShutdown(args);

            _usageTracker.SubmitUsageStatsAsync();

            _usageTracker.WaitForSubmitStats();
            _usageTracker.WaitForEmail();
            _usageTracker.WaitForSubmitUsage();
        }

        protected override void OnResolveSource(ResolveSourceEventArgs e)
        {
            base.OnResolveSource(e);

            // Download is requested only when the local file is missing and a download source is
            // known. Otherwise the base result stands.
            if (!File.Exists(e.LocalSource) && !string.IsNullOrEmpty(e.DownloadSource))
            {
                e.Result = Result.Download;
            }
        }

        protected override void OnError(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            base.OnError(e);

            // Windows Installer error 1500 means another installation is in progress. The context
            // flag records it for the UI.
            if (e.ErrorType == ErrorType.WindowsInstaller && e.ErrorCode == 1500)
            {
                _context.AnotherInstallationInProgress = true;
            }

            // An error during elevation is treated as the user refusing it: it is recorded and
            // cancelled through the normal cancel path, and not logged. All other errors are
            // logged.
            if (_context.InstallState == InstallState.Elevating)
            {
                _usageTracker.RecordUsage("Elevation_Cancelled");
                Messenger.Default.Send(new CancelSetupMessage());
            }
            else
            {
                Engine.Log(LogLevel.Error, e.ErrorMessage);
            }
        }

        /// <summary>
        /// The first call checks without blocking. If inFlow is running, a one-shot 2-second timer
        /// retries in blocking mode, which shows the waiting page and waits up to 300000 ms (5
        /// minutes) for ProcessManager's handle.
        /// </summary>
        private void ApplyAfterInFlowHasClosed()
        {
            bool blockingProcesses = _blockProcessDueToInFlow;

            if (_processManager.IsInFlowRunning(blockingProcesses))
            {
                if (blockingProcesses)
                {
                    Messenger.Default.Send(new NavigateMessage(Screens.WaitingForInFlowToClosePage));

                    // A cancel sets the handle too, so WaitOne returns true but UserCancelled
                    // skips the apply. A timeout without a cancel sends CancelSetupMessage.
                    if (_processManager.WaitHandle.WaitOne(300000) && !_context.UserCancelled)
                    {
                        Messenger.Default.Send(new NavigateMessage(Screens.ProgressPage));
                        Engine.Apply(_context.Hwnd);
                    }
                    else if (!_context.UserCancelled)
                    {
                        Messenger.Default.Send(new CancelSetupMessage());
                    }
                }
                else
                {
                    // The timer fires on a thread-pool thread, and the retry may block that thread
                    // for up to the 5-minute wait before Close runs.
                    var timer = new System.Timers.Timer(2000) { AutoReset = false };

                    timer.Elapsed += (obj, args) =>
                    {
                        _blockProcessDueToInFlow = true;
                        ApplyAfterInFlowHasClosed();
                        timer.Close();
                    };

                    timer.Start();
                }
            }
            else
            {
                Engine.Apply(_context.Hwnd);
            }
        }

        /// <summary>
        /// Handles only the first cancel request, so repeated messages do not report Cancelled
        /// twice or subscribe the handlers twice.
        /// </summary>
        private void OnCancelSetupMessage(CancelSetupMessage message)
        {
            if (_context.UserCancelled == false)
            {
                _context.UserCancelled = true;
                _usageTracker.SubmitInstallerStatsAsync(InFlowInstallerService.InstallStatus.Cancelled);

                // These progress handlers turn the cancel into Cancel results from the engine's
                // next cache and execute progress callbacks.
                CacheAcquireProgress += CancelCacheAcquire;
                ExecuteProgress += CancelExecute;

                if (_context.InstallState == InstallState.Executing)
                {
                    // While packages are executing, the progress page is shown again, and
                    // CancelExecute waits on this handle until that page reports it is shown.
                    _rollbackWaitHandle.Reset();
                    Messenger.Default.Send(new NavigateMessage(Screens.ProgressPage));
                }
                else
                {
                    Messenger.Default.Send(new NavigateMessage(Screens.DonePage));
                    // Setting the handle releases the wait for inFlow to close in
                    // ApplyAfterInFlowHasClosed, and UserCancelled then stops the apply there.
                    _processManager.WaitHandle.Set();
                }


            }
        }

        /// <summary>
        /// Cancels only the first cache progress callback and then unsubscribes itself.
        /// </summary>
        private void CancelCacheAcquire(object sender, CacheAcquireProgressEventArgs e)
        {
            e.Result = Result.Cancel;
            CacheAcquireProgress -= CancelCacheAcquire;
        }

        /// <summary>
        /// Stays subscribed and runs for every execute progress callback. SQL Server packages are
        /// not cancelled, so their execution goes on while other packages are cancelled and the
        /// state reads RollingBack.
        /// </summary>
        private void CancelExecute(object sender, ExecuteProgressEventArgs e)
        {
            if (Application.Current != null)
            {
                _rollbackWaitHandle.WaitOne();
            }

            Packages? package = PackageManager.GetPackageFromString(e.PackageId);
            if (!PackageManager.IsSqlServer(package))
            {
                e.Result = Result.Cancel;
            }

            _context.InstallState = InstallState.RollingBack;
        }

        private void OnScreenChangedMessage(ScreenChangedMessage message)
        {
            // Showing the progress page releases both the rollback wait and the elevation wait,
            // and the two handles stay set afterwards.
            if (message.Content == Screens.ProgressPage)
            {
                _rollbackWaitHandle.Set();
                _elevationWaitHandle.Set();
            }
        }

        private void OnCloseApplicationMessage(ApplicationClosingMessage message)
        {
            // Releases the wait at the end of OnApplyComplete so the restart decision can be made.
            _restartWaitHandle.Set();
        }
    }
}
