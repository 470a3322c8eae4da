/*
 * Settings for a signal compressor: a threshold, a ratio, and attack and release times.
 */
namespace Common.Interfaces.Core.Common
{
    public class CompressorData
    {
        public double Threshold { get; set; }

        public double Ratio { get; set; }

        /// <summary>ms</summary>
        public double AttackTime { get; set; }

        /// <summary>ms</summary>
        public double ReleaseTime { get; set; }
    }
}
