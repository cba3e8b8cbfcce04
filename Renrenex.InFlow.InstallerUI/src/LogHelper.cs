/*
 * Collects installer diagnostics as text. The text starts with a header giving the OS version,
 * install option and setup operation, followed by the bundle's own log. The merged form also adds
 * filtered MSI log lines and a SQL Server setup summary. GenerateInstallerLog writes the merged
 * text to Installer.log in a Logs folder under common application data, GetInstallerLog reads that
 * file back, and GetUninstallLog returns a shorter text without writing anything. Each source is
 * read in its own try block, so a missing file only adds a note.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Renrenex.InFlow.InstallerUI
{
    public static class LogHelper
    {
        #region Private Fields

        /// <summary>
        /// Computed once when the type initialises: an "inFlow Inventory\Logs" subfolder of the
        /// machine-wide application data folder.
        /// </summary>
        private static string installLogFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "inFlow Inventory\\Logs");

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Overwrites any existing Installer.log with the MergeLogs text. Any exception that
        /// escapes, including one from the header lines of MergeLogs, is written to the engine log
        /// and not rethrown.
        /// </summary>
        public static void GenerateInstallerLog()
        {
            try
            {
                if (!Directory.Exists(installLogFolderPath))
                {
                    Directory.CreateDirectory(installLogFolderPath);
                }

                File.WriteAllText(Path.Combine(installLogFolderPath, "Installer.log"), MergeLogs());
            }

            catch
            {
                inFlowBootstrapperApplication.Instance.Engine.Log(LogLevel.Error, "Failed to create installer.log");
            }
        }

        /// <summary>
        /// Returns empty text when the Logs folder is missing. Returns null when reading fails, for
        /// example when the folder exists but Installer.log does not, so callers must handle both.
        /// </summary>
        public static string GetInstallerLog()
        {
            try
            {
                if (Directory.Exists(installLogFolderPath))
                {
                    return File.ReadAllText(Path.Combine(installLogFolderPath, "Installer.log"));
                }

                return string.Empty;
            }

            catch
            {
                inFlowBootstrapperApplication.Instance.Engine.Log(LogLevel.Error, "Failed to read installer.log");
            }

            return null;
        }

        /// <summary>
        /// Builds the same three header lines as MergeLogs plus the bundle log, with no MSI or SQL
        /// Server sections, and returns the text instead of writing a file.
        /// </summary>
        public static string GetUninstallLog()
        {
            var sb = new StringBuilder();
            bool isStandalone = inFlowBootstrapperApplication.Instance.InstallOption == InFlowInstallerService.InstallOption.StandaloneOrServer;

            sb.AppendLine(string.Format("OS Version: {0}", Environment.OSVersion.VersionString));
            sb.AppendLine(string.Format("Install Option: {0}", isStandalone ? "Standalone/Server" : "Client Only"));
            // Install shows as "Install" and Upgrade as "Update"; any other operation is labelled
            // "Uninstall".
            sb.AppendLine(string.Format("Setup Operation: {0}", inFlowBootstrapperApplication.Instance.SetupOperation == InFlowInstallerService.SetupOperation.Install ? "Install" : (inFlowBootstrapperApplication.Instance.SetupOperation == InFlowInstallerService.SetupOperation.Upgrade ? "Update" : "Uninstall")));

            try
            {
                // Read and display the bootstrapper log file for troubleshooting
                string bootstrapperLogPath = inFlowBootstrapperApplication.Instance.Engine.StringVariables["WixBundleLog"];
                sb.AppendLine("----------------------- inFlowInventory Bundle.log ----------------------- ");
                sb.AppendLine();

                // FileShare.ReadWrite lets the read succeed while another handle still has the log
                // open for writing.
                using (var sr = new StreamReader(File.Open(bootstrapperLogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    sb.AppendLine(sr.ReadToEnd());
                }
            }

            catch
            {
                // Any failure here, such as an unreadable bundle log, replaces the log body with
                // this note; the header lines stay.
                sb.AppendLine("Could not find inFlow Inventory installation log file.");
            }

            return sb.ToString();
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Builds the Installer.log text in sections after the header. Each section has its own
        /// catch, so a failed section adds a one-line note and the later sections still run.
        /// </summary>
        private static string MergeLogs()
        {
            var sb = new StringBuilder();
            bool isStandalone = inFlowBootstrapperApplication.Instance.InstallOption == InFlowInstallerService.InstallOption.StandaloneOrServer;

            sb.AppendLine(string.Format("OS Version: {0}", Environment.OSVersion.VersionString));
            sb.AppendLine(string.Format("Install Option: {0}", isStandalone ? "Standalone/Server" : "Client Only"));
            sb.AppendLine(string.Format("Setup Operation: {0}", inFlowBootstrapperApplication.Instance.SetupOperation == InFlowInstallerService.SetupOperation.Install ? "Install" : (inFlowBootstrapperApplication.Instance.SetupOperation == InFlowInstallerService.SetupOperation.Upgrade ? "Update" : "Uninstall")));

            try
            {
                // Read and display the bootstrapper log file for troubleshooting
                string bootstrapperLogPath = inFlowBootstrapperApplication.Instance.Engine.StringVariables["WixBundleLog"];

                sb.AppendLine("----------------------- inFlowInventory Bundle.log ----------------------- ");
                sb.AppendLine();

                using (var sr = new StreamReader(File.Open(bootstrapperLogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    sb.AppendLine(sr.ReadToEnd());
                }
            }

            catch
            {
                sb.AppendLine("Could not find inFlow Inventory installation log file.");
            }

            //Read Msi log
            try
            {
                sb.AppendLine("----------------------- inFlowSetup Msi.log ----------------------- ");
                sb.AppendLine();

                // MSI logs are found next to the bundle log by name. For a bundle log
                // D:\logs\Setup.log, the search is for Setup_?_inFlowSetup*.log in D:\logs. No
                // match leaves just the section header.
                string bootstrapperLogPath = inFlowBootstrapperApplication.Instance.Engine.StringVariables["WixBundleLog"];
                string folderPath = Path.GetDirectoryName(bootstrapperLogPath);
                string fileName = Path.GetFileNameWithoutExtension(bootstrapperLogPath);

                string[] logFiles = Directory.GetFiles(folderPath, fileName + "_?_inFlowSetup*.log");

                foreach (string fileDir in logFiles)
                {
                    using (var sr = new StreamReader(File.Open(fileDir, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();

                            // Only lines mentioning CAQuietExec, in any letter case, are kept from
                            // each MSI log.
                            if (line.Contains("CAQuietExec", StringComparison.InvariantCultureIgnoreCase))
                            {
                                sb.AppendLine(line);
                            }
                        }
                    }
                }
                                
            }
            catch
            {
                sb.AppendLine("Could not find inFlowSetup.msi log File");
            }
            
            try
            {
                sb.AppendLine("----------------------- SQL Server Summary.txt ----------------------- ");

                string programFilesDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                string msSqlSummaryDir = @"\Microsoft SQL Server\90\Setup Bootstrap\LOG";
                // The subpath starts with a backslash, so it is joined by concatenation;
                // Path.Combine would treat it as rooted and drop the Program Files part.
                string logDir = Path.Combine(programFilesDir + msSqlSummaryDir, "Summary.txt");

                // Read as UTF-16 (Encoding.Unicode). A missing folder or file throws and is caught
                // below.
                sb.AppendLine(File.ReadAllText(logDir, Encoding.Unicode));

            }
            catch
            {
                sb.AppendLine("Could not find Microsoft SQL Server installation Summary.txt file.");
            }

            return sb.ToString();
        }

        #endregion
    }
}
