/*
 * An immutable frequency and value pair for one target point, with optional bounds that can be set
 * later.
 */
namespace Common.Interfaces.Targets
{
    /// <summary>A target value at a frequency (Hz), with an optional range.</summary>
    public class FittingPoint
    {
        public FittingPoint(int frequency, double value)
        {
            Frequency = frequency;
            Value = value;
        }

        public int Frequency { get; }

        public double Value { get; }

        public double? Min { get; set; }

        public double? Max { get; set; }

        /// <summary>
        /// Takes the GainPoint's gain as the value; Min and Max stay null after the conversion.
        /// </summary>
        public static explicit operator FittingPoint(GainPoint point)
        {
            return new FittingPoint(point.Frequency, point.Gain);
        }
    }
}
