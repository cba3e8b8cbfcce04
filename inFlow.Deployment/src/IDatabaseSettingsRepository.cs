/*
 * Extends the basic database settings with read-only credentials, connection options, connection
 * timeouts and a profile, which implementers supply and callers can only query.
 */
namespace inFlow.Deployment
{
    public interface IDatabaseSettingsRepository : IBasicDatabaseSettingsRepository
    {
        string DatabaseUserName { get; }
        string SqlPassword { get; }
        string CustomConnectionString { get; }
        bool UseIntegratedSecurity { get; }
        int BulkConnectionTimeout { get; }
        int BackupConnectionTimeout { get; }
        string DatabaseProfile { get; }
    }
}
