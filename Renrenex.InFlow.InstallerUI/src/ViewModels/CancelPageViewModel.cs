/*
 * Backs the cancel-confirmation page. Cancel records usage and sends a CancelSetupMessage, and
 * Resume records usage and navigates back to the previous screen. While the cancel page is
 * current, the view model also vetoes any application close request sent through the messenger, so
 * a second cancellation does not start on top of the one being confirmed.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
    internal class CancelPageViewModel : RenrenexViewModelBase
    {
        /// <summary>
        /// Read from the Locator on each access, with no field caching the result.
        /// </summary>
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

        private ICommand _cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                // The command is built on first access and then reused, so every read of the
                // property returns the same instance.
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(() =>
                    {
                        _usageTracker.RecordUsage("Cancel_Cancel");
                        MessengerInstance.Send(new CancelSetupMessage());
                    });
                }

                return _cancelCommand;
            }
        }

        private ICommand _resumeCommand;
        public ICommand ResumeCommand
        {
            get
            {
                if (_resumeCommand == null)
                {
                    _resumeCommand = new RelayCommand(() =>
                    {
                        _usageTracker.RecordUsage("Cancel_Resume");
                        MessengerInstance.Send(new NavigateBackMessage());
                    });
                }

                return _resumeCommand;
            }
        }

        /// <summary>
        /// The handler receives every RequestCloseApplicationMessage sent while it is registered,
        /// whatever screen is showing, so it filters by screen itself.
        /// </summary>
        public CancelPageViewModel()
        {
            MessengerInstance.Register<RequestCloseApplicationMessage>(this, OnRequestCloseApplicationMessage);
        }

        private void OnRequestCloseApplicationMessage(RequestCloseApplicationMessage message)
        {
            // Only on the cancel page is the close request cancelled. On any other screen the
            // message passes through unchanged.
            if (_context.CurrentScreen == Screens.CancelPage)
            {
                // We're already cancelling, so don't bother cancelling again.
                message.Content.Cancel = true;
            }
        }
    }
}
