/*
 * Backs the error page. On construction it copies the setup operation and the
 * another-installation-in-progress flag from the installer context into bindable properties, which
 * the view uses to choose its message. Close records usage and asks the application to close. Get
 * Help records usage and opens a support web page: the SQL Server page when InstallManager reports
 * that SQL Server failed, and the general install-problem page otherwise.
 */
using System.Diagnostics;
using System.Windows.Input;
using Renrenex.InFlow.InstallerUI.InFlowInstallerService;
using GalaSoft.MvvmLight.Command;
using inFlow.Deployment;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
    internal class ErrorPageViewModel : RenrenexViewModelBase
    {
        /// <summary>
        /// Help page opened when the SQL Server part of the install failed.
        /// </summary>
        private const string _sqlServerFailedUrl = "http://www.vendor-support.example/Redirect/InstallSQLSeparately";
        /// <summary>
        /// Help page opened for every other install failure.
        /// </summary>
        private const string _installFailedUrl = "http://www.vendor-support.example/Redirect/InstallProblems";

        private InstallerContext _context
        {
            get
            {
                return Locator.Get<InstallerContext>();
            }
        }

        private inFlowBootstrapperApplication _bootstrapper
        {
            get
            {
                return Locator.Get<inFlowBootstrapperApplication>();
            }
        }

        private InstallManager _installManager
        {
            get
            {
                return Locator.Get<InstallManager>();
            }
        }

        private UsageTracker _usageTracker
        {
            get
            {
                return Locator.Get<UsageTracker>();
            }
        }

        private SetupOperation _setupOperation;
        public SetupOperation SetupOperation
        {
            get
            {
                return _setupOperation;
            }

            // Raises PropertyChanged only when the value actually changes; the same holds for
            // AnotherInstallationInProgress.
            set
            {
                if (_setupOperation != value)
                {
                    _setupOperation = value;
                    this.RaisePropertyChanged("SetupOperation");
                }
            }
        }

        private bool _anotherInstallationInProgress;
        public bool AnotherInstallationInProgress
        {
            get
            {
                return _anotherInstallationInProgress;
            }

            set
            {
                if (_anotherInstallationInProgress != value)
                {
                    _anotherInstallationInProgress = value;
                    this.RaisePropertyChanged("AnotherInstallationInProgress");
                }
            }
        }

        private ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new RelayCommand(() =>
                {
                    _usageTracker.RecordUsage("Error_Close");
                    MessengerInstance.Send(new CloseApplicationMessage());
                }));
            }
        }

        private ICommand _getHelpCommand;
        public ICommand GetHelpCommand
        {
            get
            {
                return _getHelpCommand ?? (_getHelpCommand = new RelayCommand(() =>
                {
                    _usageTracker.RecordUsage("Error_GetHelp");

                    // The SQL Server flag is read at click time, not at construction.
                    string url = _installManager.SqlServerFailed ? _sqlServerFailedUrl : _installFailedUrl;
                    // Process.Start with a URL hands it to the system's default handler. Any
                    // exception is swallowed, so a failed launch leaves the page open and the user
                    // can still close it.
                    try
                    {
                        Process.Start(url);
                    }
                    catch
                    {
                        // Ignore failure.
                    }
                }));
            }
        }

        public ErrorPageViewModel()
        {
            // The designer keeps the default values and resolves no services.
            if (IsInDesignMode)
                return;

            // Values are copied once, so later changes in the context do not reach this page.
            SetupOperation = _context.SetupOperation;
            AnotherInstallationInProgress = _context.AnotherInstallationInProgress;
        }
    }
}
