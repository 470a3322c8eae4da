using System;
using System.Linq;
using System.IO;
using System.Resources;

namespace BRALAZA
{
    internal sealed class Utils
    {
        /// <summary>
        /// Converts input VA in dB HL at frequencies freq to VAs at standard frequencies
        /// </summary>
        /// <param name="freq">Frequencies corresponding to values in VA_HL</param>
        /// <param name="values">Values to convert to NL frequencies</param>
        internal static double[] ConvertToNLFreqsLinear(double[] freq, double[] values)
        {
            if (freq.Length != values.Length)
            {
                throw new ApiException(ApiErrorCode.FrequencyValueMismatch, "Number of frequencies and values must match.");
            }

            if (!freq.Contains(500) || !freq.Contains(2000))
            {
                throw new ApiException(ApiErrorCode.MissingRequiredFrequencies, "Values at 500 and 2000 Hz are required.");
            }

            // Check if missing NL input exists at any location in hzToHLFreqMap
            double[] VA_HL_NL = new double[] { 999, 999, 999, 999, 999, 999, 999, 999, 999 };
            // 999 marks "no value" in this routine; every fill rule below checks slots for
            // equality with 999, so a real threshold of 999 would be treated as missing.
            double[] VA_HL = new double[] { 999, 999, 999, 999, 999, 999, 999, 999, 999 };
            foreach (double f in freq)
            {
                int match;
                if (NL3Constants.HztoHLFreqMap.TryGetValue(f, out match))
                {
                    // Array.IndexOf returns the first match, so if a frequency appears twice, the
                    // value at its first occurrence is used for both.
                    VA_HL_NL[match] = values[Array.IndexOf(freq, f)];
                }
            }

            // Copy existing value (fill 2k)
            for (int i = 0; i < 9; ++i)
            {
                VA_HL[i] = VA_HL_NL[i];
            }
            // This overwrites slot 2 with the 125 Hz-mapped slot 1 value, so whatever was stored
            // in slot 2 never survives.
            VA_HL[2] = VA_HL_NL[1];
            VA_HL[4] = VA_HL_NL[4];

            // Extrapolate < 160 Hz
            if (VA_HL_NL[0] == 999)
            {
                // With no value in slot 0, the low end is flat-extrapolated from slot 2, which can
                // itself still be 999.
                VA_HL[1] = VA_HL[2];
            }
            else
            {
                // if 125 Hz exists
                VA_HL[1] = VA_HL_NL[0];
            }
            // Slot 0 always copies slot 1 here; only the measured-125 Hz override at the end can
            // change it.
            VA_HL[0] = VA_HL[1];

            // Interpolate 3k and 1.5k Hz
            if (VA_HL_NL[2] == 999)
            {              // if 1.5k is NULL
                if (VA_HL_NL[3] == 999)
                {          // if 3k is NULL (logarithmic interpolation)
                    // Averaging the neighbours in dB at evenly log-spaced frequencies is linear
                    // interpolation on a log-frequency axis, e.g. (30 + 50) / 2 = 40.
                    VA_HL[3] = (VA_HL[2] + VA_HL[4]) / 2;
                }
                else
                {                                  // Interpolation power 3/4 instead of 1/2
                    // This weights the measured slot-3 neighbour twice, e.g. slot 2 = 30 and slot
                    // 3 = 60 give (30 + 120) / 3 = 50.
                    VA_HL[3] = (VA_HL[2] + 2 * VA_HL_NL[3]) / 3;
                }
            }
            else
            {
                VA_HL[3] = VA_HL_NL[2];
            }

            // Extrapolate HL > 5000 Hz
            if (VA_HL_NL[5] == 999 && VA_HL_NL[6] == 999 && VA_HL_NL[7] == 999 && VA_HL_NL[8] == 999)
            {             // if all higher freqs are NULL
                // When nothing above slot 4 was measured, the slot-4 value is held flat to the top
                // of the range.
                VA_HL[5] = VA_HL[6] = VA_HL[7] = VA_HL[8] = VA_HL_NL[4];
            }
            else if (VA_HL_NL[5] != 999 && VA_HL_NL[6] == 999 && VA_HL_NL[7] == 999 && VA_HL_NL[8] == 999)
            // if only 6.3 exists
            {
                VA_HL[5] = VA_HL[6] = VA_HL[7] = VA_HL[8] = VA_HL_NL[5];
            }
            else if (VA_HL_NL[6] != 999 && VA_HL_NL[7] == 999 && VA_HL_NL[8] == 999)
            // if only 8k exists
            {
                // These branches only run if every earlier condition failed, so the "only" in each
                // comment depends on the order of the checks.
                VA_HL[6] = VA_HL[7] = VA_HL[8] = VA_HL_NL[6];
            }
            else if (VA_HL_NL[7] != 999 && VA_HL_NL[8] == 999)
            // if only 10k exists
            {
                VA_HL[7] = VA_HL[8] = VA_HL_NL[7];
            }
            else
            {                         // if 12k exists
                // Slots 5 to 7 keep whatever they already hold, possibly 999, until the
                // interpolation passes below fill them.
                VA_HL[8] = VA_HL_NL[8];
            }

            // Interpolate from 4k to 8k
            if (VA_HL_NL[4] != 999 && VA_HL_NL[8] != 999 && VA_HL_NL[5] == 999 && VA_HL_NL[6] == 999 && VA_HL_NL[7] == 999)
            {
                // The interpolation passes run after extrapolation and overwrite it wherever both
                // endpoints were measured.
                VA_HL[6] = (VA_HL_NL[4] + VA_HL_NL[8]) / 2;      // if 8k is not NULL
                VA_HL[7] = (VA_HL_NL[4] + 3 * VA_HL_NL[8]) / 4;  // Interpolation power 3/4 instead of 1/2
                // 850/2000 and 1150/2000 form a fixed weighted mean, e.g. 40 and 60 give (34000 +
                // 69000) / 2000 = 51.5.
                VA_HL[5] = (VA_HL_NL[4] * 850 + VA_HL[6] * 1150) / 2000; // if 4k is not NULL
            }
            if (VA_HL_NL[4] != 999 && VA_HL_NL[7] != 999 && VA_HL_NL[5] == 999 && VA_HL_NL[6] == 999)
            {
                VA_HL[6] = (VA_HL_NL[4] + 2 * VA_HL_NL[7]) / 3; // if only 10k is not NULL
                VA_HL[5] = (VA_HL_NL[4] * 850 + VA_HL[6] * 1150) / 2000; // if 4k is not NULL
            }
            if (VA_HL_NL[4] != 999 && VA_HL_NL[6] != 999 && VA_HL_NL[5] == 999)
            {
                VA_HL[5] = (VA_HL_NL[4] * 850 + VA_HL_NL[6] * 1150) / 2000; // if 4k is not NULL
            }
            // Interpolate from 6 to 12k and from 6.3 to 10k
            if (VA_HL_NL[5] != 999 && VA_HL_NL[8] != 999 && VA_HL_NL[6] == 999 && VA_HL_NL[7] == 999)
            {
                VA_HL[6] = (2 * VA_HL_NL[5] + VA_HL_NL[8]) / 3;
                VA_HL[7] = (VA_HL_NL[5] + 2 * VA_HL_NL[8]) / 3;
            }
            if (VA_HL_NL[5] != 999 && VA_HL_NL[7] != 999 && VA_HL_NL[6] == 999)
            {
                VA_HL[6] = (VA_HL_NL[5] + VA_HL_NL[7]) / 2;
            }
            if (VA_HL_NL[6] != 999 && VA_HL_NL[8] != 999 && VA_HL_NL[7] == 999)
            {
                VA_HL[7] = (VA_HL_NL[6] + VA_HL_NL[8]) / 2;
            }

            // Use the measured HL at 125 Hz if present
            if (freq.Contains(125) && values[Array.IndexOf(freq, 125)] != 999)
            {
                // The measured 125 Hz value replaces slot 0 last, after all the filling above, so
                // the filling can never override it.
                VA_HL[0] = values[Array.IndexOf(freq, 125)];
            }

            return VA_HL;
        }

        /// <summary>
        /// Converts input VA in dB HL at frequencies freq to VAs at standard frequencies
        /// </summary>
        /// <param name="freq">Frequencies corresponding to values in VA_HL</param>
        /// <param name="values">Values to convert to NL frequencies</param>
        internal static double[] ConvertToNLFreqsPchip(double[] freq, double[] values)
        {
            if (freq.Length != values.Length)
            {
                throw new ApiException(ApiErrorCode.FrequencyValueMismatch, "Number of frequencies and values must match.");
            }

            // Missing values (999) are dropped together with their frequencies before the spline
            // is built.
            int[] validVals = values.Select((v, i) => new { v, i }).Where(v => v.v != 999).Select(v => v.i).ToArray();

            // Frequencies must arrive in ascending order, because InterpolatePchip assumes x
            // increases.
            return InterpolateToHL(
                freq.Where((f, index) => validVals.Contains(index)).ToArray(),
                values.Where((_, index) => validVals.Contains(index)).ToArray()
            );
        }

        /// <summary>
        /// Converts a double[9] earphone value.
        /// </summary>
        /// <param name="dIn">Pass-through gain, RECDs, or REAGs.
        /// Assumes input will be Catch Trials or aided, (no need for complex filling procedures)</param>
        internal static double[] ConvertToTOF(double[] dIn, NL3Module module = NL3Module.BRALAZA)
        {
            // Remove unwanted values (>4k for RECD in limiter) before converting to TOF
            int[] validVals = dIn.Select((v, i) => new { v, i }).Where(v => v.v != 999).Select(v => v.i).ToArray();

            // Use interp functions to interpolate to constant TOF frequencies
            return InterpolateToThob(
                NL3Constants.StdFrequencyValues.Where((f, index) => validVals.Contains(index)).ToArray(),
                dIn.Where((v, index) => validVals.Contains(index)).ToArray());
        }

        /// <summary>
        /// Converts the Threshold-Of-Feedback array into an HL-Frequency array which can be used directly in the expansion formula.
        /// </summary>
        internal static double[] ConvertToHLFreqs(double[] inputThob)
        {
            // Picks or blends TOF bands to get the nine HL frequencies; inputThob needs at least
            // 19 entries.
            return new double[] {
                inputThob[3],  // 250 Hz
                inputThob[6],  // 1000 Hz
                inputThob[9],  // 2000 Hz
                0.285 * inputThob[10] + 0.715 * inputThob[11],  // 3000 Hz
                inputThob[12], // 4000 Hz
                0.23 * inputThob[13] + 0.77 * inputThob[14],  // 6300 Hz
                inputThob[15], // 8000 Hz
                0.23 * inputThob[16] + 0.77 * inputThob[17],  // 10000 Hz
                inputThob[18]  // 12000 Hz
            };
        }

        internal static double[] InterpolateToHL(double[] x, double[] y)
        {
            // Zero-valued anchors at 10, 20, 50000 and 100000 Hz pin both ends, so the spline
            // falls toward 0 outside the measured range.
            double[] stdFreq = new double[] { 10, 20 }.Concat(x).ToArray();
            stdFreq = stdFreq.Concat(new double[] { 50000, 100000 }).ToArray();
            double[] data = new double[] { 0, 0 } .Concat(y).ToArray();
            data = data.Concat(new double[] { 0, 0 }).ToArray();

            return InterpolatePchip(stdFreq, data, NL3Constants.StdFrequencyValues);
        }

        internal static double[] InterpolateToThob(double[] x, double[] y)
        {
            double[] stdFreq = new double[] { 10, 20 }.Concat(x).ToArray();
            stdFreq = stdFreq.Concat(new double[] { 50000, 100000 }).ToArray();
            double[] data = new double[] { 0, 0 }.Concat(y).ToArray();
            data = data.Concat(new double[] { 0, 0 }).ToArray();

            return InterpolatePchip(stdFreq, data, NL3Constants.ThobFrequencyValues);
        }

        internal static double[] InterpolatePchip(double[] x, double[] y, double[] xq)
        {
            int n = x.Length;
            // Needs n >= 3, because the end-slope formulas read h[1] and h[n - 3]; the padding
            // adds four points, so one real point is enough.
            double[] h = new double[n - 1];
            double[] delta = new double[n - 1];
            double[] phi = new double[n - 1];

            for (int i = 0; i < n - 1; i++)
            {
                h[i] = x[i + 1] - x[i];
                delta[i] = y[i + 1] - y[i];
                // Repeated x values give h = 0, and the division then yields infinity or NaN.
                phi[i] = delta[i] / h[i];
            }

            // Calculate derivatives
            double[] d = new double[n];
            d[0] = ((2 * h[0] + h[1]) * phi[0] - h[0] * phi[1]) / (h[0] + h[1]);
            // The one-sided end slope is set to zero when its sign disagrees with the first
            // secant, which keeps the curve monotone at the edge.
            if (Math.Sign(d[0]) != Math.Sign(phi[0]))
            {
                d[0] = 0;
            }
            else if (Math.Sign(phi[0])!=Math.Sign(phi[1]) && Math.Abs(d[0]) > Math.Abs(3 * phi[0]))
            {
                d[0] = 3 * phi[0];
            }

            d[n - 1] = ((2 * h[n - 2] + h[n - 3]) * phi[n - 2] - h[n - 2] * phi[n - 3]) / (h[n - 2] + h[n - 3]);
            if (Math.Sign(d[n - 1])!=Math.Sign(phi[n - 2]))
            {
                d[n - 1] = 0;
            }
            else if (Math.Sign(phi[n-2])!=Math.Sign(phi[n-3]) && Math.Abs(d[n - 1]) > Math.Abs(3 * phi[n - 2]))
            {
                d[n - 1] = 3 * phi[n - 2];
            }

            for (int i = 1; i < n - 1; i++)
            {
                // Interior slopes use a weighted harmonic mean of the adjacent secants, and are
                // set to zero at local extrema or flat spots so the curve does not overshoot.
                if (phi[i - 1] * phi[i] > 0)
                {
                    double wPrev = 2 * h[i] + h[i - 1];
                    double wNext = h[i] + 2 * h[i - 1];
                    d[i] = (wPrev + wNext) / ((wPrev / phi[i - 1]) + (wNext / phi[i]));
                }
                else
                {
                    d[i] = 0;
                }
            }

            // Interpolate
            double[] yq = new double[xq.Length];
            for (int k = 0; k < xq.Length; k++)
            {
                double xInterp = xq[k];

                // Find index
                int idx = 0;
                if (xInterp <= x[0])
                {
                    idx = 0;
                }
                else if (xInterp >= x[n - 1])
                {
                    // Query points outside the data range are evaluated with the end interval's
                    // cubic, not clamped.
                    idx = n - 2;
                }
                else
                {
                    for (int i = 0; i < x.Length - 1; i++)
                    {
                        if (xInterp >= x[i] && xInterp <= x[i + 1])
                        {
                            idx = i;
                            break;
                        }
                    }
                }

                // Calculate hk and s (normalized distance in each interval)
                double hk = x[idx + 1] - x[idx];
                double s = (xInterp - x[idx]) / hk;

                // Coefficients for Hermite basis functions
                double h00 = (1 + 2 * s) * Math.Pow(1 - s, 2);
                double h10 = s * Math.Pow(1 - s, 2);
                double h01 = Math.Pow(s, 2) * (3 - 2 * s);
                double h11 = Math.Pow(s, 2) * (s - 1);

                // Interpolate y-value
                yq[k] = h00 * y[idx] + h10 * hk * d[idx] + h01 * y[idx + 1] + h11 * hk * d[idx + 1];
            }

            return yq;
        }

        internal static double[] CalculateRESR(double[] hlTOF, double[] abgTOF, int channels, Limiting limiting, NL3Module module)
        {
            double[] result = new double[19];
            if (limiting == Limiting.None)
            {
                for (int i = 0; i < 19; i++)
                {
                    result[i] = 999;
                }
            }
            else
            {
                // Calculate adjustment for Channels vs WB
                double channelAdjustment;
                if (channels == 1 || limiting == Limiting.Wideband)
                {
                    channelAdjustment = 0;
                }
                else
                {
                    // With multiple channels the limit is lowered, e.g. 4 channels give 0.25 * (4
                    // + 23 * 0.602) ≈ 4.46 dB.
                    channelAdjustment = 0.25 * (4 + 23 * Math.Log10(channels));
                }

                for (int i = 0; i < 19; i++)
                {
                    if (module == NL3Module.MinimalHearingLoss)
                    {
                        // Multiplying by 0.875 passes 87.5% of the air-bone gap into the limit,
                        // e.g. a 20 dB gap adds 17.5 dB.
                        result[i] = NL3Constants.p_mhl[i] + NL3Constants.q_mhl[i] * hlTOF[i] + 0.875 * abgTOF[i] - channelAdjustment;
                    }
                    else
                    {
                        result[i] = Math.Max(NL3Constants.pa[i] + NL3Constants.qa[i] * hlTOF[i], NL3Constants.pb[i] + NL3Constants.qb[i] * hlTOF[i]) + 0.875 * abgTOF[i] - channelAdjustment;
                    }
                }
            }
            return result;
        }

        internal static double[] CalculateSSPL(double[] hlTOF, double[] abgTOF, int channels, Limiting limiting, double[] recd, NL3Module module)
        {
            double[] result = new double[19];
            if (limiting == Limiting.None)
            {
                for (int i = 0; i < 19; i++)
                {
                    // 999 flags "no limit" for linear limiting, and callers must treat it as a
                    // sentinel rather than a level.
                    result[i] = 999;
                }
            }
            else
            {
                double[] resr = CalculateRESR(hlTOF, abgTOF, channels, limiting, module);
                for (int i = 0; i < 19; i++)
                {
                    // Subtracts the RECD per band; recd must have 19 TOF-band entries.
                    result[i] = resr[i] - recd[i];
                }
            }

            return result;
        }

        /// <summary>
        /// Nissen et al. 2020, JSLHR. Compute smallest possible compression ratio that ensures no REIG decreases for levels with dB SPL above 65 dB SPL
        /// </summary>
        internal static double[,] LimitCompressionRatios(AudiometricThresholds audiometricThresholds, double[] levels, double[,] reigValues, double refLevel = 65, double maxCR = 2.5)
        {
            if (!levels.Contains(refLevel))
            {
                throw new ApiException(ApiErrorCode.InvalidReferenceLevel, "Reference level must be in the levels for which REIGs have been calculated.");
            }

            // log2(128) = 7 octaves above 125 Hz, i.e. 16 kHz, is the point where the
            // frequency-dependent CR reaches CRatMaxFreq.
            double[] CRmax = CalculateMaxCompressionRatio(audiometricThresholds, Math.Log(128) / Math.Log(2), 1, 1.3, maxCR, 100);

            double[,] reigs_limited = (double[,])reigValues.Clone();
            for (int i = 0; i < levels.Length; i++)
            {
                for (int j = 0; j < reigValues.GetLength(1); j++)
                {
                    if (levels[i] < refLevel)
                    {
                        // Below the reference level, gain is capped at what a CRmax slope from the
                        // reference gain allows; at or above it, gain is floored at that line. For
                        // example, with CRmax 2 and a level 10 dB below, the reference gain plus 5
                        // dB is the cap.
                        reigs_limited[i, j] = Math.Min(reigValues[i, j], reigValues[Array.IndexOf(levels, refLevel), j] - (refLevel - levels[i]) * (1 / CRmax[j] - 1));
                    }
                    else
                    {
                        reigs_limited[i, j] = Math.Max(reigValues[i, j], reigValues[Array.IndexOf(levels, refLevel), j] - (refLevel - levels[i]) * (1 / CRmax[j] - 1));
                    }
                }
            }

            return reigs_limited;
        }

        /// <summary>
        /// Nissen et al. 2020, JSLHR. Maximum compression ratio required to ensure no REIG decreases for levels with dB SPL above a refLevel (65 dB)
        /// </summary>
        internal static double[] CalculateMaxCompressionRatio(AudiometricThresholds audiometricThresholds, double freqMax, double CRatMinFreq = 1, double CRatMaxFreq = 1.3, double CRMax = 2.5, double HLMax = 100)
        {
            double[] xf = (double[])NL3Constants.ThobFrequencyValues.Clone();
            // Convert to log2
            for (int i = 0; i < xf.Length; ++i)
            {
                xf[i] = Math.Log(xf[i] / 125) / Math.Log(2);
            }

            // xf: Frequency values in log2(f/125)
            // HL: Hearing level
            // CRmin, CRmax: Compression ratios
            // xfmax: Maximum frequency for log2 interpolation
            // HLmax: Maximum hearing level for logarithmic interpolation

            double[] HL = (double[])audiometricThresholds.HTHOB.Clone();
            for (int i = 0; i < HL.Length; ++i)
            {
                // Capping HL at HLMax keeps (HLMax - HL) >= 0, which keeps the quadratic on the
                // side of the fitted curve that was intended.
                HL[i] = Math.Min(HL[i], HLMax);
            }


            // Precompute variables
            double[] CR_f = new double[xf.Length];
            double[] a1 = new double[xf.Length];
            double[] a2 = new double[xf.Length];
            double[] w = new double[xf.Length];
            double[] wsqrt = new double[xf.Length];
            double[] CRmax = new double[xf.Length];
            
            for (int i = 0; i < xf.Length; i++)
            {
                // Frequency-dependent CR
                CR_f[i] = CRatMinFreq + (CRatMaxFreq - CRatMinFreq) / freqMax * xf[i];

                w[i] = CRatMinFreq * (xf[i] - freqMax) - CRatMaxFreq * xf[i] + CRMax * freqMax;
                // A negative w[i] makes the square root NaN, and Math.Max(1, NaN) returns NaN, so
                // NaN then appears in CRmax.
                wsqrt[i] = Math.Sqrt(Math.Pow(freqMax, 3) * Math.Pow(HLMax, 4) * (CRMax - 1) * w[i]);

                // Coefficients for quadratic formula (CRmax(HL) = a0 + a1(HL - HL_cut) + a2(HL - HL_cut)^2)
                a1[i] = 2 / Math.Pow(freqMax, 2) / Math.Pow(HLMax, 3) * (freqMax * w[i] * Math.Pow(HLMax, 2) + wsqrt[i]);
                a2[i] = (1d/Math.Pow(freqMax, 2)/Math.Pow(HLMax, 4)) * (freqMax * Math.Pow(HLMax, 2) * (CRatMinFreq * (freqMax - xf[i]) + CRatMaxFreq * xf[i] + freqMax - 2 * CRMax * freqMax) - 2 * wsqrt[i]);

                CRmax[i] = CR_f[i] + a1[i] * (HLMax - HL[i]) + a2[i] * Math.Pow(HLMax - HL[i], 2);
                // A CR below 1 would mean expansion, so the result is floored at 1.
                CRmax[i] = Math.Max(1, CRmax[i]);
            }

            return CRmax;
        }

        internal static double[] CalculateCompressionRatios(double[] levels, double[,] reigValues, double minLevel = 50, double maxLevel = 80)
        {
            if (!levels.Contains(minLevel) || !levels.Contains(maxLevel))
            {
                throw new ApiException(ApiErrorCode.InvalidMinMaxLevels, "Min and Max levels must be in the levels for which REIGs have been calculated.");
            }

            double reigMinLevel, reigMaxLevel;
            double[] compressionRatios = new double[reigValues.GetLength(1)];
            for (int i = 0; i < reigValues.GetLength(1); i++)
            {
                reigMinLevel = reigValues[Array.IndexOf(levels, minLevel), i];
                reigMaxLevel = reigValues[Array.IndexOf(levels, maxLevel), i];

                // Slope-based CR over minLevel to maxLevel, e.g. 30 dB input range with gain
                // falling 10 dB gives 30 / 20 = 1.5.
                compressionRatios[i] = (maxLevel - minLevel) / ((maxLevel - minLevel) + (reigMaxLevel - reigMinLevel));

                // Limit to >= 1
                compressionRatios[i] = Math.Max(1, compressionRatios[i]);
            }

            return compressionRatios;
        }

        /// <summary>
        /// Reads a multidimensional double array from the custom binary file format.
        /// Format:
        /// - Array dimensions (length: float64, channels: float64)
        /// - Array values (float64), channel by channel
        /// </summary>
        internal static double[,] ReadMultidimensionalArrayFromFile(string filePath)
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return ReadMultidimensionalArrayFromStream(fs);
            }
        }

        /// <summary>
        /// Reads a multidimensional double array from a byte array in the custom binary file format.
        /// </summary>
        internal static double[,] ReadMultidimensionalArrayFromBytes(byte[] byteArray)
        {
            using (var memoryStream = new System.IO.MemoryStream(byteArray))
            {
                return ReadMultidimensionalArrayFromStream(memoryStream);
            }
        }

        internal static double[,] ReadMultidimensionalArrayFromStream(Stream fs)
        {
            using (BinaryReader reader = new BinaryReader(fs))
            {
                // Read array dimensions from the dimensions section
                double lengthDouble = reader.ReadDouble();
                double channelsDouble = reader.ReadDouble();

                // Dimensions are stored as doubles and truncated to int; a negative value makes
                // the array allocation throw.
                int length = (int)lengthDouble;
                int channels = (int)channelsDouble;

                // Read array data from the data section
                double[,] result = new double[length, channels];
                // Values are stored column by column, so the outer loop runs over channels.
                for (int c = 0; c < channels; c++)
                {
                    for (int l = 0; l < length; l++)
                    {
                        result[l, c] = reader.ReadDouble();
                    }
                }

                return result;
            }
        }

        /// <summary>Add binaural affect to the initial gain prescription. https://onlinelibrary.wiley.com/doi/10.1002/cne.901850110</summary>
        /// <summary>REUG is multiplied by k * kappa/2 based on eq 11 in https://journals.plos.org/plosone/article?id=10.1371/journal.pone.0294689#abstract0</summary>
        internal static double CalculateBinauralAdjustment(FittingType fittingType, double AC, double ACother, double L)
        {
            if (ACother == 999)
            {
                // Missing other-ear data counts as 0 dB HL, so delta equals AC.
                ACother = 0;
            }

            double k;
            double kappa;
            double delta;
            double binauralAdjustment;
            delta = Math.Abs(AC - ACother);
            // k rises with level but is clamped to the range 2 to 6, e.g. L = 65 gives 4.0, which
            // then clamps to 4; kappa falls linearly to 0 at a 50 dB interaural difference.
            k = Math.Min(Math.Max((4 * L / 50) - 1.2, 2), 6);
            kappa = (50 - delta) / 50;
            kappa = Math.Max(kappa, 0);
            kappa = Math.Min(kappa, 1);
            binauralAdjustment = (k * kappa) / 2;

            if (fittingType == FittingType.Unilateral)
            {
                // Monaural fitting adds gain and binaural fitting removes the same amount.
                return binauralAdjustment;
            }
            return -binauralAdjustment;
        }    
    }
}
