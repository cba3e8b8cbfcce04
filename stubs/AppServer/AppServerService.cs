// Stand-in for the app server's services: its version, and backups of its database file.
using System;
using System.IO;
using System.IO.Compression;
using System.ServiceModel;
using System.Threading.Tasks;
using inFlow.Deployment;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AppServerService : IVersionService, IBackupRestoreService
    {
        private readonly Version _version;
        private readonly string _databaseFile;

        public AppServerService(Version version, string databaseFile)
        {
            _version = version;
            _databaseFile = databaseFile;
        }

        public Version Fetch()
        {
            return _version;
        }

        /// <summary>
        /// The name of the next backup: the database's name and the time.
        /// </summary>
        public string GetBackupFileName()
        {
            return string.Format("{0}_{1:yyyy-MM-dd_HHmmss}.ifz", Path.GetFileNameWithoutExtension(_databaseFile), DateTime.Now);
        }

        public IAsyncResult BeginBackup(BackupRequest request, AsyncCallback callback, object state)
        {
            var task = Task.Factory.StartNew(_ => Backup(request.BackupOptions ?? new BackupOptions()), state);
            if (callback != null)
            {
                task.ContinueWith(t => callback(t));
            }
            return task;
        }

        public BackupResponse EndBackup(IAsyncResult result)
        {
            return ((Task<BackupResponse>)result).Result;
        }

        private BackupResponse Backup(BackupOptions options)
        {
            byte[] database;
            try
            {
                database = File.ReadAllBytes(_databaseFile);
            }
            catch (UnauthorizedAccessException)
            {
                return new BackupResponse { ReturnCode = BackupReturnCode.NoBackupAccess, BackupStream = new MemoryStream() };
            }
            catch (IOException)
            {
                return new BackupResponse { ReturnCode = BackupReturnCode.IOException, BackupStream = new MemoryStream() };
            }

            var backup = new MemoryStream();
            if (options.Compress)
            {
                using (var compressor = new GZipStream(backup, CompressionMode.Compress, true))
                {
                    compressor.Write(database, 0, database.Length);
                }
            }
            else
            {
                backup.Write(database, 0, database.Length);
            }
            backup.Position = 0;

            return new BackupResponse { ReturnCode = BackupReturnCode.Success, BackupFileName = GetBackupFileName(), BackupStream = backup };
        }

        public IAsyncResult BeginRestore(RestoreRequest request, AsyncCallback callback, object state)
        {
            throw new NotSupportedException("The installer does not restore.");
        }

        public void EndRestore(IAsyncResult result)
        {
            throw new NotSupportedException("The installer does not restore.");
        }
    }
}
