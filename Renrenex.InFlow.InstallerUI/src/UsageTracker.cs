/*
 * Sends installer statistics, usage actions and installer logs to a remote SOAP service without
 * blocking the caller. Each send resets a ManualResetEvent owned by the shared
 * ServiceClientSingleton and queues the service call on a pool thread; the matching completion
 * handler sets the event again. The Wait methods block on that event for at most ten seconds.
 * Usage actions collect in a set until SubmitUsageStatsAsync sends them with the bundle version.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using Renrenex.InFlow.InstallerUI.InFlowInstallerService;
using WebServices20.BindingExtenions;
using inFlow.Deployment;

namespace Renrenex.InFlow.InstallerUI
{
    public class UsageTracker
    {
        int _timeout = 10000;  // 10 Seconds

        /// <summary>
        /// A HashSet, so an action recorded several times is sent once.
        /// </summary>
        readonly HashSet<string> _usageActions = new HashSet<string>();

        InstallManager _installManager { get { return Locator.Get<InstallManager>(); } }
        InstallerContext _context { get { return Locator.Get<InstallerContext>(); } }

        public void RecordUsage(string action)
        {
            _usageActions.Add(action);
        }

        /// <summary>
        /// Returns when the matching call completes or after ten seconds, whichever comes first. If
        /// nothing is pending, the handle is already set and it returns at once.
        /// </summary>
        public void WaitForSubmitStats()
        {
            ServiceClientSingleton.Instance.SubmitStatusWaitHandle.WaitOne(_timeout);
        }

        public void WaitForSubmitUsage()
        {
            ServiceClientSingleton.Instance.SubmitUsageWaitHandle.WaitOne(_timeout);
        }

        public void WaitForEmail()
        {
            ServiceClientSingleton.Instance.EmailWaitHandle.WaitOne(_timeout);
        }

        public void SubmitUsageStatsAsync()
        {
            // The reset happens on the calling thread before queuing, so a Wait called afterward
            // cannot pass before the call completes or times out.
            ServiceClientSingleton.Instance.SubmitUsageWaitHandle.Reset();
            ThreadPool.QueueUserWorkItem(state =>
            {
                ServiceClientSingleton.Instance.Client.SubmitUsageAsync(_installManager.BundleVersion, _usageActions.ToArray());
            });
        }

        public void SubmitInstallerStatsAsync(InstallStatus status)
        {
            ServiceClientSingleton.Instance.SubmitStatusWaitHandle.Reset();
            // Gathers the current context on a pool thread and passes it to the full overload,
            // which resets the handle again and queues one more work item.
            ThreadPool.QueueUserWorkItem(state =>
            {
                SubmitInstallerStatsAsync(status, _context.SetupOperation, _context.InstallOption, Environment.OSVersion.VersionString, GetComputerName(), _installManager.LastPerformedAction);
            });
        }

        public void SubmitInstallerStatsAsync(InstallStatus status, SetupOperation setupOperation, InstallOption installOption, string osVersion, string computerName, string lastPerformedAction)
        {
            ServiceClientSingleton.Instance.SubmitStatusWaitHandle.Reset();
            ThreadPool.QueueUserWorkItem(state =>
            {
                // InstallStatsId is null until a status submission has succeeded. The Sql2008 flag
                // is true only for that one environment, and the environment name is also sent as
                // text.
                ServiceClientSingleton.Instance.Client.SubmitStatusAsync(ServiceClientSingleton.Instance.InstallStatsId, setupOperation, installOption, status, osVersion, computerName, lastPerformedAction, _installManager.BundleVersion, _context.DatabaseEnvironment == DatabaseEnvironment.Sql2008, _context.DatabaseEnvironment.ToString());
            });
        }

        public void EmailInstallerLogAsync(string installerLog)
        {
            ServiceClientSingleton.Instance.EmailWaitHandle.Reset();
            Task.Factory.StartNew(() =>
            {
                ServiceClientSingleton.Instance.Client.EmailInstallerLogAsync(installerLog);
            });
        }

        /// <summary>
        /// Falls back to an empty string when the host name cannot be read.
        /// </summary>
        private string GetComputerName()
        {
            try
            {
                return Dns.GetHostName();
            }
            catch
            {
                return String.Empty;
            }
        }

        class ServiceClientSingleton
        {
            /// <summary>
            /// Created once, on first use of the nested class, so every UsageTracker shares one
            /// client and one set of wait handles.
            /// </summary>
            static readonly ServiceClientSingleton _Instance = new ServiceClientSingleton();
            public static ServiceClientSingleton Instance
            {
                get { return _Instance; }
            }

            public int? InstallStatsId { get; private set; }
            public InstallerServiceClient Client { get; private set; }
            public ManualResetEvent SubmitStatusWaitHandle { get; private set; }
            public ManualResetEvent EmailWaitHandle { get; private set; }
            public ManualResetEvent SubmitUsageWaitHandle { get; private set; }

            private ServiceClientSingleton()
            {
                // Support SOAP1.2 which uses application/soap+xml content-type
                var binding = new ClearUsernameBinding();
                binding.SetMessageVersion(MessageVersion.Soap12);
                Client = new InstallerServiceClient(binding, new EndpointAddress("http://installer-service.example/InstallerService/InstallerService.svc"));
                Client.ClientCredentials.UserName.UserName = "<installer-service-user>";
                Client.ClientCredentials.UserName.Password = "<installer-service-password>";
                Client.SubmitStatusCompleted += OnSubmitStatusCompleted;
                Client.EmailInstallerLogCompleted += OnEmailInstallerLogCompleted;
                Client.SubmitUsageCompleted += OnSubmitUsageCompleted;
                // The handles start signaled, so a Wait before any submission does not block.
                SubmitStatusWaitHandle = new ManualResetEvent(true);
                EmailWaitHandle = new ManualResetEvent(true);
                SubmitUsageWaitHandle = new ManualResetEvent(true);
            }

            private void OnEmailInstallerLogCompleted(object sender, AsyncCompletedEventArgs e)
            {
                EmailWaitHandle.Set();
            }

            private void OnSubmitStatusCompleted(object sender, SubmitStatusCompletedEventArgs e)
            {
                // A cancelled or failed call keeps the previous InstallStatsId but still sets the
                // handle, so waiters are released either way.
                if (!e.Cancelled && e.Error == null)
                {
                    InstallStatsId = e.Result;
                }
                SubmitStatusWaitHandle.Set();
            }

            private void OnSubmitUsageCompleted(object sender, AsyncCompletedEventArgs e)
            {
                SubmitUsageWaitHandle.Set();
            }
        }
    }
}
