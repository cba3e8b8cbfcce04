/*
 * Holds the two commands of the custom-install server page. Back sends a NavigateBackMessage, and
 * Install sends a StartInstallMessage with InstallOption.StandaloneOrServer. Whoever listens on
 * the messenger does the navigation or the install.
 */
using System.Windows.Input;
using Renrenex.InFlow.InstallerUI.InFlowInstallerService;
using GalaSoft.MvvmLight.Command;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
    /// <summary>
    /// Confirms the server-and-client choice of the custom install.
    /// </summary>
    internal class CustomInstallServerPageViewModel : RenrenexViewModelBase
    {
        private ICommand _backCommand;
        public ICommand BackCommand
        {
            get
            {
                // Each command is created on the first get and then cached, so every binding
                // receives the same instance.
                return _backCommand ?? (_backCommand = new RelayCommand(() =>
                {
                    MessengerInstance.Send(new NavigateBackMessage());
                }));
            }
        }

        private ICommand _installCommand;
        public ICommand InstallCommand
        {
            get
            {
                return _installCommand ?? (_installCommand = new RelayCommand(() =>
                {
                    MessengerInstance.Send(new StartInstallMessage(InstallOption.StandaloneOrServer));
                }));
            }
        }
    }
}
