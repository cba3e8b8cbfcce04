/*
 * Shared paths and defaults: the install folder of the running app domain, the machine-wide data
 * folder under CommonApplicationData, files and folders beneath it, the software version and the
 * local REST API address. The static constructor sets both base folders before any member is used.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace inFlow.Deployment
{
    public class InFlowConstants
    {
        private static string _InstalledDirectory;

        public static string InstalledDirectory
        {
            get
            {
                // Appends the trailing backslash to the stored field itself, so it happens once
                // and later reads return the same value.
                if (!_InstalledDirectory.EndsWith(@"\")) _InstalledDirectory += @"\";
                return _InstalledDirectory;
            }
        }

        private const string ApplicationName = InFlowRegistryHelper.ApplicationName;
        private static readonly string _AppDataDirectory;
        /// <summary>
        /// Contains the user application directory, which is where we store Logs, file cache, other user
        /// settings, etc.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                // Checked on every access, and reached by every path property below. Reading any
                // of them therefore creates the data folder, but not subfolders such as Logs.
                if (!Directory.Exists(_AppDataDirectory)) Directory.CreateDirectory(_AppDataDirectory);
                return _AppDataDirectory;
            }
        }

        public static string LogsDirectory => Path.Combine(AppDataDirectory, "Logs");
        public static string AutomationLogsDirectory => Path.Combine(LogsDirectory, "Automation");

        /// <summary>
        /// This is where the REST API config file lives
        /// </summary>
        public static string RestApiConfigFilePath => Path.Combine(AppDataDirectory, "restApiConfig.json");

        /// <summary>
        /// This is where the Automation Server config file lives
        /// </summary>
        public static string AutomationConfigFilePath => Path.Combine(AppDataDirectory, "automationConfig.json");

        public static string AutomationEncryptedConfigFilePath => Path.Combine(AppDataDirectory, "automationConfig.secured");

        public static string SuspendAutomationServerLockFilePath => Path.Combine(AppDataDirectory, "suspendme.lock");

        public static string ResetAutomationServerLockFilePath => Path.Combine(AppDataDirectory, "resetAutomationServer.lock");

        public static Version SoftwareVersion = new Version("3.6.1.0");

        public static Uri LocalRestApiUri(int? port)
        {
            // A null port falls back to DefaultRestApiPort, 5702.
            return new Uri(string.Format("http://localhost:{0}/api/", port ?? DefaultRestApiPort));
        }

        public const string BackupMetadataFileName = "backupInfo.json";

        public const int DefaultRestApiPort = 5702;

        static InFlowConstants()
        {
            // default to this app domain base dir
            _InstalledDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // ApplicationName is the registry helper's constant, so this folder shares its name
            // with the registry key.
            _AppDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationName);
        }
    }
}
