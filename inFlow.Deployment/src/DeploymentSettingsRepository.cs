/*
 * Resolves install and data locations. Tool paths come from the registry's InstallDir value, and
 * data folders from the common application data folder. Every property is recomputed on each read,
 * and nothing here creates the folders.
 */
using System;
using System.IO;

namespace inFlow.Deployment
{
    public class DeploymentSettingsRepository : IDeploymentSettingsRepository
    {
        private static readonly string DefaultInstallDir = string.Format(@"C:\Program Files\{0}", InFlowRegistryHelper.ApplicationName);
        
        private const string BackupDirName = "Backup";
        private const string LogsDirName = "Logs";
        private const string TempDirName = "Temp";

        private const string InstallDirKey = "InstallDir";
        private const string DatabaseEnvironmentKey = "DatabaseEnvironment";
        
        public string SqlCmdPath => Path.Combine(InstallDir, "SqlCmd.exe");
        public string SqlLocalDbPath => Path.Combine(InstallDir, "SqlLocalDb.exe");
        public string LaunchUtilPath => Path.Combine(InstallDir, "LaunchUtil.exe");
        public DatabaseEnvironment DatabaseEnvironment
        {
            get
            {
                DatabaseEnvironment databaseEnvironment;
                // A missing value reads as "Sql2005", and text that is not an enum name falls back
                // to Sql2005. Enum.TryParse also accepts numbers, so "3" gives LocalDB.
                return !Enum.TryParse(InFlowRegistryHelper.GetLocalMachineValue(DatabaseEnvironmentKey, DatabaseEnvironment.Sql2005.ToString()), out databaseEnvironment) ? DatabaseEnvironment.Sql2005 : databaseEnvironment;
            }
        }
        public bool IsLocalDB => DatabaseEnvironment == DatabaseEnvironment.LocalDB;
        /// <summary>
        /// Resolves to an inFlow Inventory folder under CommonApplicationData, with Backup, Logs
        /// and Temp beneath it.
        /// </summary>
        public string ProgramDataDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), InFlowRegistryHelper.ApplicationName);
        public string BackupDir => Path.Combine(ProgramDataDir, BackupDirName);
        public string LogsDir => Path.Combine(ProgramDataDir, LogsDirName);
        public string TempDir => Path.Combine(ProgramDataDir, TempDirName);
        /// <summary>
        /// Read from the machine-wide key, falling back to Program Files\inFlow Inventory on drive
        /// C.
        /// </summary>
        public string InstallDir => InFlowRegistryHelper.GetLocalMachineValue(InstallDirKey, DefaultInstallDir);
    }
}
