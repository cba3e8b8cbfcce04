/*
 * The phases of a setup run, from not started to finished.
 */
namespace Renrenex.InFlow.InstallerUI
{
    public enum InstallState
    {
        NotStarted,
        Downloading,
        Elevating,
        Executing,
        RollingBack,
        Finished
    }
}
