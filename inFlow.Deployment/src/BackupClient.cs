/*
 * Asks the app server's backup service over net.tcp for a backup and writes the streamed result to
 * a local file. The endpoint URI is built once from the machine name, a port read from the
 * registry and the profile name. The constructor sets up one ChannelFactory. Each call opens its
 * own channel from it and closes it afterwards, or aborts it when the backup request fails. Both
 * public methods run their blocking work on a pool thread and hand back a Task.
 */
using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Threading.Tasks;

namespace inFlow.Deployment
{
    public class BackupClient
    {
        private static readonly string DefaultProfileName = "inFlow";
        /// <summary>
        /// Evaluated once at type initialization, so host and port stay fixed for the process
        /// lifetime and later registry changes to the port are not seen.
        /// </summary>
        private static readonly string BackupRestoreServiceUri =
            string.Format("net.tcp://{0}:{1}/{2}/BackupRestore", Dns.GetHostName(), GetAppServerPort(), DefaultProfileName);

        private readonly ChannelFactory<IBackupRestoreService> _channelFactory;

        /// <summary>
        /// A 10 MiB copy buffer, used when writing the downloaded backup to disk.
        /// </summary>
        private const int BufferSize = 10485760;

        public BackupClient()
        {
            NetTcpBinding nettcpBinding = new NetTcpBinding(SecurityMode.Transport);
            nettcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            // Streamed transfer lets the backup body arrive as a Stream instead of being buffered
            // whole. The 1 TiB message limit and the one-day timeouts leave room for large, slow
            // backups.
            nettcpBinding.TransferMode = TransferMode.Streamed;
            nettcpBinding.PortSharingEnabled = true;
            nettcpBinding.MaxReceivedMessageSize = 1099511627776;
            nettcpBinding.SendTimeout = TimeSpan.FromDays(1);
            nettcpBinding.ReceiveTimeout = TimeSpan.FromDays(1);

            _channelFactory = new ChannelFactory<IBackupRestoreService>(
                nettcpBinding,
                new EndpointAddress(
                    new Uri(BackupRestoreServiceUri),
                    new DnsEndpointIdentity("inFlow App Server")));

            _channelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode =
                System.ServiceModel.Security.X509CertificateValidationMode.None;
        }

        private static int GetAppServerPort()
        {
            // The current user's Port value wins over the machine-wide one. A non-numeric value
            // makes int.Parse throw, which surfaces as a type initialization failure of
            // BackupClient.
            string portValue = InFlowRegistryHelper.GetCurrentUserValue("Port", null) ?? InFlowRegistryHelper.GetLocalMachineValue("Port", null);
            if (!string.IsNullOrEmpty(portValue))
            {
                return int.Parse(portValue);
            }
            return AppServerConnectionInfo.DefaultAppServerPortStarting36;
        }

        public Task<BackupReturnCode> BackupAsync(string backupFilePath, BackupOptions options)
        {
            return Task.Factory.StartNew(() =>
            {
                // Any failure to create the target folder is reported as UnauthorizedException,
                // whatever its cause.
                if (!EnsureDirectoryExists(backupFilePath))
                    return BackupReturnCode.UnauthorizedException;

                BackupRequest request = new BackupRequest { BackupOptions = options };

                IBackupRestoreService channel = _channelFactory.CreateChannel();
                BackupResponse response;
                try
                {
                    // Blocks this pool thread until EndBackup returns. A fault arrives wrapped in
                    // an AggregateException; the channel is then aborted rather than closed and
                    // the exception is rethrown, so the returned task faults.
                    response = Task<BackupResponse>.Factory.FromAsync(
                        (callback, state) => channel.BeginBackup(request, callback, state),
                        result => channel.EndBackup(result),
                        null).Result;
                }
                catch
                {
                    ((ICommunicationObject)channel).Abort();
                    throw;
                }

                // Only a Success response carries a stream worth saving; any other code is
                // returned without creating the file.
                if (response.ReturnCode == BackupReturnCode.Success)
                {
                    try
                    {
                        using (response.BackupStream)
                        using (var fileStream = File.Create(backupFilePath))
                        {
                            response.BackupStream.CopyTo(fileStream, BufferSize);
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Access being denied while creating or writing the file becomes an
                        // UnauthorizedException code, and the channel is still closed first.
                        TryCloseChannel((ICommunicationObject)channel);
                        return BackupReturnCode.UnauthorizedException;
                    }
                }

                TryCloseChannel((ICommunicationObject)channel);

                return response.ReturnCode;
            });
        }

        public Task<string> GetBackupFileName()
        {
            return Task.Factory.StartNew(() =>
            {
                // Uses a fresh channel for this call, as BackupAsync does.
                IBackupRestoreService channel = _channelFactory.CreateChannel();
                string backupFileName = channel.GetBackupFileName();
                TryCloseChannel((ICommunicationObject)channel);
                return backupFileName;
            });
        }

        private bool EnsureDirectoryExists(string filePath)
        {
            try
            {
                // FileInfo rejects malformed paths, and a root path has no parent Directory. Both,
                // like any other exception, make this return false.
                Directory.CreateDirectory(new FileInfo(filePath).Directory.FullName);
                return true;
            }
            catch { }
            return false;
        }

        private void TryCloseChannel(ICommunicationObject channel)
        {
            try
            {
                // Exceptions from Close are swallowed so that closing never replaces the result
                // already obtained.
                channel.Close();
            }
            catch { }
        }
    }
}
