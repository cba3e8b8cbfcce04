/*
 * An immutable holder of the four values needed to build a SQL Server connection string.
 * ConnectionString is rebuilt by DatabaseSettingsHelper on every read from the values passed in,
 * nulls included.
 */
namespace inFlow.Deployment
{
    public class BasicDatabaseSettingsRepository : IBasicDatabaseSettingsRepository
    {
        public BasicDatabaseSettingsRepository(string databaseHostName, string server, string databaseName, string attachDbFilename)
        {
            DatabaseHostName = databaseHostName;
            Server = server;
            DatabaseName = databaseName;
            AttachDbFilename = attachDbFilename;
        }

        public string DatabaseHostName { get; }
        public string Server { get; }
        public string DatabaseName { get; }
        public string AttachDbFilename { get; }
        public string ConnectionString => DatabaseSettingsHelper.ConnectionStringHelper(this);
    }
}
