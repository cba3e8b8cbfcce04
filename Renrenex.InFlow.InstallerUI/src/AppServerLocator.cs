/*
 * Finds app servers on the network and reads their versions, each on a separate task so the caller
 * isn't blocked. FindAppServerAsync sends a WCF UDP discovery probe for IVersionService and turns
 * the answering endpoints into distinct host-and-port entries. Such an entry can then be passed to
 * GetAppServerVersionAsync, which opens a net.tcp channel to that host and port and fetches the
 * version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.ServiceModel.Security;
using System.Threading.Tasks;
using inFlow.Deployment;
using Renrenex.InFlow.InstallerUI.ViewModels;

namespace Renrenex.InFlow.InstallerUI
{
    /// <summary>
    /// Finds the app servers on the network and asks them for their version.
    /// </summary>
    public class AppServerLocator
    {
        /// <summary>
        /// Find waits out this whole span before it returns, so every search takes about five
        /// seconds even when a server answers at once.
        /// </summary>
        private static readonly TimeSpan SearchDuration = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Searches by UDP discovery for servers of IVersionService, one entry per host and port.
        /// </summary>
        public Task<List<AppServerConnectionInfo>> FindAppServerAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                var discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());
                try
                {
                    FindResponse response = discoveryClient.Find(new FindCriteria(typeof(IVersionService)) { Duration = SearchDuration });
                    return response.Endpoints
                        .Select(endpoint => new AppServerConnectionInfo(endpoint.Address.Uri.Host, endpoint.Address.Uri.Port))
                        .Distinct()
                        .ToList();
                }
                finally
                {
                    // Placed in finally so the discovery client is closed even when Find throws.
                    discoveryClient.Close();
                }
            });
        }

        public Task<Version> GetAppServerVersionAsync(AppServerConnectionInfo server)
        {
            return Task.Factory.StartNew(() =>
            {
                var uri = new Uri(string.Format("net.tcp://{0}:{1}/inFlow/Version", server.HostName, server.Port));
                var binding = new NetTcpBinding(SecurityMode.Transport);
                binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
                var factory = new ChannelFactory<IVersionService>(binding, new EndpointAddress(uri, EndpointIdentity.CreateDnsIdentity("inFlow App Server")));
                factory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.None;
                factory.Credentials.ServiceCertificate.Authentication.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
                try
                {
                    IVersionService channel = factory.CreateChannel();
                    // Begin followed at once by End makes a blocking call, so the task ends only
                    // when the server replies or the call fails.
                    return channel.EndFetch(channel.BeginFetch(null, null));
                }
                finally
                {
                    // Abort ends the factory and its channel at once, with no closing exchange,
                    // and it also runs when the call threw.
                    factory.Abort();
                }
            });
        }
    }
}
