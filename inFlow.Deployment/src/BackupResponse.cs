/*
 * The message contract returned by a backup call: the return code and file name travel as headers
 * and the backup data as the streamed body. CleanupAction has no message attribute, so it is not
 * transmitted and only runs locally on Dispose.
 */
using System;
using System.IO;
using System.ServiceModel;

namespace inFlow.Deployment
{
    [MessageContract]
    public class BackupResponse : IDisposable
    {
        public Action CleanupAction { get; set; }

        [MessageHeader]
        public BackupReturnCode ReturnCode { get; set; }

        [MessageHeader]
        public string BackupFileName { get; set; }

        [MessageBodyMember]
        public Stream BackupStream { get; set; }

        public void Dispose()
        {
            if (BackupStream != null)
            {
                BackupStream.Dispose();
                // Nulling the stream stops a repeated Dispose from disposing it again, but
                // CleanupAction runs on every call.
                BackupStream = null;
            }

            if (CleanupAction != null)
            {
                CleanupAction();
            }
        }
    }
}
