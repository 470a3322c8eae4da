/*
 * Kinds of measured level: a threshold, an uncorrected threshold, or a discomfort level.
 */
namespace Common.Interfaces.Enums
{
    public enum ThresholdType
    {
        Threshold,
        /// <summary>uncorrected threshold</summary>
        Uncort,
        UCL,
    }
}
