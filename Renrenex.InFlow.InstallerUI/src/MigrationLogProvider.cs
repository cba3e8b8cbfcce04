/*
 * Finds the newest UpgradeLog*.txt under the backup folder in common application data, searching
 * all subfolders and ordering by last write time. A found path is cached and returned on later
 * calls without another search.
 */
using System;
using System.IO;
using System.Linq;

namespace Renrenex.InFlow.InstallerUI
{
    internal static class MigrationLogProvider
    {
        private static string MigrationFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "inFlow Inventory\\Backup");
        private static string _migrationLogPath;

        public static string GetMigrationLogPath()
        {
            if (_migrationLogPath == null && Directory.Exists(MigrationFolderPath))
            {
                var latestLogFile = Directory.EnumerateFiles(MigrationFolderPath, "UpgradeLog*.txt", SearchOption.AllDirectories)
                                           .Select(x => new FileInfo(x))
                                           .OrderByDescending(x => x.LastWriteTime)
                                           .FirstOrDefault();

                // An empty newest file is not cached; the method returns null and searches again
                // on the next call, and older files are not tried.
                if (latestLogFile != null && File.ReadLines(latestLogFile.FullName).Any())
                {
                    _migrationLogPath = latestLogFile.FullName;
                }
            }

            return _migrationLogPath;
        }
    }
}
