namespace Common.Interfaces.Enums
{
    public static class ThresholdTypeExtensions
    {
        /// <summary>A hearing threshold, corrected or not (not a discomfort level).</summary>
        public static bool IsThreshold(this ThresholdType type)
        {
            return type == ThresholdType.Threshold || type == ThresholdType.Uncort;
        }
    }
}
