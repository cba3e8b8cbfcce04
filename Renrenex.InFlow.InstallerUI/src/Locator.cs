/*
 * Keeps one shared instance per type for the installer UI, acting as a process-wide service
 * locator. Instances either come in through Register or are built on the first Get with their
 * public parameterless constructor, and are then reused, so every caller of Get<T> receives the
 * same object. All access to the single static dictionary happens under a lock on that dictionary.
 * The instance properties expose each page view model through a Locator object, backed by the same
 * static store.
 */
using System.Collections.Generic;

namespace Renrenex.InFlow.InstallerUI
{
    class Locator
    {
        /// <summary>
        /// Keyed by the generic type argument, not by the runtime type of the object, so
        /// Register&lt;IFoo&gt;(x) and Get&lt;Foo&gt;() use different keys.
        /// </summary>
        private static Dictionary<System.Type, object> _instances = new Dictionary<System.Type, object>();

        /// <summary>
        /// Must run before any Get of the same T, because Dictionary.Add throws ArgumentException
        /// when the type is already present, whether an earlier Register or a Get put it there.
        /// </summary>
        public static void Register<T>(T instance)
        {
            var type = typeof(T);
            lock (_instances) _instances.Add(type, instance);
        }

        /// <summary>
        /// Returns the stored instance, or else creates one with Activator.CreateInstance and
        /// stores it. T needs a public parameterless constructor; without one the call throws and
        /// nothing is stored. Creation happens inside the lock, so two threads cannot build two
        /// copies. A constructor that calls Get for other types on the same thread still works,
        /// because the lock is reentrant.
        /// </summary>
        public static T Get<T>()
        {
            var type = typeof(T);
            lock (_instances)
            {
                if (_instances.ContainsKey(type))
                {
                    return (T)_instances[type];
                }

                var newInstance = (T)System.Activator.CreateInstance(type);
                _instances.Add(type, newInstance);
                return newInstance;
            }
        }

        /// <summary>
        /// Each property resolves through Get on every read, so the first read creates the view
        /// model and later reads return that same object.
        /// </summary>
        public Renrenex.InFlow.InstallerUI.ViewModels.RootWindowViewModel RootWindow { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.RootWindowViewModel>(); } }

        public Renrenex.InFlow.InstallerUI.ViewModels.AlphaInstalledPageViewModel AlphaInstalledPage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.AlphaInstalledPageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.CancelledPageViewModel CancelledPage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.CancelledPageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.CancelPageViewModel CancelPage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.CancelPageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.CustomInstallPageViewModel CustomInstallPage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.CustomInstallPageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.CustomInstallServerPageViewModel CustomInstallServerPage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.CustomInstallServerPageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.DonePageViewModel DonePage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.DonePageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.DowngradePageViewModel DowngradePage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.DowngradePageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.ErrorPageViewModel ErrorPage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.ErrorPageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.InstallWelcomePageViewModel InstallWelcomePage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.InstallWelcomePageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.LicenseAgreementPageViewModel LicenseAgreementPage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.LicenseAgreementPageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.LoadingPageViewModel LoadingPage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.LoadingPageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.MigrationErrorsPageViewModel MigrationErrorsPage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.MigrationErrorsPageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.ProgressPageViewModel ProgressPage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.ProgressPageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.QuickInstallPageViewModel QuickInstallPage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.QuickInstallPageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.SelectServerPageViewModel SelectServerPage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.SelectServerPageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.UninstalledPageViewModel UninstalledPage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.UninstalledPageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.UninstallWelcomePageViewModel UninstallWelcomePage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.UninstallWelcomePageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.UpdateWelcomePageViewModel UpdateWelcomePage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.UpdateWelcomePageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.UpgradeServerReminderPageViewModel UpgradeServerReminderPage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.UpgradeServerReminderPageViewModel>(); } }
        public Renrenex.InFlow.InstallerUI.ViewModels.WaitingForInFlowToClosePageViewModel WaitingForInFlowToClosePage { get { return Get<Renrenex.InFlow.InstallerUI.ViewModels.WaitingForInFlowToClosePageViewModel>(); } }
    }
}
