/*
 * Backs the quick-install page, which asks whether to connect to a discovered app server. Connect
 * either goes to the server selection page or installs client-only against the single known
 * server. Don't Connect starts a standalone-or-server install.
 */
using System.Linq;
using System.Windows.Input;
using Renrenex.InFlow.InstallerUI.InFlowInstallerService;
using GalaSoft.MvvmLight.Command;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
    internal class QuickInstallPageViewModel : RenrenexViewModelBase
    {
        private InstallerContext _context
        {
            get
            {
                return Locator.Get<InstallerContext>();
            }
        }

        private ICommand _connectCommand;
        public ICommand ConnectCommand 
        { 
            get
            {
                return _connectCommand ?? (_connectCommand = new RelayCommand(() =>
                {
                    // With two or more servers the user must choose. Otherwise the first entry is
                    // used, which requires at least one entry, since First throws
                    // InvalidOperationException on an empty list.
                    if (_context.AvailableAppServers.Count > 1)
                    {
                        MessengerInstance.Send(new NavigateMessage(Screens.SelectServerPage));
                    }
                    else
                    {
                        _context.HostName = _context.AvailableAppServers.First().HostName;
                        _context.Port = _context.AvailableAppServers.First().Port;
                        MessengerInstance.Send(new StartInstallMessage(InstallOption.ClientOnly));
                    }
                }));
            }
        }

        private ICommand _dontConnectCommand;
        public ICommand DontConnectCommand 
        {
            get
            {
                return _dontConnectCommand ?? (_dontConnectCommand = new RelayCommand(() =>
                {
                    // No host or port is written to the context on this path.
                    MessengerInstance.Send(new StartInstallMessage(InstallOption.StandaloneOrServer));
                }));
            }
        }
    }
}
