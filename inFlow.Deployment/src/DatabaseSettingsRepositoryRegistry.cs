/*
 * Database settings read from the local-machine registry key of one database profile, with fixed
 * fallbacks when a value is missing. Every string property reads the registry again on each
 * access, so changes show up without a new instance. The two timeouts come from the configuration
 * file and are read once per instance.
 */
using System;

namespace inFlow.Deployment
{
    public class DatabaseSettingsRepositoryRegistry : IDatabaseSettingsRepository, IBasicDatabaseSettingsRepository
    {
        /// <summary>
        /// Value names under the profile key Software\inFlow Inventory\{profile}.
        /// </summary>
        private const string DatabaseHostNameKey = "Hostname";
        private const string SqlPasswordKey = "SQLPwd";
        private const string ServerKey = "Server";
        private const string DatabaseKey = "Database";
        private const string DatabaseUserKey = "DatabaseUser";
        private const string CustomConnectionStringKey = "CustomConnectionString";
        private const string UseIntegratedSecurityKey = "UseIntegratedSecurity";

        public const int DefaultBulkConnectionTimeout = 300;
        public const int DefaultBackupConnectionTimeout = 1800;

        public string DatabaseProfile { get; }
        /// <summary>
        /// Lazy defers the configuration read until first use and then keeps the value. A missing
        /// or non-integer setting gives 300 or 1800.
        /// </summary>
        private readonly Lazy<int> _bulkConnectionTimeout = new Lazy<int>(() => ConfigurationFileHelper.Read("BulkConnectionTimeout", DefaultBulkConnectionTimeout));
        private readonly Lazy<int> _backupConnectionTimeout = new Lazy<int>(() => ConfigurationFileHelper.Read("BackupConnectionTimeout", DefaultBackupConnectionTimeout));

        public DatabaseSettingsRepositoryRegistry(string databaseProfile)
        {
            DatabaseProfile = databaseProfile;
        }

        public string DatabaseHostName => InFlowRegistryHelper.GetLocalMachineWithDatabaseProfileValue(DatabaseProfile, DatabaseHostNameKey, ".");
        public string Server => InFlowRegistryHelper.GetLocalMachineWithDatabaseProfileValue(DatabaseProfile, ServerKey, "INFLOWSQL");
        public string DatabaseName => InFlowRegistryHelper.GetLocalMachineWithDatabaseProfileValue(DatabaseProfile, DatabaseKey, "inFlow");
        /// <summary>
        /// The attach file and integrated security are fixed here, whatever the registry contains.
        /// </summary>
        public string AttachDbFilename => null;
        public string DatabaseUserName => InFlowRegistryHelper.GetLocalMachineWithDatabaseProfileValue(DatabaseProfile, DatabaseUserKey, "sa");
        public string SqlPassword => InFlowRegistryHelper.GetLocalMachineWithDatabaseProfileValue(DatabaseProfile, SqlPasswordKey, "<sql-password>");
        public string CustomConnectionString => InFlowRegistryHelper.GetLocalMachineWithDatabaseProfileValue(DatabaseProfile, CustomConnectionStringKey, null);
        public int BulkConnectionTimeout => _bulkConnectionTimeout.Value;
        public int BackupConnectionTimeout => _backupConnectionTimeout.Value;
        public bool UseIntegratedSecurity => true;

        /// <summary>
        /// Each read of this triggers registry reads for host, server and database.
        /// </summary>
        public string ConnectionString => DatabaseSettingsHelper.ConnectionStringHelper(this);        
    }
}
