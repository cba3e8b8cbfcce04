/*
 * Outcomes of a restore: Success is zero and the failure codes count up from one in declaration
 * order.
 */
namespace inFlow.Deployment
{
    public enum RestoreReturnCode
    {
        Success = 0,
        UnauthorizedException,
        IOException,
        UnknownError,
        Cancelled
    }
}
