// Stand-in for the app server's host: serves the version and backup services over net.tcp on
// this machine, and answers UDP discovery for the version service.
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading;
using inFlow.Deployment;

namespace AppServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("AppServer.exe <version> <database file> [<port> [<backup port>]]");
                return 2;
            }

            int port = args.Length > 2 ? int.Parse(args[2]) : AppServerConnectionInfo.DefaultAppServerPortStarting36;
            int backupPort = args.Length > 3 ? int.Parse(args[3]) : port;
            ServiceHost host = Create(Version.Parse(args[0]), args[1], port, backupPort);
            host.Description.Behaviors.Add(new ServiceDiscoveryBehavior());
            host.Description.Endpoints.Add(new UdpDiscoveryEndpoint());
            host.Open();
            foreach (var endpoint in host.Description.Endpoints)
            {
                Console.WriteLine("Serving {0}", endpoint.Address);
            }
            Console.WriteLine("Stop with Ctrl+C.");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Makes the host of the services at net.tcp://(machine name):port/inFlow/Version and
        /// net.tcp://(machine name):backupPort/inFlow/BackupRestore. The app server serves both on
        /// one port, sharing it; Mono can't share a port between the two bindings, so there the
        /// backup service needs a port of its own.
        /// </summary>
        public static ServiceHost Create(Version version, string databaseFile, int port, int backupPort)
        {
            var host = new ServiceHost(new AppServerService(version, databaseFile));
            string address = string.Format("net.tcp://{0}:{{0}}/inFlow/{{1}}", Dns.GetHostName());

            var versionBinding = new NetTcpBinding(SecurityMode.Transport);
            versionBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            versionBinding.PortSharingEnabled = true;
            host.AddServiceEndpoint(typeof(IVersionService), versionBinding, string.Format(address, port, "Version"));

            var backupBinding = new NetTcpBinding(SecurityMode.Transport);
            backupBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            backupBinding.TransferMode = TransferMode.Streamed;
            backupBinding.PortSharingEnabled = true;
            backupBinding.MaxReceivedMessageSize = 1099511627776;
            backupBinding.SendTimeout = TimeSpan.FromDays(1);
            backupBinding.ReceiveTimeout = TimeSpan.FromDays(1);
            host.AddServiceEndpoint(typeof(IBackupRestoreService), backupBinding, string.Format(address, backupPort, "BackupRestore"));

            return host;
        }
    }
}
