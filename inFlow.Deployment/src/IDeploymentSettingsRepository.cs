/*
 * Exposes read-only deployment settings: paths to external tools, working directories, the install
 * location and the target database environment.
 */
namespace inFlow.Deployment
{
    public interface IDeploymentSettingsRepository
    {
        string SqlCmdPath { get; }
        string SqlLocalDbPath { get; }
        string LaunchUtilPath { get; }
        string ProgramDataDir { get; }
        string BackupDir { get; }
        string LogsDir { get; }
        string TempDir { get; }
        string InstallDir { get; }
        DatabaseEnvironment DatabaseEnvironment { get; }
        bool IsLocalDB { get; }
    }
}
