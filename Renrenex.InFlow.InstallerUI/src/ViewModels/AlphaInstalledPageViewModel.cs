/*
 * Backs the page shown after an alpha install. Its one command records a usage event and then asks
 * the application to close through the messenger.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
    internal class AlphaInstalledPageViewModel : RenrenexViewModelBase
    {
        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new RelayCommand(() =>
                {
                    _usageTracker.RecordUsage("AlphaInstalled_Close");
                    MessengerInstance.Send(new CloseApplicationMessage());
                }));
            }
        }

        /// <summary>
        /// Resolved once from the Locator when the view model is built. The other pages instead
        /// look their services up on each access.
        /// </summary>
        private readonly UsageTracker _usageTracker = Locator.Get<UsageTracker>();
        private ICommand _closeCommand;
    }
}
