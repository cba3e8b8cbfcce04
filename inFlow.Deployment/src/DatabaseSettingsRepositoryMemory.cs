/*
 * Database settings held in memory and fixed at construction, using the same fallback values that
 * the registry-backed repository uses for missing keys.
 */
namespace inFlow.Deployment
{
    public class DatabaseSettingsRepositoryMemory : IDatabaseSettingsRepository, IBasicDatabaseSettingsRepository
    {
        /// <summary>
        /// Only null triggers a default; an empty string is kept, and an empty server then makes
        /// ConnectionString use the host alone. Timeouts default to the registry class's constants
        /// directly, not to the configuration-file values that class reads.
        /// </summary>
        public DatabaseSettingsRepositoryMemory(string databaseProfile = null, string databaseHostName = null, string server = null, string databaseName = null, string databaseUserName = null, string sqlPassword = null, string customConnectionString = null, bool useIntegratedSecurity = false, int? bulkConnectionTimeout = null, int? backupConnectionTimeout = null, string attachDbFilename = null)
        {
            DatabaseProfile = databaseProfile ?? "inFlow";
            DatabaseHostName = databaseHostName ?? ".";
            Server = server ?? "INFLOWSQL";
            DatabaseName = databaseName ?? "inFlow";
            DatabaseUserName = databaseUserName ?? "sa";
            SqlPassword = sqlPassword ?? "<sql-password>";
            CustomConnectionString = customConnectionString;
            UseIntegratedSecurity = useIntegratedSecurity;
            BulkConnectionTimeout = bulkConnectionTimeout ?? DatabaseSettingsRepositoryRegistry.DefaultBulkConnectionTimeout;
            BackupConnectionTimeout = backupConnectionTimeout ?? DatabaseSettingsRepositoryRegistry.DefaultBackupConnectionTimeout;
            AttachDbFilename = attachDbFilename;
        }

        public string DatabaseProfile { get; }
        public string DatabaseHostName { get; }
        public string Server { get; }
        public string DatabaseName { get; }
        public string AttachDbFilename { get; }
        public string DatabaseUserName { get; }
        public string SqlPassword { get; }
        public string CustomConnectionString { get; }
        public bool UseIntegratedSecurity { get; }
        public int BackupConnectionTimeout { get; }
        public int BulkConnectionTimeout { get; }
        /// <summary>
        /// Built only from host, server, database and attach file. User name, password, custom
        /// string and UseIntegratedSecurity don't affect it.
        /// </summary>
        public string ConnectionString => DatabaseSettingsHelper.ConnectionStringHelper(this);
    }
}
