/*
 * The settings DatabaseSettingsHelper needs to build a connection string, plus the resulting
 * string.
 */
namespace inFlow.Deployment
{
    public interface IBasicDatabaseSettingsRepository
    {
        string DatabaseHostName { get; }
        string Server { get; }
        string DatabaseName { get; }
        string AttachDbFilename { get; }
        string ConnectionString { get; }
    }
}
