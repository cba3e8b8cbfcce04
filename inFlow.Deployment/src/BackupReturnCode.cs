/*
 * Result codes of a backup call. The explicit numbers fix the value each code has in the response
 * header.
 */
namespace inFlow.Deployment
{
    public enum BackupReturnCode
    {
        Success = 0,
        CouldNotCreateSQLBackup = 1,
        UnauthorizedException = 2,
        IOException = 3,
        UnknownError = 4,
        Cancelled = 5,
        NoBackupAccess = 6
    }
}
