/*
 * Holds the flags sent to the backup service that choose what a backup contains. A new instance
 * turns on compression, metadata, automation config and REST API settings, but not automation
 * security settings.
 */
namespace inFlow.Deployment
{
    public class BackupOptions
    {
        public bool Compress { get; set; }
        public bool AddMetaData { get; set; }

        public bool BackupAutomationConfig { get; set; }

        public bool BackupAutomationSecuritySettings { get; set; }

        public bool BackupRestApiSettings { get; set; }

        public BackupOptions()
        {
            Compress = true;
            AddMetaData = true;
            BackupAutomationConfig = true;
            BackupAutomationSecuritySettings = false;
            BackupRestApiSettings = true;
        }
    }
}
