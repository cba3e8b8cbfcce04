/*
 * Backs the custom-install choice page. Back returns to the previous screen, and the
 * server-and-client option goes to the server setup page. The client-only option waits on the
 * shared app-server search task in the installer context, showing the loading page if the search
 * is still running. It then sends the user to pick a server, fills the context with the single
 * server found, or starts a client-only install with no server set.
 */
using System.Linq;
using System.Windows.Input;
using Renrenex.InFlow.InstallerUI.InFlowInstallerService;
using GalaSoft.MvvmLight.Command;
using inFlow.Deployment;
using Nito.KitchenSink.NotifyPropertyChanged;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
    internal class CustomInstallPageViewModel : RenrenexViewModelBase
    {
        private InstallerContext _context
        {
            get
            {
                return Locator.Get<InstallerContext>();
            }
        }

        private bool _isLoading;

        /// <summary>
        /// Set true only while the client-only path waits on an unfinished server search. It is
        /// cleared when that search's continuation runs.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }

            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    this.RaisePropertyChanged("IsLoading");
                }
            }
        }

        private ICommand _backCommand;
        public ICommand BackCommand 
        { 
            get
            {
                return _backCommand ?? (_backCommand = new RelayCommand(() =>
                {
                    MessengerInstance.Send(new NavigateBackMessage());
                }));
            }
        }

        private ICommand _serverAndClientCommand;
        public ICommand ServerAndClientCommand
        {
            get
            {
                return _serverAndClientCommand ?? (_serverAndClientCommand = new RelayCommand(() =>
                {
                    MessengerInstance.Send(new NavigateMessage(Screens.CustomInstallServerPage));
                }));
            }
        }

        private ICommand _clientOnlyCommand;
        public ICommand ClientOnlyCommand
        {
            get
            {
                return _clientOnlyCommand ?? (_clientOnlyCommand = new RelayCommand(() =>
                {
                    // If the search has already finished, the loading page is skipped and the
                    // continuation below moves straight on.
                    if (!_context.FindAppServersTask.IsCompleted)
                    {
                        IsLoading = true;
                        
                        MessengerInstance.Send(new NavigateMessage(Screens.LoadingPage));
                    }

                    // Runs on the thread pool for any outcome of the search. Result is read only
                    // when the task did not fault, since reading it on a faulted task throws.
                    // Example: three servers found leads to server selection. One server found has
                    // its host and port copied into the context before the install starts. Zero
                    // servers, or a faulted search, starts a client-only install without touching
                    // the host and port.
                    _context.FindAppServersTask.ContinueWith(t =>
                    {
                        IsLoading = false;
                        if (!t.IsFaulted && t.Result.Count > 1)
                        {
                            MessengerInstance.Send(new NavigateMessage(Screens.SelectServerPage));
                        }
                        else if (!t.IsFaulted && t.Result.Count == 1)
                        {
                            _context.HostName = t.Result.First().HostName;
                            _context.Port = t.Result.First().Port;
                            MessengerInstance.Send(new StartInstallMessage(InstallOption.ClientOnly));
                        }
                        else
                        {
                            MessengerInstance.Send(new StartInstallMessage(InstallOption.ClientOnly));
                        }
                    }, System.Threading.Tasks.TaskScheduler.Default);
                }));
            }
        }
    }
}
