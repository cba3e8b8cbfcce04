/*
 * The WCF contract of the backup service. Backup and restore use the Begin/End asynchronous
 * pattern, in which each End method pairs with its Begin by name. GetBackupFileName is a plain
 * request/reply call.
 */
using System;
using System.ServiceModel;

namespace inFlow.Deployment
{
    [ServiceContract]
    public interface IBackupRestoreService
    {
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginBackup(BackupRequest request, AsyncCallback callback, object state);
        BackupResponse EndBackup(IAsyncResult result);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginRestore(RestoreRequest request, AsyncCallback callback, object state);
        void EndRestore(IAsyncResult result);

        [OperationContract]
        string GetBackupFileName();
    }
}
