// Part of the stand-ins of the vendor fitting libraries (NAL-NL2.dll, DSLmio.dll): the plain rules they compute with.
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Math;

namespace Common.Fitting
{
    /// <summary>
    /// NAL-R insertion gain (Byrne and Dillon 1986) and approximate average adult ear tables: REUR (frontal incidence),
    /// RECD (HA2 coupler, foam tip), RETSPL of an insert earphone in the HA2 coupler, and the third-octave shape of the
    /// long-term average speech spectrum.
    /// </summary>
    internal static class EarTables
    {
        internal static readonly int[] Frequencies9 = { 250, 500, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
        internal static readonly int[] Frequencies19 = { 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000 };

        private static readonly int[] s_nalRFrequencies = { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };
        private static readonly double[] s_nalRK = { -17, -8, -3, 1, 1, -1, -2, -2, -2 };
        private static readonly double[] s_reur = { 0, 0.3, 0.5, 1, 1.4, 1.5, 1.8, 2.4, 3.1, 2.6, 3, 6.1, 12, 16.8, 15, 14.3, 10.7, 6.4, 1.8 };
        private static readonly double[] s_ltass = { 51, 53, 55, 56, 56, 56, 55, 53, 51, 49, 48, 47, 45, 44, 43, 42, 40, 39, 37 };
        private static readonly int[] s_octaveFrequencies = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
        private static readonly double[] s_recd = { 3, 4, 5, 6, 7, 8, 10, 11, 13, 15, 16 };
        private static readonly double[] s_retspl = { 26, 14, 5.5, 2, 0, 2, 3, 3.5, 5.5, 2, 0 };

        internal static double At(int[] frequencies, double[] values, double frequency)
        {
            return new LogInterpolator(frequencies, values)[Math.Clamp(frequency, frequencies[0], frequencies[frequencies.Length - 1])];
        }

        internal static double At(IList<GainPoint> points, double frequency)
        {
            return new LogInterpolator(points.Select(p => p.Frequency).ToArray(), points.Select(p => p.Gain).ToArray())[frequency];
        }

        /// <summary>NAL-R: X + 0.31 H + k(f) with X = 0.05 (H500 + H1000 + H2000); no negative gain.</summary>
        internal static double NalR(double h500, double h1000, double h2000, double h, double frequency)
        {
            return Math.Max(0, 0.05 * (h500 + h1000 + h2000) + 0.31 * h + At(s_nalRFrequencies, s_nalRK, frequency));
        }

        internal static double Reur(double frequency) => At(Frequencies19, s_reur, frequency);

        internal static double Recd(double frequency) => At(s_octaveFrequencies, s_recd, frequency);

        internal static double Retspl(double frequency) => At(s_octaveFrequencies, s_retspl, frequency);

        /// <summary>Third-octave speech level at the frequency for an overall level (0: 65 dB SPL).</summary>
        internal static double Speech(double frequency, int level)
        {
            double sum = 10 * Math.Log10(s_ltass.Sum(l => Math.Pow(10, l / 10)));
            return At(Frequencies19, s_ltass, frequency) + (level <= 0 ? 65 : level) - sum;
        }

        /// <summary>Expected discomfort level (dB HL): 100 dB, rising half a dB per dB of loss above 40 dB HL.</summary>
        internal static double PredictedUcl(double threshold) => 100 + 0.5 * Math.Max(0, threshold - 40);

        internal static double[] Table19(Func<double, double> table) => Frequencies19.Select(f => table(f)).ToArray();
    }
}
