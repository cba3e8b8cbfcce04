/*
 * Builds a SQL Server connection string from host, instance, database and attach-file settings,
 * always using Windows integrated security.
 */
using System.Data.SqlClient;

namespace inFlow.Deployment
{
    public static class DatabaseSettingsHelper
    {
        internal static string ConnectionStringHelper(IBasicDatabaseSettingsRepository repo)
        {
            // Example: host "." and server "INFLOWSQL" give the data source .\INFLOWSQL, while an
            // empty server gives just the host. ConnectTimeout is in seconds.
            var builder = new SqlConnectionStringBuilder
            {
                ConnectTimeout = 600,
                DataSource = string.IsNullOrEmpty(repo.Server)
                    ? repo.DatabaseHostName
                    : $@"{repo.DatabaseHostName}\{repo.Server}",
                IntegratedSecurity = true // This has to be true in order to use AttachDBFilename
            };

            // An empty database name or attach file leaves that keyword out of the string
            // entirely.
            if (!string.IsNullOrEmpty(repo.DatabaseName))
            {
                builder.InitialCatalog = repo.DatabaseName;
            }

            if (!string.IsNullOrEmpty(repo.AttachDbFilename))
            {
                builder.AttachDBFilename = repo.AttachDbFilename;
            }

            return builder.ConnectionString;
        }
    }
}
