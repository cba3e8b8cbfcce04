using System.Threading.Tasks;
using inFlow.Deployment;
using Renrenex.InFlow.InstallerUI.InFlowInstallerService;

namespace Renrenex.InFlow.InstallerUI
{
    /// <summary>
    /// Holds the backup choices that an uninstall hands to the engine.
    /// </summary>
    public class BackupManager
    {
        private const string DefaultBackupFileName = "inflow.ifz";

        private InstallerContext _context { get { return Locator.Get<InstallerContext>(); } }

        public string BackupFilePath { get; set; }
        public string BackupFileName { get; set; }
        public bool DoBackupBeforeUninstall { get; set; }

        /// <summary>
        /// Asks the app server on this machine for the backup's name. A backup is proposed only
        /// when the install isn't client-only and the server answered.
        /// </summary>
        public Task InitializeAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                BackupFilePath = new DeploymentSettingsRepository().BackupDir;
                BackupFileName = DefaultBackupFileName;
                DoBackupBeforeUninstall = false;

                try
                {
                    BackupFileName = new BackupClient().GetBackupFileName().Result;
                    DoBackupBeforeUninstall = _context.InstallOption != InstallOption.ClientOnly;
                }
                catch
                {
                    // No server answered: the default name stays and no backup is proposed.
                }
            });
        }
    }
}
