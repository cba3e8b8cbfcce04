/*
 * View model for the first install page. The install and customize commands are enabled only when
 * the license is accepted and the OS version check passes. Each command records a usage entry and
 * sends a navigation or start message instead of changing screens itself. The install command
 * chooses between starting an install at once and showing the quick-install page, depending on
 * whether a background search for application servers found any.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.CommandWpf;
using inFlow.Deployment;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
	internal class InstallWelcomePageViewModel : RenrenexViewModelBase
	{
		public System.Windows.Input.ICommand CustomizeInstallCommand
		{
			get
			{
				if (this._customizeInstallCommand == null)
				{
					// Enabled by the same two conditions as the install command: license accepted
					// and OS supported.
					this._customizeInstallCommand = new RelayCommand(delegate ()
					{
						this._usageTracker.RecordUsage("InstallWelcome_CustomizeInstall");
						this.MessengerInstance.Send(new NavigateMessage(Screens.CustomInstallPage));
					}, () => this.AcceptedLicenseAgreement && this.IsSupportedOS);
				}
				return this._customizeInstallCommand;
			}
		}

		public System.Windows.Input.ICommand ViewLicenseCommand
		{
			get
			{
				if (this._viewLicenseCommand == null)
				{
					this._viewLicenseCommand = new RelayCommand(delegate ()
					{
						this._usageTracker.RecordUsage("InstallWelcome_ViewLicense");
						this.MessengerInstance.Send(new NavigateMessage(Screens.LicenseAgreementPage));
					});
				}
				return this._viewLicenseCommand;
			}
		}

		public System.Windows.Input.ICommand InstallCommand
		{
			get
			{
				if (this._installCommand == null)
				{
					this._installCommand = new RelayCommand(delegate ()
					{
						this._usageTracker.RecordUsage("InstallWelcome_DoInstall");
						// With no server search at all there is nothing to choose from, so a
						// standalone/server install starts at once.
						if (this._context.FindAppServersTask == null)
						{
							this.MessengerInstance.Send(new StartInstallMessage(InFlowInstallerService.InstallOption.StandaloneOrServer));
							return;
						}
						// The loading page appears only while the search is still running; for a
						// finished search, the continuation below runs right away with no loading
						// page.
						if (!this._context.FindAppServersTask.IsCompleted)
						{
							this.IsLoading = true;
							this.MessengerInstance.Send(new NavigateMessage(Screens.LoadingPage));
						}
						// The continuation runs on a thread-pool thread, so its messages and the
						// IsLoading change happen off the UI thread; RootWindowViewModel moves
						// navigation onto the dispatcher.
						this._context.FindAppServersTask.ContinueWith(delegate (Task<List<AppServerConnectionInfo>> task)
						{
							this.IsLoading = false;
							// IsFaulted is checked first, so Result, which would rethrow, is never
							// read for a failed search. Example: two servers found leads to
							// QuickInstallPage, while zero servers or a fault starts a
							// standalone/server install.
							if (!task.IsFaulted && task.Result.Count > 0)
							{
								this.MessengerInstance.Send(new NavigateMessage(Screens.QuickInstallPage));
								return;
							}
							this.MessengerInstance.Send(new StartInstallMessage(InFlowInstallerService.InstallOption.StandaloneOrServer));
						}, TaskScheduler.Default);
					}, () => this.AcceptedLicenseAgreement && this.IsSupportedOS);
				}
				return this._installCommand;
			}
		}

		public bool IsLoading
		{
			get
			{
				return this._isLoading;
			}
			set
			{
				if (this._isLoading != value)
				{
					this._isLoading = value;
					base.RaisePropertyChanged("IsLoading");
				}
			}
		}

		public bool AcceptedLicenseAgreement
		{
			get
			{
				return this._acceptedLicenseAgreement;
			}
			set
			{
				if (this._acceptedLicenseAgreement != value)
				{
					this._acceptedLicenseAgreement = value;
					base.RaisePropertyChanged("AcceptedLicenseAgreement");
				}
			}
		}

		public bool IsSupportedOS
		{
			get
			{
				// Compares the running OS version with 6.0: 6.1 passes, while 5.1 fails and
				// disables both install commands.
				return Environment.OSVersion.Version >= new Version("6.0");
			}
		}

		public bool ShowUnsupportedOSWarning
		{
			get
			{
				return !this.IsSupportedOS;
			}
		}

		private InstallerContext _context
		{
			get
			{
				// Resolved from the locator on every access, not cached.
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

		public InstallWelcomePageViewModel()
		{
			// The designer preview shows the license as accepted.
			if (IsInDesignMode)
			{
				this.AcceptedLicenseAgreement = true;
			}
		}

		private System.Windows.Input.ICommand _customizeInstallCommand;

		private System.Windows.Input.ICommand _viewLicenseCommand;

		private System.Windows.Input.ICommand _installCommand;

		private bool _isLoading;

		private bool _acceptedLicenseAgreement;
	}
}
