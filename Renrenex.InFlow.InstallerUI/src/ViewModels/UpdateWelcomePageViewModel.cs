/*
 * View model for the update start page. A standalone or server install plans the update directly.
 * Other installs wait for the background server search, ask each server found for its version over
 * net.tcp, and plan the install only if the newest server version is at least the bundle's own;
 * otherwise they navigate to a reminder page about upgrading the server. The page also mirrors the
 * context's long-running flag into a warning that is hidden on unsupported OS versions.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.CommandWpf;
using inFlow.Deployment;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Nito.KitchenSink.NotifyPropertyChanged;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
	class UpdateWelcomePageViewModel : RenrenexViewModelBase
	{
		public System.Windows.Input.ICommand InstallCommand
		{
			get
			{
				if (this._installCommand == null)
				{
					this._installCommand = new RelayCommand(delegate ()
					{
						this._usageTracker.RecordUsage("UpdateWelcome_DoUpdate");
						// Only the standalone/server case skips the server version check.
						if (this._context.InstallOption == InFlowInstallerService.InstallOption.StandaloneOrServer)
						{
							this._bootstrapper.Engine.Plan(LaunchAction.Install);
							return;
						}
						// The loading page appears only while the search is still running.
						if (!this._context.FindAppServersTask.IsCompleted)
						{
							this.IsLoading = true;
							this.MessengerInstance.Send(new NavigateMessage(Screens.LoadingPage));
						}
						this._context.FindAppServersTask.ContinueWith(delegate (Task<List<AppServerConnectionInfo>> task)
						{
							// Highest version reported by any server that answered; stays null if
							// none did.
							Version version = null;
							foreach (AppServerConnectionInfo appServerConnectionInfo in task.Result)
							{
								// Each server is tried on its own: any exception while contacting
								// one is ignored and the loop moves to the next.
								try
								{
									// The URI is built from each server's host name and port.
									Uri uri = new Uri(string.Format("net.tcp://{0}:{1}/inFlow/Version", appServerConnectionInfo.HostName, appServerConnectionInfo.Port));
									// Transport security with no client credential; the factory
									// settings below also turn off server certificate validation
									// and revocation checks for this probe.
									NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
									binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
									EndpointAddress remoteAddress = new EndpointAddress(uri, EndpointIdentity.CreateDnsIdentity("inFlow App Server"));

									IVersionService innerChannel = new ChannelFactory<IVersionService>(binding, remoteAddress)
									{
										Credentials =
										{
											ServiceCertificate =
											{
												Authentication =
												{
													CertificateValidationMode = X509CertificateValidationMode.None,
													RevocationMode = X509RevocationMode.NoCheck
												}
											}
										}
									}.CreateChannel();

									// Blocks this thread-pool thread until the fetch completes;
									// the channel is then aborted rather than closed.
									Version serverVersion = Task.Factory.FromAsync<Version>(innerChannel.BeginFetch, innerChannel.EndFetch, null).Result;
									((ICommunicationObject)innerChannel).Abort();
									// Keeps the maximum: replies of 4.1 then 4.3 leave 4.3.
									if (version == null || serverVersion > version)
									{
										version = serverVersion;
									}
								}
								catch
								{
								}
							}
							this.IsLoading = false;
							// Example: newest server 4.3 with bundle 4.2 plans the install; a
							// server at 4.1, or no server answering, leads to the reminder page.
							if (version != null && version >= this._bootstrapper.Engine.VersionVariables["BundleVersion"])
							{
								this._bootstrapper.Engine.Plan(LaunchAction.Install);
								return;
							}
							this.MessengerInstance.Send(new NavigateMessage(Screens.UpgradeServerReminderPage));
						}, TaskScheduler.Default);
					}, () => this.AcceptedLicenseAgreement && this.IsSupportedOS);
				}
				return this._installCommand;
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
						this._usageTracker.RecordUsage("UpdateWelcome_ViewLicense");
						// Opens the same license page used by the install flow.
						this.MessengerInstance.Send(new NavigateMessage(Screens.LicenseAgreementPage));
					});
				}
				return this._viewLicenseCommand;
			}
		}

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

		private UsageTracker _usageTracker
		{
			get
			{
				return Locator.Get<UsageTracker>();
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
				// Raises the change notification on every set, even when the value is unchanged.
				this._acceptedLicenseAgreement = value;
				base.RaisePropertyChanged("AcceptedLicenseAgreement");
			}
		}

		public bool ShowLongUpdateWarning
		{
			get
			{
				// Hidden whenever the OS warning shows, so both warnings never appear together.
				return this._showLongUpdateWarning && !this.ShowUnsupportedOSWarning;
			}
			set
			{
				this._showLongUpdateWarning = value;
				base.RaisePropertyChanged("ShowLongUpdateWarning");
			}
		}

		public bool IsSupportedOS
		{
			get
			{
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

		public UpdateWelcomePageViewModel()
		{
			if (IsInDesignMode)
			{
				this.ShowLongUpdateWarning = false;
				return;
			}
			// Copies the flag now, then subscribes so that later changes on the context update the
			// warning.
			this.ShowLongUpdateWarning = this._context.IsLongRunningOperation;
			this._context.SubscribeToPropertyChanged(x => x.IsLongRunningOperation, delegate (InstallerContext x)
			{
				this.ShowLongUpdateWarning = x.IsLongRunningOperation;
			});
		}

		private System.Windows.Input.ICommand _installCommand;

		private System.Windows.Input.ICommand _viewLicenseCommand;

		private bool _isLoading;

		private bool _acceptedLicenseAgreement;

		private bool _showLongUpdateWarning;
	}
}
