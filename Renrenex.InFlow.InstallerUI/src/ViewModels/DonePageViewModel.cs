/*
 * Backs the final page after an install. Every command ends in Close, which records a usage event
 * and sends a CloseApplicationMessage. StartInFlowCommand first launches the installed program
 * through ProcessManager, and RestartCommand first clears InstallManager.RestartLater. Whether a
 * restart is offered comes from InstallManager.IsRebootRequired, read once when the page is built.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
    internal class DonePageViewModel : RenrenexViewModelBase
    {
        private InstallerContext _context
        {
            get
            {
                return Locator.Get<InstallerContext>();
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

        private ProcessManager _processManager
        {
            get
            {
                return Locator.Get<ProcessManager>();
            }
        }

        private ICommand _restartLaterCommand;
        public ICommand RestartLaterCommand
        {
            get
            {
                // Leaves InstallManager.RestartLater as it is and only closes.
                return _restartLaterCommand ?? (_restartLaterCommand = new RelayCommand(() =>
                {
                    Close();
                }));
            }
        }

        private ICommand _restartCommand;
        public ICommand RestartCommand
        {
            get
            {
                return _restartCommand ?? (_restartCommand = new RelayCommand(() =>
                {
                    // Cleared before Close sends the close message, so code that handles the close
                    // afterward already sees the flag as false.
                    _installManager.RestartLater = false;
                    Close();
                }));
            }
        }

        private ICommand _startInFlowCommand;
        public ICommand StartInFlowCommand
        {
            get
            {
                return _startInFlowCommand ?? (_startInFlowCommand = new RelayCommand(() =>
                {
                    StartInFlow();
                }));
            }
        }

        private bool _isRestartRequired;
        public bool IsRestartRequired
        {
            get
            {
                return _isRestartRequired;
            }

            set
            {
                if (_isRestartRequired != value)
                {
                    _isRestartRequired = value;
                    this.RaisePropertyChanged("IsRestartRequired");
                }
            }
        }

        public DonePageViewModel()
        {
            // In the designer no Locator services are resolved, and IsRestartRequired stays false.
            if (ViewModelBase.IsInDesignModeStatic) return;

            // A snapshot: later changes to IsRebootRequired are not reflected on this page.
            IsRestartRequired = _installManager.IsRebootRequired;
        }

        /// <summary>
        /// Usage is recorded before the launch, and Close then records its own close event, so one
        /// click yields two usage events.
        /// </summary>
        private void StartInFlow()
        {
            _usageTracker.RecordUsage("Done_StartInFlow");
            _processManager.StartInFlow();
            Close();
        }

        private void Close()
        {
            _usageTracker.RecordUsage("Done_Close");
            MessengerInstance.Send(new CloseApplicationMessage());
        }
    }
}
