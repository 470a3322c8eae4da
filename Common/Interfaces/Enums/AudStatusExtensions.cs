/*
 * Tells whether an audiometer status allows fitting; only OK does.
 */
namespace Common.Interfaces.Enums
{
    public static class AudStatusExtensions
    {
        public static bool CanUseForFitting(this AudStatus status)
        {
            return status == AudStatus.OK;
        }
    }
}
