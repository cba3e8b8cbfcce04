/*
 * A message contract whose body carries the BackupOptions for a backup call.
 */
using System.ServiceModel;

namespace inFlow.Deployment
{
    [MessageContract]
    public class BackupRequest
    {
        [MessageBodyMember]
        public BackupOptions BackupOptions { get; set; }
    }
}
