/*
 * Produces a label for a standard. Any value other than Iso, including undefined ones, gives the
 * ANSI text.
 */
namespace Common.Interfaces.Core.Aud
{
    public static class CalibrationStandardExtensions
    {
        public static string ToText(this CalibrationStandard standard, bool full)
        {
            if (standard == CalibrationStandard.Iso)
                return full ? "ISO 389" : "ISO";
            return full ? "ANSI S3.6" : "ANSI";
        }
    }
}
