/*
 * Holds the installer UI's shared, bindable state in one ObservableObject that views and other
 * code read and write. Each property setter stores a new value only when it differs from the
 * current one, then raises PropertyChanged with the property's name, so bindings refresh only on
 * real changes. UseLocalDB has no field of its own; it is derived from DatabaseEnvironment, whose
 * setter raises a second notification for it. InstallerExitCode is the only settable property that
 * raises no notification.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Renrenex.InFlow.InstallerUI.InFlowInstallerService;
using GalaSoft.MvvmLight;
using inFlow.Deployment;

namespace Renrenex.InFlow.InstallerUI {
	public class InstallerContext : ObservableObject {
		private IntPtr _hwnd;
		/// <summary>
		/// Nullable, so it stays null until a screen is first assigned.
		/// </summary>
		private Screens? _currentScreen;
		private SetupOperation _setupOperation;
		private InstallOption _installOption;
		private InstallState _installState;
		private bool _isLongRunningOperation;
		private bool _anotherInstallationInProgress;
		private bool _customizeInstall;
		private DatabaseEnvironment _databaseEnvironment;
		private bool _shareMyData;
		private bool _appServersLoaded;
		private Task<List<AppServerConnectionInfo>> _findAppServersTask;
		private List<AppServerConnectionInfo> _availableAppServers;
		private bool _userCancelled;
		private bool _isResumedFromReboot;
		private string _hostName;
		private int _port;

		#region Properties

		public IntPtr Hwnd {
			get {
				return _hwnd;
			}
			set {
				// The same compare-then-notify pattern is used by every notifying setter below:
				// assigning an equal value neither stores nor notifies.
				if (_hwnd != value) {
					_hwnd = value;
					RaisePropertyChanged("Hwnd");
				}
			}
		}

		/// <summary>
		/// An auto-property with no change notification, so a binding to it will not see later
		/// changes.
		/// </summary>
		public int InstallerExitCode { get; set; }

		public Screens? CurrentScreen {
			get {
				return _currentScreen;
			}
			set {
				// Lifted nullable comparison: a change from null to a screen, or from a screen to
				// null, counts as a change and raises the notification.
				if (_currentScreen != value) {
					_currentScreen = value;
					RaisePropertyChanged("CurrentScreen");
				}
			}
		}

		public SetupOperation SetupOperation {
			get {
				return _setupOperation;
			}
			set {
				if (_setupOperation != value) {
					_setupOperation = value;
					RaisePropertyChanged("SetupOperation");
				}
			}
		}

		public InstallOption InstallOption {
			get {
				return _installOption;
			}
			set {
				if (_installOption != value) {
					_installOption = value;
					RaisePropertyChanged("InstallOption");
				}
			}
		}

		public InstallState InstallState {
			get {
				return _installState;
			}
			set {
				if (_installState != value) {
					_installState = value;
					RaisePropertyChanged("InstallState");
				}
			}
		}

		public bool IsLongRunningOperation {
			get {
				return _isLongRunningOperation;
			}
			set {
				if (_isLongRunningOperation != value) {
					_isLongRunningOperation = value;
					RaisePropertyChanged("IsLongRunningOperation");
				}
			}
		}

		public bool AnotherInstallationInProgress {
			get {
				return _anotherInstallationInProgress;
			}
			set {
				if (_anotherInstallationInProgress != value) {
					_anotherInstallationInProgress = value;
					RaisePropertyChanged("AnotherInstallationInProgress");
				}
			}
		}

		public bool CustomizeInstall {
			get {
				return _customizeInstall;
			}
			set {
				if (_customizeInstall != value) {
					_customizeInstall = value;
					RaisePropertyChanged("CustomizeInstall");
				}
			}
		}

		public DatabaseEnvironment DatabaseEnvironment {
			get {
				return _databaseEnvironment;
			}
			set {
				if (_databaseEnvironment != value) {
					_databaseEnvironment = value;
					RaisePropertyChanged("DatabaseEnvironment");
					// UseLocalDB has no setter and is computed from this field. Its notification
					// must be raised here, or bindings to it would keep showing the old result
					// after the environment changes.
					RaisePropertyChanged("UseLocalDB");
				}
			}
		}

		public bool UseLocalDB => DatabaseEnvironment == DatabaseEnvironment.LocalDB;

		public bool ShareMyData {
			get {
				return _shareMyData;
			}
			set {
				if (_shareMyData != value) {
					_shareMyData = value;
					RaisePropertyChanged("ShareMyData");
				}
			}
		}

		public bool AppServersLoaded {
			get {
				return _appServersLoaded;
			}
			set {
				if (_appServersLoaded != value) {
					_appServersLoaded = value;
					RaisePropertyChanged("AppServersLoaded");
				}
			}
		}

		public Task<List<AppServerConnectionInfo>> FindAppServersTask {
			get {
				return _findAppServersTask;
			}
			set {
				// Task comparison is by reference. Assigning the same task instance does nothing,
				// while any new task object always notifies.
				if (_findAppServersTask != value) {
					_findAppServersTask = value;
					RaisePropertyChanged("FindAppServersTask");
				}
			}
		}

		public List<AppServerConnectionInfo> AvailableAppServers {
			get {
				return _availableAppServers;
			}
			set {
				// Comparison is by reference. Adding or removing items in the existing list raises
				// nothing; only assigning a different list instance notifies.
				if (_availableAppServers != value) {
					_availableAppServers = value;
					RaisePropertyChanged("AvailableAppServers");
				}
			}
		}

		/// <summary>
		/// true if user cancelled, otherwise false
		/// </summary>
		public bool UserCancelled {
			get {
				return _userCancelled;
			}
			set {
				if (_userCancelled != value) {
					_userCancelled = value;
					RaisePropertyChanged("UserCancelled");
				}
			}
		}

		/// <summary>
		/// true if installation resumed after reboot, otherwise false.
		/// </summary>
		public bool IsResumedFromReboot {
			get {
				return _isResumedFromReboot;
			}
			set {
				if (_isResumedFromReboot != value) {
					_isResumedFromReboot = value;
					RaisePropertyChanged("IsResumedFromReboot");
				}
			}
		}

		public string HostName {
			get {
				return _hostName;
			}
			set {
				// String inequality compares by value, so assigning an equal string from a
				// different instance does not notify.
				if (_hostName != value) {
					_hostName = value;
					RaisePropertyChanged("HostName");
				}
			}
		}

		public int Port {
			get {
				return _port;
			}
			set {
				// Any int is stored as given; this setter applies no range check.
				if (_port != value) {
					_port = value;
					RaisePropertyChanged("Port");
				}
			}
		}
		#endregion Properties
	}
}
