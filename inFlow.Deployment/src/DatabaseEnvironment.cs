/*
 * SQL Server flavours. DeploymentSettingsRepository parses these names from the registry, so
 * renaming one changes what parses.
 */
namespace inFlow.Deployment
{
    public enum DatabaseEnvironment
    {
        Sql2005,
        Sql2008,
        Sql2014,
        LocalDB
    }
}
