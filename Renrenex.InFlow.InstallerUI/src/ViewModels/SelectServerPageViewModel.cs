/*
 * Backs the page where the user picks one of the discovered app servers for a client-only install.
 * The host list is the installer context's server list, and the view is told to re-read it when
 * the shared search task finishes. Each change of SelectedHost refreshes IsHostSelected and starts
 * a version lookup for that host. The lookup's result sets ShowVersionMismatchWarning, and results
 * for hosts that are no longer selected are dropped. Install copies the selected host and port
 * into the context and sends a client-only StartInstallMessage.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Renrenex.InFlow.InstallerUI.InFlowInstallerService;
using GalaSoft.MvvmLight.Command;
using inFlow.Deployment;
using Nito.KitchenSink.NotifyPropertyChanged;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
    internal class SelectServerPageViewModel : RenrenexViewModelBase
    {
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

        private AppServerLocator _appServerLocator
        {
            get
            {
                return Locator.Get<AppServerLocator>();
            }
        }

        private bool _isLoading;

        /// <summary>
        /// True from the moment a host is selected until the lookup for the host that is still
        /// selected completes.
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

        public List<AppServerConnectionInfo> AvailableHosts
        {
            get
            {
                // Sample hosts give the designer something to lay out; a new list is built on each
                // read.
                if (IsInDesignMode) return new List<AppServerConnectionInfo>
                {
                    new AppServerConnectionInfo("demo-laptop", 5700),
                    new AppServerConnectionInfo("InDesignMode-VM17", 5700),
                    new AppServerConnectionInfo("tc-host", 5700)
                };

                // Returns the context's list itself. The only change notice for it comes from the
                // search continuation in the constructor.
                return _context.AvailableAppServers;
            }
        }

        private AppServerConnectionInfo _selectedHost;
        public AppServerConnectionInfo SelectedHost
        {
            get
            {
                return _selectedHost;
            }

            set
            {
                // Setting the same value again raises nothing, so no new version lookup starts.
                if (_selectedHost != value)
                {
                    _selectedHost = value;
                    this.RaisePropertyChanged("SelectedHost");
                }
            }
        }

        /// <summary>
        /// Computed from SelectedHost, so its change notice is raised by a subscription in the
        /// constructor rather than here.
        /// </summary>
        public bool IsHostSelected
        {
            get { return SelectedHost != null; }
        }

        private bool _showVersionMismatchWarning;
        public bool ShowVersionMismatchWarning
        {
            get
            {
                return _showVersionMismatchWarning;
            }

            set
            {
                if (_showVersionMismatchWarning != value)
                {
                    _showVersionMismatchWarning = value;
                    this.RaisePropertyChanged("ShowVersionMismatchWarning");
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

        private ICommand _installCommand;
        public ICommand InstallCommand
        {
            get
            {
                return _installCommand ?? (_installCommand = new RelayCommand(() =>
                {
                    // Requires a selected host, as IsHostSelected reports; a null SelectedHost
                    // throws here.
                    _context.HostName = SelectedHost.HostName;
                    _context.Port = SelectedHost.Port;
                    MessengerInstance.Send(new StartInstallMessage(InstallOption.ClientOnly));
                }));
            }
        }

        public SelectServerPageViewModel()
        {
            // In the designer the warning is shown and no services are resolved.
            if (IsInDesignMode)
            {
                ShowVersionMismatchWarning = true;
                return;
            }

            // Runs on the thread pool for any outcome of the search, and only tells the view to
            // re-read AvailableHosts.
            _context.FindAppServersTask.ContinueWith(_ =>
            {
                RaisePropertyChanged("AvailableHosts");
            }, System.Threading.Tasks.TaskScheduler.Default);

            this.SubscribeToPropertyChanged(x => x.SelectedHost, _ =>
            {
                RaisePropertyChanged("IsHostSelected");
            });

            // Runs on each change of SelectedHost, alongside the subscription above that refreshes
            // IsHostSelected.
            this.SubscribeToPropertyChanged(x => x.SelectedHost, _ =>
            {
                IsLoading = true;
                // Captured so the continuation can tell whether the selection changed in the
                // meantime. Example: select A, then B before A's lookup returns. A's result is
                // then ignored, and IsLoading stays true until B's lookup returns.
                var host = SelectedHost;
                _appServerLocator.GetAppServerVersionAsync(host).ContinueWith(task =>
                {
                    // A lookup that a newer selection has overtaken changes nothing.
                    if (host != SelectedHost) return;
                    IsLoading = false;
                    // The warning shows only when the lookup succeeds with a version that differs
                    // from the engine's BundleVersion variable. A faulted lookup clears the
                    // warning instead.
                    if (!task.IsFaulted && task.Result != _bootstrapper.Engine.VersionVariables["BundleVersion"])
                    {
                        ShowVersionMismatchWarning = true;
                        return;
                    }

                    ShowVersionMismatchWarning = false;
                }, System.Threading.Tasks.TaskScheduler.Default);
            });
        }
    }
}
