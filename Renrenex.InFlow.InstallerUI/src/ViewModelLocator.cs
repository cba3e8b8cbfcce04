/*
 * Hands out view models by type, creating each one on first request and returning that same
 * instance afterwards. The cache is static, so every ViewModelLocator instance shares it, and two
 * locators return the same object for a given type. Each named property gives one page's view
 * model a fixed name to reach it by, and forwards to Get for its type.
 */
using System;
using System.Collections.Generic;
using Renrenex.InFlow.InstallerUI.ViewModels;

namespace Renrenex.InFlow.InstallerUI
{
    internal class ViewModelLocator
    {
        #region Private Static Fields

        /// <summary>
        /// Keyed by the requested type. Entries are never removed, so once a view model is created
        /// it lives for the rest of the process.
        /// </summary>
        private static Dictionary<Type, object> _viewModels = new Dictionary<Type, object>();

        #endregion

        #region Constructor

        public ViewModelLocator()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creation happens inside the lock, so two threads asking for the same type get one
        /// instance. The lock is reentrant for the same thread, so a view model constructor may
        /// itself call Get for other types. T needs a public parameterless constructor, or
        /// Activator.CreateInstance throws.
        /// </summary>
        public T Get<T>()
        {
            Type type = typeof(T);

            lock (_viewModels)
            {
                if (_viewModels.ContainsKey(type))
                {
                    return (T)_viewModels[type];
                }

                else
                {
                    var tObj = (T)Activator.CreateInstance(type);
                    // The entry is added only after the constructor returns, so a constructor that
                    // throws leaves no entry and the next call tries again.
                    _viewModels.Add(type, tObj);

                    return tObj;
                }
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Each property below resolves through Get, so the first read constructs that view model.
        /// </summary>
        public RootWindowViewModel RootWindow
        {
            get { return Get<RootWindowViewModel>(); }
        }

        public InstallWelcomePageViewModel InstallWelcomePage
        {
            get { return Get<InstallWelcomePageViewModel>(); }
        }

        public QuickInstallPageViewModel QuickInstallPage
        {
            get { return Get<QuickInstallPageViewModel>(); }
        }

        public SelectServerPageViewModel SelectServerPage
        {
            get { return Get<SelectServerPageViewModel>(); }
        }

        public CustomInstallPageViewModel CustomInstallPage
        {
            get { return Get<CustomInstallPageViewModel>(); }
        }

        public CustomInstallServerPageViewModel CustomInstallServerPage
        {
            get { return Get<CustomInstallServerPageViewModel>(); }
        }

        public InstallProgressPageViewModel InstallProgressPage
        {
            get { return Get<InstallProgressPageViewModel>(); }
        }

        public CancelPageViewModel CancelPage
        {
            get { return Get<CancelPageViewModel>(); }
        }

        public UpdateWelcomePageViewModel UpdateWelcomePage
        {
            get { return Get<UpdateWelcomePageViewModel>(); }
        }

        public UpdateProgressPageViewModel UpdateProgressPage
        {
            get { return Get<UpdateProgressPageViewModel>(); }
        }

        public UninstallWelcomePageViewModel UninstallWelcomePage
        {
            get { return Get<UninstallWelcomePageViewModel>(); }
        }

        public UninstallProgressPageViewModel UninstallProgressPage
        {
            get { return Get<UninstallProgressPageViewModel>(); }
        }

        public LicenseAgreementPageViewModel LicenseAgreementPage
        {
            get { return Get<LicenseAgreementPageViewModel>(); }
        }

        public LoadingPageViewModel LoadingPage
        {
            get { return Get<LoadingPageViewModel>(); }
        }

        public ErrorPageViewModel ErrorPage
        {
            get { return Get<ErrorPageViewModel>(); }
        }

        public DonePageViewModel DonePage
        {
            get { return Get<DonePageViewModel>(); }
        }

        public DowngradePageViewModel DowngradePage
        {
            get { return Get<DowngradePageViewModel>(); }
        }

        public AlphaInstalledPageViewModel AlphaInstalledPage
        {
            get { return Get<AlphaInstalledPageViewModel>(); }
        }

        public WaitingForInFlowToClosePageViewModel WaitingForInFlowToClosePage
        {
            get { return Get<WaitingForInFlowToClosePageViewModel>(); }
        }

        public MigrationErrorsPageViewModel MigrationErrorsPage
        {
            get { return Get<MigrationErrorsPageViewModel>(); }
        }
        
        public UpgradeServerReminderPageViewModel UpgradeServerReminderPage
        {
            get { return Get<UpgradeServerReminderPageViewModel>(); }
        }

        #endregion
    }
}
