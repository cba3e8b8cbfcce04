/*
 * Runs SQL through the SqlCmd tool in the install folder, launched via LaunchUtil against the
 * configured host and instance. ExecuteScalar reads its answer from a "Result: " line of the
 * output, while ExecuteNonQuery reads no output. Neither checks the exit code.
 */
using System.Diagnostics.CodeAnalysis;

namespace inFlow.Deployment
{
    public class SqlCmdUtility
    {
        private IDatabaseSettingsRepository DatabaseSettings { get; }
        private IDeploymentSettingsRepository DeploymentSettings { get; }

        public SqlCmdUtility(IDatabaseSettingsRepository databaseSettings, IDeploymentSettingsRepository deploymentSettings)
        {
            DatabaseSettings = databaseSettings;
            DeploymentSettings = deploymentSettings;
        }

        private const string ResultPrefix = "Result: ";

        public string ExecuteScalar(string query)
        {
            return ExecuteScalar(query, DatabaseSettings.DatabaseName);
        }

        public string ExecuteScalar(string query, string database)
        {
            string result = null;

            // LaunchUtil receives the SqlCmd path and the whole option text as two quoted
            // arguments. Example: host ".", server "INFLOWSQL", database "inFlow" and query SELECT
            // 1 give -I "-S.\INFLOWSQL" "-dinFlow" -R "-QSELECT 1", whose quotes QuoteArguments
            // then escapes. A null database leaves the slot empty, so no -d option is passed.
            ProcessLauncher.Launch(DeploymentSettings.LaunchUtilPath,
                s =>
                {
                    // Every matching line overwrites result, so the last one wins; with none, null
                    // is returned.
                    if (s != null && s.StartsWith(ResultPrefix))
                        result = s.Substring(ResultPrefix.Length);
                },
                null,
                null,
                null,
                ArgumentsHelper.QuoteArguments(DeploymentSettings.SqlCmdPath,
                    string.Format("-I \"-S{0}\\{1}\" {2} -R \"-Q{3}\"",
                        DatabaseSettings.DatabaseHostName,
                        DatabaseSettings.Server,
                        database == null ? null : string.Format("\"-d{0}\"", database),
                        query.Replace("\"", "\"\"")))
                );

            return result;
        }

        public void ExecuteNonQuery(string query)
        {
            ExecuteNonQuery(query, DatabaseSettings.DatabaseName);
        }

        public void ExecuteNonQuery(string query, string database)
        {
            // Passing no callbacks means no redirection, so the tool's output is never read.
            ProcessLauncher.Launch(DeploymentSettings.LaunchUtilPath,
                null,
                null,
                null,
                null,
                ArgumentsHelper.QuoteArguments(DeploymentSettings.SqlCmdPath,
                    string.Format("-I \"-S{0}\\{1}\" {2} \"-Q{3}\"",
                        DatabaseSettings.DatabaseHostName,
                        DatabaseSettings.Server,
                        database == null ? null : string.Format("\"-d{0}\"", database),
                        query.Replace("\"", "\"\"")))
                );
        }
    }
}
