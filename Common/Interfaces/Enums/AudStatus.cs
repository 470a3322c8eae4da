/*
 * Audiometer status codes; OK is the only value defined.
 */
namespace Common.Interfaces.Enums
{
    public enum AudStatus
    {
        OK,
    }
}
