using System;

namespace BRALAZA
{
    internal static class CINMixedLoss
    {
        /// <summary>
        /// dB taken off the conductive gain (0.75 x air-bone gap) in the Comfort-in-Noise module.
        /// Plain rule (no published formula at hand): the mean conductive gain at 500/1k/2k/4k Hz is
        /// given up in proportion to how far the input lies above 50 dB SPL, all of it from 80 dB SPL.
        /// </summary>
        internal static double CalcCINMixedLossReduction(AudiometricThresholds audiometricThresholds, double dbSPL)
        {
            double[] abg = audiometricThresholds.ABGStd;
            double conductiveGain = 0.75 * (abg[2] + abg[3] + abg[4] + abg[6]) / 4;
            return Math.Max(0, conductiveGain) * Math.Min(1, Math.Max(0, (dbSPL - 50) / 30));
        }
    }
}
