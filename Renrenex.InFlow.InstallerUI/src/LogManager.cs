/*
 * Builds and reads back a plain-text installer log. GenerateInstallerLog writes the text from
 * MergeLogs to Installer.log under the common application data folder. MergeLogs joins a header
 * giving the OS, install option and setup operation, the bundle log named by the engine's
 * WixBundleLog variable, the CAQuietExec lines from matching MSI logs, and a SQL Server setup
 * summary. Context and bootstrapper are fetched from Locator on each access. GetInstallerLog reads
 * back what GenerateInstallerLog wrote, and GetUninstallLog builds the header and bundle log in
 * memory only.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Renrenex.InFlow.InstallerUI.ViewModels;
using Renrenex.InFlow.InstallerUI.InFlowInstallerService;

namespace Renrenex.InFlow.InstallerUI
{
    class LogManager
    {
        /// <summary>
        /// Shared by the writer and the reader, so GenerateInstallerLog and GetInstallerLog use the
        /// same folder.
        /// </summary>
        static string InstallLogFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "inFlow Inventory\\Logs");

        InstallerContext _context { get { return Locator.Get<InstallerContext>(); } }
        inFlowBootstrapperApplication _bootstrapper { get { return Locator.Get<inFlowBootstrapperApplication>(); } }

        /// <summary>
        /// Any failure while creating the folder or writing the file is reported through the engine
        /// log instead of being thrown, so the caller continues either way.
        /// </summary>
        public void GenerateInstallerLog()
        {
            try
            {
                if (!Directory.Exists(InstallLogFolderPath))
                {
                    Directory.CreateDirectory(InstallLogFolderPath);
                }

                File.WriteAllText(Path.Combine(InstallLogFolderPath, "Installer.log"), MergeLogs());
            }
            catch
            {
                _bootstrapper.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Failed to create installer.log");
            }
        }

        /// <summary>
        /// Each section has its own try block, so a missing or unreadable source adds a one-line
        /// notice and the remaining sections still run.
        /// </summary>
        private string MergeLogs()
        {
            StringBuilder installerLog = new StringBuilder();
            bool isServer = _context.InstallOption == InstallOption.StandaloneOrServer;
            installerLog.AppendLine(String.Format("OS Version: {0}", Environment.OSVersion.VersionString));
            installerLog.AppendLine(String.Format("Install Option: {0}", isServer ? "Standalone/Server" : "Client Only"));
            // Any operation other than Install or Upgrade is reported as Uninstall.
            installerLog.AppendLine(String.Format("Setup Operation: {0}", _context.SetupOperation == SetupOperation.Install ? "Install" : _context.SetupOperation == SetupOperation.Upgrade ? "Update" : "Uninstall"));

            try
            {
                string bundlelog = _bootstrapper.Engine.StringVariables["WixBundleLog"];
                installerLog.AppendLine(@"----------------------- inFlowInventory Bundle.log ----------------------- ");
                installerLog.AppendLine();
                // FileShare.ReadWrite allows reading the bundle log while the engine still has it
                // open for writing.
                using (var sr = new StreamReader(File.Open(bundlelog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    installerLog.AppendLine(sr.ReadToEnd());
                }
            }
            catch
            {
                installerLog.AppendLine("Could not find inFlow Inventory installation log file.");
            }

            try
            {
                installerLog.AppendLine(@"----------------------- inFlowSetup Msi.log ----------------------- ");
                installerLog.AppendLine();
                var directoryOfBundlelog = Path.GetDirectoryName(_bootstrapper.Engine.StringVariables["WixBundleLog"]);
                var baseFileNamebundlelog = Path.GetFileNameWithoutExtension(_bootstrapper.Engine.StringVariables["WixBundleLog"]);
                // The ? wildcard matches exactly one character. With a bundle log of
                // C:\Temp\Setup.log, this searches C:\Temp for names such as
                // Setup_0_inFlowSetup_1.log. A missing variable or folder throws and lands in the
                // catch below.
                var logFiles = Directory.GetFiles(directoryOfBundlelog, baseFileNamebundlelog + "_?_inFlowSetup*.log");
                foreach (var msiLog in logFiles)
                {
                    using (var sr = new StreamReader(File.Open(msiLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        while (!sr.EndOfStream)
                        {
                            var line = sr.ReadLine();
                            // From each MSI log, only lines that mention CAQuietExec are kept,
                            // matched without regard to case.
                            if (line.Contains(@"CAQuietExec", StringComparison.InvariantCultureIgnoreCase))
                            {
                                installerLog.AppendLine(line);
                            }
                        }
                    }
                }
            }
            catch
            {
                installerLog.AppendLine("Could not find inFlowSetup.msi log File");
            }

            try
            {
                installerLog.AppendLine(@"----------------------- SQL Server Summary.txt ----------------------- ");
                // Summary.txt is read as UTF-16 (Encoding.Unicode) from a fixed path under Program
                // Files.
                installerLog.AppendLine(File.ReadAllText(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + @"\Microsoft SQL Server\90\Setup Bootstrap\LOG", "Summary.txt"), System.Text.Encoding.Unicode));
            }
            catch
            {
                installerLog.AppendLine("Could not find Microsoft SQL Server installation Summary.txt file.");
            }

            return installerLog.ToString();
        }

        /// <summary>
        /// Has three outcomes: the file text; an empty string when the log folder does not exist;
        /// or null after a logged error, for example when the folder exists but Installer.log does
        /// not.
        /// </summary>
        public string GetInstallerLog()
        {
            try
            {
                if (Directory.Exists(InstallLogFolderPath))
                {
                    return File.ReadAllText(Path.Combine(InstallLogFolderPath, "Installer.log"));
                }
                return string.Empty;
            }
            catch
            {
                _bootstrapper.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Failed to read installer.log");
            }

            return null;
        }

        /// <summary>
        /// Repeats the header and bundle-log section of MergeLogs but writes nothing to disk and
        /// skips the MSI and SQL Server sections.
        /// </summary>
        public string GetUninstallLog()
        {
            StringBuilder log = new StringBuilder();
            bool isServer = _context.InstallOption == InstallOption.StandaloneOrServer;
            log.AppendLine(String.Format("OS Version: {0}", Environment.OSVersion.VersionString));
            log.AppendLine(String.Format("Install Option: {0}", isServer ? "Standalone/Server" : "Client Only"));
            log.AppendLine(String.Format("Setup Operation: {0}", _context.SetupOperation == SetupOperation.Install ? "Install" : _context.SetupOperation == SetupOperation.Upgrade ? "Update" : "Uninstall"));

            try
            {
                string bundlelog = _bootstrapper.Engine.StringVariables["WixBundleLog"];
                log.AppendLine(@"----------------------- inFlowInventory Bundle.log ----------------------- ");
                log.AppendLine();
                using (var sr = new StreamReader(File.Open(bundlelog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    log.AppendLine(sr.ReadToEnd());
                }
            }
            catch
            {
                log.AppendLine("Could not find inFlow Inventory installation log file.");
            }

            return log.ToString();
        }
    }
}
