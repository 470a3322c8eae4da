/*
 * Calibration standards, which ToText turns into short or full labels.
 */
namespace Common.Interfaces.Core.Aud
{
    public enum CalibrationStandard
    {
        Ansi,
        Iso,
    }
}
