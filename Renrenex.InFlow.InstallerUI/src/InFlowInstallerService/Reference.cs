/*
 * Client for a WCF service with three operations: submitting an install status, which returns a
 * nullable id; sending installer log text; and submitting usage actions for a version. Each
 * operation can be called synchronously, as a Begin/End pair, or through an XxxAsync method plus
 * an XxxCompleted event. On the event path, the arguments are packed into an object array and
 * handed to ClientBase.InvokeAsync with three delegates: begin unpacks and calls BeginXxx, end
 * calls EndXxx and wraps any result, and completion raises the event. The enums are the data
 * contracts sent as arguments.
 */
using System.ServiceModel;

namespace Renrenex.InFlow.InstallerUI.InFlowInstallerService
{
	/// <remarks/>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[global::System.Runtime.Serialization.DataContractAttribute(Name="SetupOperation")]
	public enum SetupOperation : int
	{
		/// <summary>
		/// DataContractSerializer writes enum values by member name, so renaming a member changes
		/// what the service receives. Unknown, being zero, is what a default-initialized
		/// SetupOperation holds.
		/// </summary>
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Unknown = 0,
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Install = 1,
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Uninstall = 2,
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Upgrade = 3,
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Downgrade = 4,
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		BlockSameVersionInstall = 5,
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		BlockInstallOverAlpha = 6,
	}

	/// <remarks/>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[global::System.Runtime.Serialization.DataContractAttribute(Name="InstallOption")]
	public enum InstallOption : int
	{
		/// <summary>
		/// Zero is Unknown, so an option left unassigned serializes as Unknown rather than as
		/// either real choice.
		/// </summary>
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Unknown = 0,
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		StandaloneOrServer = 1,
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		ClientOnly = 2,
	}

	/// <remarks/>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[global::System.Runtime.Serialization.DataContractAttribute(Name="InstallStatus")]
	public enum InstallStatus : int
	{
		/// <summary>
		/// Started is zero here, unlike in the other two enums, so a default InstallStatus reads as
		/// Started rather than as an unknown state.
		/// </summary>
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Started = 0,
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Succeeded = 1,
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Failed = 2,
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Cancelled = 3,
	}

	/// <remarks/>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[global::System.ServiceModel.ServiceContractAttribute(ConfigurationName="InFlowInstallerService.IInstallerService")]
	public interface IInstallerService
	{
		/// <remarks/>
		[global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallerService/SubmitStatus", ReplyAction="http://tempuri.org/IInstallerService/SubmitStatusResponse")]
		int? SubmitStatus(int? id, SetupOperation operation, InstallOption installOption, InstallStatus status, string osVersion, string computerName, string lastPerformedAction, string installerVersion, bool useSql2008, string databaseEnvironment);

		/// <remarks/>
		[global::System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IInstallerService/SubmitStatus", ReplyAction="http://tempuri.org/IInstallerService/SubmitStatusResponse")]
		System.IAsyncResult BeginSubmitStatus(int? id, SetupOperation operation, InstallOption installOption, InstallStatus status, string osVersion, string computerName, string lastPerformedAction, string installerVersion, bool useSql2008, string databaseEnvironment, System.AsyncCallback callback, object asyncState);

		/// <remarks/>
		int? EndSubmitStatus(System.IAsyncResult result);

		/// <remarks/>
		[global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallerService/EmailInstallerLog", ReplyAction="http://tempuri.org/IInstallerService/EmailInstallerLogResponse")]
		void EmailInstallerLog(string installerLog);

		/// <remarks/>
		[global::System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IInstallerService/EmailInstallerLog", ReplyAction="http://tempuri.org/IInstallerService/EmailInstallerLogResponse")]
		System.IAsyncResult BeginEmailInstallerLog(string installerLog, System.AsyncCallback callback, object asyncState);

		/// <remarks/>
		void EndEmailInstallerLog(System.IAsyncResult result);

		/// <remarks/>
		[global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstallerService/SubmitUsage", ReplyAction="http://tempuri.org/IInstallerService/SubmitUsageResponse")]
		void SubmitUsage(string version, string[] actions);

		/// <remarks/>
		[global::System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IInstallerService/SubmitUsage", ReplyAction="http://tempuri.org/IInstallerService/SubmitUsageResponse")]
		System.IAsyncResult BeginSubmitUsage(string version, string[] actions, System.AsyncCallback callback, object asyncState);

		/// <remarks/>
		void EndSubmitUsage(System.IAsyncResult result);
	}

	/// <remarks/>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	public class SubmitStatusCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs
	{
		/// <summary>
		/// Holds the array returned by the end delegate; for SubmitStatus it has one element, the
		/// nullable id.
		/// </summary>
		private object[] results;

		/// <summary>
		/// Error, cancellation flag and caller state go to the base class so that Result can
		/// enforce them before reading results.
		/// </summary>
		public SubmitStatusCompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public int? Result
		{
			get
			{
				// Throws before the array is touched: a TargetInvocationException wrapping Error
				// when the call failed, or InvalidOperationException when it was cancelled. The
				// index below is therefore reached only for a completed call.
				this.RaiseExceptionIfNecessary();
				// Index 0 matches the single slot filled by OnEndSubmitStatus; a null reply casts
				// to a null int?.
				return ((int?)(this.results[0]));
			}
		}
	}
	
	/// <remarks/>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	public class InstallerServiceClient : System.ServiceModel.ClientBase<IInstallerService>, IInstallerService
	{
		
		/// <summary>
		/// The nine delegate fields come three per operation (begin, end, completion). Each is
		/// created on the first XxxAsync call for its operation and reused after that.
		/// </summary>
		private System.ServiceModel.ClientBase<IInstallerService>.BeginOperationDelegate onBeginSubmitStatusDelegate;
		
		private System.ServiceModel.ClientBase<IInstallerService>.EndOperationDelegate onEndSubmitStatusDelegate;
		
		private System.Threading.SendOrPostCallback onSubmitStatusCompletedDelegate;
		
		private System.ServiceModel.ClientBase<IInstallerService>.BeginOperationDelegate onBeginEmailInstallerLogDelegate;
		
		private System.ServiceModel.ClientBase<IInstallerService>.EndOperationDelegate onEndEmailInstallerLogDelegate;
		
		private System.Threading.SendOrPostCallback onEmailInstallerLogCompletedDelegate;
		
		private System.ServiceModel.ClientBase<IInstallerService>.BeginOperationDelegate onBeginSubmitUsageDelegate;
		
		private System.ServiceModel.ClientBase<IInstallerService>.EndOperationDelegate onEndSubmitUsageDelegate;
		
		private System.Threading.SendOrPostCallback onSubmitUsageCompletedDelegate;
		
		/// <remarks/>
		public InstallerServiceClient()
		{
		}
		
		/// <remarks/>
		public InstallerServiceClient(string endpointConfigurationName) : 
				base(endpointConfigurationName)
		{
		}
		
		/// <remarks/>
		public InstallerServiceClient(string endpointConfigurationName, string remoteAddress) : 
				base(endpointConfigurationName, remoteAddress)
		{
		}
		
		/// <remarks/>
		public InstallerServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
				base(endpointConfigurationName, remoteAddress)
		{
		}
		
		/// <remarks/>
		public InstallerServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
				base(binding, remoteAddress)
		{
		}

		/// <remarks/>
		public event System.EventHandler<SubmitStatusCompletedEventArgs> SubmitStatusCompleted;

		/// <remarks/>
		public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> EmailInstallerLogCompleted;

		/// <remarks/>
		public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> SubmitUsageCompleted;

		/// <remarks/>
		public int? SubmitStatus(int? id, SetupOperation operation, InstallOption installOption, InstallStatus status, string osVersion, string computerName, string lastPerformedAction, string installerVersion, bool useSql2008, string databaseEnvironment)
		{
			// Channel is ClientBase's channel to the configured endpoint; this call blocks until
			// the reply arrives or the channel throws.
			return this.Channel.SubmitStatus(id, operation, installOption, status, osVersion, computerName, lastPerformedAction, installerVersion, useSql2008, databaseEnvironment);
		}
		
		/// <remarks/>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public System.IAsyncResult BeginSubmitStatus(int? id, SetupOperation operation, InstallOption installOption, InstallStatus status, string osVersion, string computerName, string lastPerformedAction, string installerVersion, bool useSql2008, string databaseEnvironment, System.AsyncCallback callback, object asyncState)
		{
			// Callers must pass the returned IAsyncResult to EndSubmitStatus to get the id or the
			// exception.
			return this.Channel.BeginSubmitStatus(id, operation, installOption, status, osVersion, computerName, lastPerformedAction, installerVersion, useSql2008, databaseEnvironment, callback, asyncState);
		}
		
		/// <remarks/>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public int? EndSubmitStatus(System.IAsyncResult result)
		{
			return this.Channel.EndSubmitStatus(result);
		}
		
		/// <summary>
		/// Called only through InvokeAsync. The indexes and casts must match the array order built
		/// in SubmitStatusAsync; reordering that array either throws InvalidCastException here or
		/// silently swaps the string arguments.
		/// </summary>
		private System.IAsyncResult OnBeginSubmitStatus(object[] inValues, System.AsyncCallback callback, object asyncState)
		{
			int? id = ((int?)(inValues[0]));
			SetupOperation operation = ((SetupOperation)(inValues[1]));
			InstallOption installOption = ((InstallOption)(inValues[2]));
			InstallStatus status = ((InstallStatus)(inValues[3]));
			string osVersion = ((string)(inValues[4]));
			string computerName = ((string)(inValues[5]));
			string lastPerformedAction = ((string)(inValues[6]));
			string installerVersion = ((string)(inValues[7]));
			bool useSql2008 = ((bool)(inValues[8]));
			string databaseEnvironment = ((string)(inValues[9]));
			return this.BeginSubmitStatus(id, operation, installOption, status, osVersion, computerName, lastPerformedAction, installerVersion, useSql2008, databaseEnvironment, callback, asyncState);
		}
		
		/// <summary>
		/// Runs once the begin call completes; the array it returns becomes the completed args'
		/// Results, which SubmitStatusCompletedEventArgs.Result reads at index 0.
		/// </summary>
		private object[] OnEndSubmitStatus(System.IAsyncResult result)
		{
			int? retVal = this.EndSubmitStatus(result);
			return new object[] {
					retVal};
		}
		
		/// <summary>
		/// Completion callback handed to InvokeAsync. With no subscriber, the outcome, including
		/// any error, is dropped.
		/// </summary>
		private void OnSubmitStatusCompleted(object state)
		{
			if ((this.SubmitStatusCompleted != null))
			{
				// state is the completed-args object built by InvokeAsync; it carries Results,
				// Error, Cancelled and the caller's userState.
				System.ServiceModel.ClientBase<IInstallerService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IInstallerService>.InvokeAsyncCompletedEventArgs)(state));
				this.SubmitStatusCompleted(this, new SubmitStatusCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
			}
		}
		
		/// <remarks/>
		public void SubmitStatusAsync(int? id, SetupOperation operation, InstallOption installOption, InstallStatus status, string osVersion, string computerName, string lastPerformedAction, string installerVersion, bool useSql2008, string databaseEnvironment)
		{
			// Passes a null userState, so handlers cannot tell concurrent calls apart by their
			// state.
			this.SubmitStatusAsync(id, operation, installOption, status, osVersion, computerName, lastPerformedAction, installerVersion, useSql2008, databaseEnvironment, null);
		}
		
		/// <remarks/>
		public void SubmitStatusAsync(int? id, SetupOperation operation, InstallOption installOption, InstallStatus status, string osVersion, string computerName, string lastPerformedAction, string installerVersion, bool useSql2008, string databaseEnvironment, object userState)
		{
			// Lazy creation keeps one delegate instance per operation for the client's lifetime.
			if ((this.onBeginSubmitStatusDelegate == null))
			{
				this.onBeginSubmitStatusDelegate = new System.ServiceModel.ClientBase<IInstallerService>.BeginOperationDelegate(this.OnBeginSubmitStatus);
			}
			if ((this.onEndSubmitStatusDelegate == null))
			{
				this.onEndSubmitStatusDelegate = new System.ServiceModel.ClientBase<IInstallerService>.EndOperationDelegate(this.OnEndSubmitStatus);
			}
			if ((this.onSubmitStatusCompletedDelegate == null))
			{
				this.onSubmitStatusCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSubmitStatusCompleted);
			}
			// The order in this array fixes the indexes that OnBeginSubmitStatus reads: id at 0
			// through databaseEnvironment at 9.
			this.InvokeAsync(this.onBeginSubmitStatusDelegate, new object[] {
						id,
						operation,
						installOption,
						status,
						osVersion,
						computerName,
						lastPerformedAction,
						installerVersion,
						useSql2008,
						databaseEnvironment}, this.onEndSubmitStatusDelegate, this.onSubmitStatusCompletedDelegate, userState);
		}
		
		/// <remarks/>
		public void EmailInstallerLog(string installerLog)
		{
			// Sends the log text in one blocking call; no reply value comes back.
			this.Channel.EmailInstallerLog(installerLog);
		}
		
		/// <remarks/>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public System.IAsyncResult BeginEmailInstallerLog(string installerLog, System.AsyncCallback callback, object asyncState)
		{
			return this.Channel.BeginEmailInstallerLog(installerLog, callback, asyncState);
		}
		
		/// <remarks/>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public void EndEmailInstallerLog(System.IAsyncResult result)
		{
			this.Channel.EndEmailInstallerLog(result);
		}
		
		/// <summary>
		/// Unpacks the single log string that EmailInstallerLogAsync placed at index 0.
		/// </summary>
		private System.IAsyncResult OnBeginEmailInstallerLog(object[] inValues, System.AsyncCallback callback, object asyncState)
		{
			string installerLog = ((string)(inValues[0]));
			return this.BeginEmailInstallerLog(installerLog, callback, asyncState);
		}
		
		/// <summary>
		/// Returns null because the operation has no result, so EmailInstallerLogCompleted gets
		/// plain AsyncCompletedEventArgs with only error, cancellation and state.
		/// </summary>
		private object[] OnEndEmailInstallerLog(System.IAsyncResult result)
		{
			this.EndEmailInstallerLog(result);
			return null;
		}
		
		/// <summary>
		/// Raised only when a handler is attached; a failed send is reported through Error instead
		/// of being thrown to the caller.
		/// </summary>
		private void OnEmailInstallerLogCompleted(object state)
		{
			if ((this.EmailInstallerLogCompleted != null))
			{
				System.ServiceModel.ClientBase<IInstallerService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IInstallerService>.InvokeAsyncCompletedEventArgs)(state));
				this.EmailInstallerLogCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
			}
		}
		
		/// <remarks/>
		public void EmailInstallerLogAsync(string installerLog)
		{
			// Uses a null userState.
			this.EmailInstallerLogAsync(installerLog, null);
		}
		
		/// <remarks/>
		public void EmailInstallerLogAsync(string installerLog, object userState)
		{
			if ((this.onBeginEmailInstallerLogDelegate == null))
			{
				this.onBeginEmailInstallerLogDelegate = new System.ServiceModel.ClientBase<IInstallerService>.BeginOperationDelegate(this.OnBeginEmailInstallerLog);
			}
			if ((this.onEndEmailInstallerLogDelegate == null))
			{
				this.onEndEmailInstallerLogDelegate = new System.ServiceModel.ClientBase<IInstallerService>.EndOperationDelegate(this.OnEndEmailInstallerLog);
			}
			if ((this.onEmailInstallerLogCompletedDelegate == null))
			{
				this.onEmailInstallerLogCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnEmailInstallerLogCompleted);
			}
			// The array holds just the log text at index 0.
			this.InvokeAsync(this.onBeginEmailInstallerLogDelegate, new object[] {
						installerLog}, this.onEndEmailInstallerLogDelegate, this.onEmailInstallerLogCompletedDelegate, userState);
		}
		
		/// <remarks/>
		public void SubmitUsage(string version, string[] actions)
		{
			// Sends the version and the action names together in one blocking call.
			this.Channel.SubmitUsage(version, actions);
		}
		
		/// <remarks/>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public System.IAsyncResult BeginSubmitUsage(string version, string[] actions, System.AsyncCallback callback, object asyncState)
		{
			return this.Channel.BeginSubmitUsage(version, actions, callback, asyncState);
		}
		
		/// <remarks/>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public void EndSubmitUsage(System.IAsyncResult result)
		{
			this.Channel.EndSubmitUsage(result);
		}
		
		/// <summary>
		/// Index 0 is the version and index 1 is the action array, matching the order in
		/// SubmitUsageAsync.
		/// </summary>
		private System.IAsyncResult OnBeginSubmitUsage(object[] inValues, System.AsyncCallback callback, object asyncState)
		{
			string version = ((string)(inValues[0]));
			string[] actions = ((string[])(inValues[1]));
			return this.BeginSubmitUsage(version, actions, callback, asyncState);
		}
		
		/// <summary>
		/// No result to wrap, so null; the completed event carries only error, cancellation and
		/// state.
		/// </summary>
		private object[] OnEndSubmitUsage(System.IAsyncResult result)
		{
			this.EndSubmitUsage(result);
			return null;
		}
		
		/// <summary>
		/// Like the other completion callbacks, it raises nothing when no handler is attached.
		/// </summary>
		private void OnSubmitUsageCompleted(object state)
		{
			if ((this.SubmitUsageCompleted != null))
			{
				System.ServiceModel.ClientBase<IInstallerService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IInstallerService>.InvokeAsyncCompletedEventArgs)(state));
				this.SubmitUsageCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
			}
		}
		
		/// <remarks/>
		public void SubmitUsageAsync(string version, string[] actions)
		{
			// Uses a null userState.
			this.SubmitUsageAsync(version, actions, null);
		}
		
		/// <remarks/>
		public void SubmitUsageAsync(string version, string[] actions, object userState)
		{
			// Same lazy per-operation delegate setup as the other two async methods.
			if ((this.onBeginSubmitUsageDelegate == null))
			{
				this.onBeginSubmitUsageDelegate = new System.ServiceModel.ClientBase<IInstallerService>.BeginOperationDelegate(this.OnBeginSubmitUsage);
			}
			if ((this.onEndSubmitUsageDelegate == null))
			{
				this.onEndSubmitUsageDelegate = new System.ServiceModel.ClientBase<IInstallerService>.EndOperationDelegate(this.OnEndSubmitUsage);
			}
			if ((this.onSubmitUsageCompletedDelegate == null))
			{
				this.onSubmitUsageCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSubmitUsageCompleted);
			}
			// Version first, actions second; OnBeginSubmitUsage depends on this order.
			this.InvokeAsync(this.onBeginSubmitUsageDelegate, new object[] {
						version,
						actions}, this.onEndSubmitUsageDelegate, this.onSubmitUsageCompletedDelegate, userState);
		}
	}
}
