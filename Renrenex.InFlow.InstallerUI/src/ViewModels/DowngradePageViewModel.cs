/*
 * Backs the page shown when the same or a newer version is already installed. Its text depends on
 * the context's setup operation, and its only command records usage and closes the application.
 */
using System.Windows.Input;
using Renrenex.InFlow.InstallerUI.InFlowInstallerService;
using GalaSoft.MvvmLight.Command;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
    internal class DowngradePageViewModel : RenrenexViewModelBase
    {
        private InstallerContext _context
        {
            get
            {
                return Locator.Get<InstallerContext>();
            }
        }

        private UsageTracker _usageTracker
        {
            get
            {
                return Locator.Get<UsageTracker>();
            }
        }

        private ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new RelayCommand(() =>
                {
                    _usageTracker.RecordUsage("Downgrade_Close");
                    MessengerInstance.Send(new CloseApplicationMessage());
                }));
            }
        }

        private string _mainMessage;
        public string MainMessage
        {
            get
            {
                return _mainMessage;
            }

            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                _mainMessage = value;
                RaisePropertyChanged("MainMessage");
            }
        }

        public DowngradePageViewModel()
        {
            // The designer gets the newer-version text and skips the Locator lookups.
            if (IsInDesignMode)
            {
                MainMessage = "You already have a newer version of inFlow installed.";
                return;
            }

            // Downgrade yields the newer-version text; any other operation yields the same-version
            // text.
            MainMessage = _context.SetupOperation == SetupOperation.Downgrade ? "You already have a newer version of inFlow installed." : "You already have this version of inFlow installed.";
        }
    }
}
