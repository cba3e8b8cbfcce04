/*
 * View model for the uninstall start page. It loads the backup settings, lets the user change
 * whether to back up and where, then starts uninstall planning. The backup location is shown as
 * one full file path but stored in the backup manager as a folder plus a file name, so it is
 * joined on load and split again on uninstall. Client-only installs skip writing the settings
 * back.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
	internal class UninstallWelcomePageViewModel : RenrenexViewModelBase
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

		private UsageTracker _usageTracker
		{
			get
			{
				return Locator.Get<UsageTracker>();
			}
		}

		private BackupManager _backupManager
		{
			get
			{
				return Locator.Get<BackupManager>();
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

		public bool IsClientOnly
		{
			get
			{
				return this._isClientOnly;
			}
			set
			{
				if (this._isClientOnly != value)
				{
					this._isClientOnly = value;
					base.RaisePropertyChanged("IsClientOnly");
				}
			}
		}

		public bool BackupData
		{
			get
			{
				return this._backupData;
			}
			set
			{
				if (this._backupData != value)
				{
					this._backupData = value;
					base.RaisePropertyChanged("BackupData");
				}
			}
		}

		public string BackupFilePath
		{
			get
			{
				return this._backupFilePath;
			}
			set
			{
				if (this._backupFilePath != value)
				{
					this._backupFilePath = value;
					base.RaisePropertyChanged("BackupFilePath");
				}
			}
		}

		public System.Windows.Input.ICommand LoadedCommand
		{
			get
			{
				if (this._loadedCommand == null)
				{
					this._loadedCommand = new RelayCommand(delegate ()
					{
						// IsLoading stays true until InitializeAsync finishes. The continuation
						// also runs if that task faulted, in which case the properties are filled
						// from whatever the manager then holds.
						this.IsLoading = true;
						this._backupManager.InitializeAsync().ContinueWith(delegate (Task t)
						{
							this.BackupData = this._backupManager.DoBackupBeforeUninstall;
							// Joins folder and name: folder C:\Backup and name data.ifz give
							// C:\Backup\data.ifz.
							this.BackupFilePath = Path.Combine(this._backupManager.BackupFilePath, this._backupManager.BackupFileName);
							this.IsLoading = false;
						});
					});
				}
				return this._loadedCommand;
			}
		}

		public System.Windows.Input.ICommand BrowseCommand
		{
			get
			{
				if (this._browseCommand == null)
				{
					this._browseCommand = new RelayCommand(delegate ()
					{
						this._usageTracker.RecordUsage("UninstallWelcome_Browse");
						// Asks whatever handles GetBackupFilePathMessage for a path; the callback
						// stores the path it is given.
						this.MessengerInstance.Send(new GetBackupFilePathMessage(delegate (string filePath)
						{
							this.BackupFilePath = filePath;
						}));
					});
				}
				return this._browseCommand;
			}
		}

		public System.Windows.Input.ICommand UninstallCommand
		{
			get
			{
				if (this._uninstallCommand == null)
				{
					this._uninstallCommand = new RelayCommand(delegate ()
					{
						this._usageTracker.RecordUsage("UninstallWelcome_Uninstall");
						// Backup settings are written back only when this is not a client-only
						// install.
						if (!this.IsClientOnly)
						{
							this._backupManager.DoBackupBeforeUninstall = this.BackupData;
							// Splits the edited path back into folder and file name, the inverse
							// of the join in LoadedCommand.
							this._backupManager.BackupFilePath = Path.GetDirectoryName(this.BackupFilePath);
							this._backupManager.BackupFileName = Path.GetFileName(this.BackupFilePath);
						}
						// Starts the bootstrapper engine's planning phase for an uninstall;
						// nothing else happens on this page.
						this._bootstrapper.Engine.Plan(LaunchAction.Uninstall);
					});
				}
				return this._uninstallCommand;
			}
		}

		public UninstallWelcomePageViewModel()
		{
			if (IsInDesignMode)
			{
				this.BackupData = true;
				// Sample values, used only by the designer.
				this.BackupFilePath = "C:\\ProgramData\\inFlow Inventory\\Backup\\inflow.ifz";
				return;
			}
			// Set once at construction from the shared context; later changes to the context's
			// option are not picked up.
			this.IsClientOnly = (this._context.InstallOption == InFlowInstallerService.InstallOption.ClientOnly);
		}

		private bool _isLoading;

		private bool _isClientOnly;

		private bool _backupData;

		private string _backupFilePath;

		private System.Windows.Input.ICommand _loadedCommand;

		private System.Windows.Input.ICommand _browseCommand;

		private System.Windows.Input.ICommand _uninstallCommand;
	}
}
