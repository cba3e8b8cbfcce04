/*
 * Keeps the bindable state that the progress, done and error pages read while the engine applies.
 * Initialize attaches handlers to the bootstrapper's events. From then on, cache and execute steps
 * set LastPerformedAction, and each package start rebuilds Status from the package name and the
 * current InstallState and SetupOperation. The Progress event copies the overall percentage, and
 * package or apply results can raise SqlServerFailed and IsRebootRequired. Each setter raises
 * PropertyChanged only when the value changes, so repeated equal values notify nothing.
 */
using System;
using GalaSoft.MvvmLight;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Renrenex.InFlow.InstallerUI.InFlowInstallerService;

namespace Renrenex.InFlow.InstallerUI
{
	/// <summary>
	/// Follows the engine's apply events and keeps what the progress, done and error pages show.
	/// </summary>
	public class InstallManager : ObservableObject {
		private bool _initialized;
		private string _status;
		private int _progress;
		private string _lastPerformedAction;
		private bool _sqlServerFailed;
		private bool _isRebootRequired;
		private bool _restartLater = true;

		private InstallerContext _context { get { return Locator.Get<InstallerContext>(); } }
		private inFlowBootstrapperApplication _bootstrapper { get { return Locator.Get<inFlowBootstrapperApplication>(); } }

		#region Properties

		public string Status {
			get {
				return _status;
			}
			set {
				if (_status != value) {
					_status = value;
					RaisePropertyChanged("Status");
				}
			}
		}

		public int Progress {
			get {
				return _progress;
			}
			set {
				if (_progress != value) {
					_progress = value;
					RaisePropertyChanged("Progress");
				}
			}
		}

		public string LastPerformedAction {
			get {
				return _lastPerformedAction;
			}
			set {
				if (_lastPerformedAction != value) {
					_lastPerformedAction = value;
					RaisePropertyChanged("LastPerformedAction");
				}
			}
		}

		public bool SqlServerFailed {
			get {
				return _sqlServerFailed;
			}
			set {
				if (_sqlServerFailed != value) {
					_sqlServerFailed = value;
					RaisePropertyChanged("SqlServerFailed");
				}
			}
		}

		public bool IsRebootRequired {
			get {
				return _isRebootRequired;
			}
			set {
				if (_isRebootRequired != value) {
					_isRebootRequired = value;
					RaisePropertyChanged("IsRebootRequired");
				}
			}
		}

		/// <summary>
		/// Stays true until the user chooses to restart now.
		/// </summary>
		public bool RestartLater {
			get {
				return _restartLater;
			}
			set {
				if (_restartLater != value) {
					_restartLater = value;
					RaisePropertyChanged("RestartLater");
				}
			}
		}

		public string BundleVersion => _bootstrapper.Engine.VersionVariables["BundleVersion"].ToString();

		#endregion Properties

		/// <summary>
		/// Hooks the apply events once; later calls do nothing.
		/// </summary>
		public void Initialize() {
			if (_initialized) {
				return;
			}
			_initialized = true;

			var bootstrapper = _bootstrapper;
			bootstrapper.CacheBegin += (s, e) => LastPerformedAction = "Cache";
			bootstrapper.ExecuteBegin += (s, e) => LastPerformedAction = "Execute";
			// Package starts in both the cache and execute phases go through OnPackageBegin, which
			// overwrites the phase name with the package id.
			bootstrapper.CachePackageBegin += (s, e) => OnPackageBegin(e.PackageId);
			bootstrapper.ExecutePackageBegin += (s, e) => OnPackageBegin(e.PackageId);
			bootstrapper.Progress += (s, e) => Progress = e.OverallPercentage;
			bootstrapper.ExecutePackageComplete += (s, e) => {
				// A negative status is a failing HRESULT. Only a failed SQL Server package sets
				// the flag, and nothing here clears it.
				if (e.Status < 0 && PackageManager.IsSqlServer(PackageManager.GetPackageFromString(e.PackageId))) {
					SqlServerFailed = true;
				}
				// A restart request from any package, or from the apply as a whole, sets
				// IsRebootRequired. Since nothing here clears the flag, one request is enough.
				if (e.Restart != ApplyRestart.None) {
					IsRebootRequired = true;
				}
			};
			bootstrapper.ApplyComplete += (s, e) => {
				if (e.Restart != ApplyRestart.None) {
					IsRebootRequired = true;
				}
			};
		}

		private void OnPackageBegin(string packageId) {
			LastPerformedAction = packageId;

			var package = PackageManager.GetPackageFromString(packageId);
			// When GetPackageFromString gives no value, the raw id is shown instead of a friendly
			// name.
			string name = package.HasValue ? package.Value.GetFriendlyName() : packageId;
			// The download phase is checked first, so an uninstall that is still downloading reads
			// "Downloading ...". Otherwise an uninstall reads "Removing" and everything else reads
			// "Installing".
			if (_context.InstallState == InstallState.Downloading) {
				Status = String.Format("Downloading {0}...", name);
			} else if (_context.SetupOperation == SetupOperation.Uninstall) {
				Status = String.Format("Removing {0}...", name);
			} else {
				Status = String.Format("Installing {0}...", name);
			}
		}
	}
}
