/*
 * Outcome of a database connection attempt: success or cancellation.
 */
namespace Common.Interfaces.Enums
{
    public enum ConnectionResult
    {
        Success,
        Cancel,
    }
}
