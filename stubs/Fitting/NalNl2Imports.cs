// Stand-in for the NAL-NL2 prescription library (NAL-NL2.dll): the entry points NalNl2TargetCalculator calls,
// computing NAL-R insertion gain; aided gain = insertion gain + REUR; coupler gain = aided gain - RECD; aided speech =
// long-term average speech spectrum + aided gain. 999 marks "no value". Like the library it keeps the REUR, RECD and
// REDD last set. Client data, crossovers, compression and limiting are accepted and leave NAL-R unchanged.
using System;
using System.Linq;
using Common.Fitting;

namespace NalNlTools
{
    public static class NalNl2Imports
    {
        public enum TARGET_TYPE { REIG, REAG, TWOCCGAIN }

        private const double Missing = 999;
        private static double[] s_reur;
        private static double[] s_recdh;
        private static double[] s_redd;

        public static void SetAdultChild(int adultChild, int dateOfBirth) { }

        public static void SetExperience(int experience) { }

        public static void SetTonalLanguage(int tonal) { }

        public static void SetGender(int gender) { }

        public static void setBWC(int channels, double[] crossOverFrequencies) { }

        public static void SetCompSpeed(int speed) { }

        /// <summary>The per-band compression threshold stays the wideband one the caller filled in.</summary>
        public static void CompressionThreshold_NL2(double[] ct, int bandWidth, int targetType, double wbct, int aidType, int direction, int mic, int[] calcCh) { }

        public static void GetRECDh_indiv_NL2(double[] recd, int dataType, int dateOfBirth, int aidType, int tubing, int vent, int coupler, int fittingDepth)
        {
            Fill(recd, EarTables.Table19(EarTables.Recd));
        }

        public static void GetRECDt_indiv_NL2(double[] recd, int dataType, int dateOfBirth, int aidType, int tubing, int vent, int earpiece, int coupler, int fittingDepth)
        {
            Fill(recd, EarTables.Table19(EarTables.Recd));
        }

        public static void GetRECDt_indiv9_NL2(double[] recd, int dataType, int dateOfBirth, int aidType, int tubing, int vent, int earpiece, int coupler, int fittingDepth)
        {
            Fill(recd, EarTables.Frequencies9.Select(f => EarTables.Recd(f)).ToArray());
        }

        public static void SetRECDh_indiv_NL2(double[] recd) => s_recdh = recd?.ToArray();

        /// <summary>The earphone RECD only matters for earphone-corrected thresholds, which NAL-R does not use.</summary>
        public static void SetRECDt_indiv_NL2(double[] recd) { }

        /// <summary>dataType 0: the average ear; 1: the REUR last set.</summary>
        public static void GetREURindiv(double[] reur, int dataType, int dateOfBirth, int direction, int mic)
        {
            Fill(reur, dataType == 1 && s_reur != null ? s_reur : EarTables.Table19(EarTables.Reur));
        }

        public static void GetREURindiv9(double[] reur, int dataType, int dateOfBirth, int direction, int mic)
        {
            double[] reur19 = new double[19];
            GetREURindiv(reur19, dataType, dateOfBirth, direction, mic);
            Fill(reur, To9(reur19));
        }

        public static void SetREURindiv(double[] reur, int dataType, int dateOfBirth, int direction, int mic) => s_reur = reur?.ToArray();

        /// <summary>null resets to the average: earphone RETSPL plus the RECD last set.</summary>
        public static void SetREDDindiv(double[] redd, int dataType) => s_redd = redd?.ToArray();

        public static void GetREDDindiv(double[] redd, int dataType)
        {
            Fill(redd, s_redd ?? EarTables.Frequencies19.Select((f, i) => EarTables.Retspl(f) + (s_recdh?[i] ?? EarTables.Recd(f))).ToArray());
        }

        public static void GetREDDindiv9(double[] redd, int dataType)
        {
            double[] redd19 = new double[19];
            GetREDDindiv(redd19, dataType);
            Fill(redd, To9(redd19));
        }

        public static void RealEarInsertionGain_NL2(double[] reig, double[] ac, double[] bc, int level, int limit, int channels, int direction, int mic, double[] acOther, int noOfAids)
        {
            double[] h = Thresholds19(ac);
            bool known = ac[1] != Missing && ac[2] != Missing && ac[4] != Missing;
            for (int i = 0; i < reig.Length; i++)
                reig[i] = known && h[i] != Missing ? EarTables.NalR(ac[1], ac[2], ac[4], h[i], EarTables.Frequencies19[i]) : Missing;
        }

        public static void RealEarAidedGain_NL2(double[] reag, double[] ac, double[] bc, int level, int limit, int channels, int direction, int mic, double[] acOther, int noOfAids)
        {
            RealEarInsertionGain_NL2(reag, ac, bc, level, limit, channels, direction, mic, acOther, noOfAids);
            for (int i = 0; i < reag.Length; i++)
                if (reag[i] != Missing)
                    reag[i] += s_reur?[i] ?? EarTables.Reur(EarTables.Frequencies19[i]);
        }

        /// <summary>Aided speech: RMS = speech spectrum at the level + aided gain; peaks 12 dB above, valleys 18 dB below.</summary>
        public static void Speech_o_Gram_NL2(double[] rms, double[] max, double[] min, double[] unused, double[] ac, double[] bc, int level, int limit, int channels, int direction, int mic, double[] acOther, int noOfAids)
        {
            RealEarAidedGain_NL2(rms, ac, bc, level, limit, channels, direction, mic, acOther, noOfAids);
            for (int i = 0; i < rms.Length; i++)
            {
                bool known = rms[i] != Missing;
                rms[i] = known ? rms[i] + EarTables.Speech(EarTables.Frequencies19[i], level) : Missing;
                max[i] = known ? rms[i] + 12 : Missing;
                min[i] = known ? rms[i] - 18 : Missing;
            }
        }

        public static void TccCouplerGain_NL2(double[] gain, double[] ac, double[] bc, int level, int limit, int channels, int direction, int mic, int target, int aidType, double[] acOther, int noOfAids, int tubing, int vent, int rOption, int[] calcCh)
        {
            RealEarAidedGain_NL2(gain, ac, bc, level, limit, channels, direction, mic, acOther, noOfAids);
            for (int i = 0; i < gain.Length; i++)
                if (gain[i] != Missing)
                    gain[i] -= s_recdh?[i] ?? EarTables.Recd(EarTables.Frequencies19[i]);
        }

        /// <summary>MPO in the 2cc coupler: the expected discomfort level plus the earphone RETSPL.</summary>
        public static void getMPO_NL2(double[] mpo, int type, double[] ac, double[] bc, int channels, int limit)
        {
            double[] h = Thresholds19(ac);
            for (int i = 0; i < mpo.Length; i++)
                mpo[i] = h[i] != Missing ? EarTables.PredictedUcl(h[i]) + EarTables.Retspl(EarTables.Frequencies19[i]) : Missing;
        }

        /// <summary>The 9-band thresholds on the 19 bands, interpolated on log frequency; 999 outside the measured range.</summary>
        private static double[] Thresholds19(double[] ac)
        {
            int[] measured = Enumerable.Range(0, ac.Length).Where(i => ac[i] != Missing).ToArray();
            double[] result = Enumerable.Repeat(Missing, 19).ToArray();
            if (measured.Length == 0)
                return result;
            var points = measured.Select(i => new Common.Interfaces.Targets.GainPoint(EarTables.Frequencies9[i], ac[i])).ToList();
            for (int i = 0; i < result.Length; i++)
            {
                int f = EarTables.Frequencies19[i];
                if (f >= points[0].Frequency && f <= points[points.Count - 1].Frequency)
                    result[i] = EarTables.At(points, f);
            }
            return result;
        }

        private static double[] To9(double[] values19) => EarTables.Frequencies9.Select(f => EarTables.At(EarTables.Frequencies19, values19, f)).ToArray();

        private static void Fill(double[] target, double[] values) => Array.Copy(values, target, target.Length);
    }
}
