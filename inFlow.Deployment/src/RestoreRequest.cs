/*
 * The message contract for a restore call. The options travel as a header because a streamed body
 * holds only the backup stream. Dispose releases that stream once.
 */
using System;
using System.IO;
using System.ServiceModel;

namespace inFlow.Deployment
{
    [MessageContract]
    public class RestoreRequest : IDisposable
    {
        [MessageHeader]
        public BackupOptions BackupOptions { get; set; }

        [MessageBodyMember]
        public Stream BackupStream { get; set; }

        public void Dispose()
        {
            if (BackupStream != null)
            {
                BackupStream.Dispose();
                BackupStream = null;
            }
        }
    }
}
