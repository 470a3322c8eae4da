using System;
using System.Globalization;
using System.Linq;

namespace BRALAZA;

/// <summary>
/// Class for creating objects containing hearing thresholds.
/// Objects of this class are passed to a <see cref="NALNL3Wrapper"/> object's
/// <see cref="NALNL3Wrapper.Fit"/> method to calculate hearing aid settings.
/// </summary>
public class AudiometricThresholds
{
    private double[] acFreq;
    private double[] acHL;
    private double[] bcFreq;
    private double[] bcHL;
    private NL3Module module;
    /// <summary>
    /// Each instance takes its own copy of the REDD table, so a caller that alters it cannot change
    /// the shared constant; ACHLSPL adds it index by index to the converted thresholds.
    /// </summary>
    private readonly double[] redd = (double[])NL3Constants.REDDValues.Clone();

    /// <summary>
    /// Constructor for the object containing hearing thresholds. Accepts a
    /// double array containing the air conduction frequencies with thresholds,
    /// and a double array containing the air conduction hearing thresholds
    /// themselves (in dB HL).
    /// </summary>
    /// <param name="acFreq"> Frequencies in Hz for air conduction thresholds provided.
    /// Values range between 125 and 8000 Hz. Frequencies with no threshold have a value of
    /// 999.</param>
    /// <param name="acHL">  Hearing thresholds in dB HL to accompany air conduction
    /// frequencies provided. 125 and 8000 Hz threshold values are optional and can take a value between -10 and 120 dB HL. 250
    /// to 6000 Hz thresholds must contain values between -10 and 110 dB HL and are required fields.
    /// Additionally, a valid hearing threshold value must be present for 500 and 2000 Hz in order to function properly.
    /// </param>
    public AudiometricThresholds(double[] acFreq, double[] acHL)
    {
        // With no bone conduction data both arrays stay empty, not null, and GetABValues then
        // returns nine zero gaps.
        bcFreq = [];
        bcHL = [];

        // Frequencies and thresholds are paired by index, so the lengths are checked before
        // anything is filtered.
        if (acFreq.Length != acHL.Length)
        {
            throw new ApiException(ApiErrorCode.AcFreqThresholdMismatch,
                "Number of AC frequencies and AC thresholds must agree.");
        }

        // Strip invalid thresholds based off null threshold value (for error checking at this level)
        int[] validACVals = [.. acHL.Select((v, i) => new { v, i }).Where(v => v.v != 999).Select(v => v.i)];

        // Strip invalid thresholds based off null threshold value (store valid values)
        this.acFreq = [.. acFreq.Where((v, index) => validACVals.Contains(index))];
        // Entries are removed where the threshold is 999, whatever the frequency holds. For
        // example, frequencies [250, 500, 1000] with thresholds [40, 999, 55] keep [250, 1000] and
        // [40, 55].
        this.acHL = [.. acHL.Where((v, index) => validACVals.Contains(index))];

        // Check requirements for number of valid hearing thresholds, and
        if (this.acFreq.Length < 2)
        {
            throw new ApiException(ApiErrorCode.TooFewAcThresholds,
                "At least two AC threshold values must be provided.");
        }

        // The two-entry check above has already passed here, so a list such as [250, 1000] is
        // still rejected because 500 or 2000 is missing.
        if (this.acFreq.Length >= 2 && (!this.acFreq.Contains(500) || !this.acFreq.Contains(2000)))
        {
            throw new ApiException(ApiErrorCode.MissingRequiredFrequencies,
                "AC values at 500 and 2000 Hz are required.");
        }
    }

    /// <summary>
    /// Constructor for the object containing hearing thresholds. Accepts a
    /// double array containing the air conduction frequencies with thresholds,
    /// a double array containing the air conduction hearing thresholds
    /// themselves (in dB HL), a double array containing the bone conduction
    /// frequencies with thresholds, and a double array containing the bone
    /// conduction hearing thresholds themselves (in dB HL).
    /// </summary>
    /// <param name="acFreq"> Frequencies in Hz for air conduction thresholds provided.
    /// Values range between 125 and 8000 Hz. Frequencies with no threshold have a value of
    /// 999.</param>
    /// <param name="acHL">  Hearing thresholds in dB HL to accompany air conduction
    /// frequencies provided. 125 and 8000 Hz threshold values are optional and can take a value between -10 and 120 dB HL. 250
    /// to 6000 Hz thresholds must contain values between -10 and 110 dB HL and are required fields.
    /// Additionally, a valid hearing threshold value must be present for 500 and 2000 Hz in order to function properly.
    /// </param>
    /// <param name="bcFreq"> Frequencies in Hz for bone conduction thresholds provided. Values range between 125 and 8000
    /// Hz. Frequencies with no threshold have a value of 999.</param>
    /// <param name="bcHL"> Hearing thresholds in dB HL to accompany bone conduction
    /// frequencies provided. 125 and 8000 Hz threshold values are optional and can take a value between -10 and 110
    /// dB HL. 250, 4000, and 6000 Hz thresholds must contain values between -10 and 100 dB HL and are optional fields.
    /// 500 and 2000 Hz must contain values between -10 and 100 dB HL and are required fields.
    /// </param>
    public AudiometricThresholds(
        double[] acFreq, double[] acHL,
        double[] bcFreq, double[] bcHL)
    {
        if (acFreq.Length != acHL.Length)
        {
            throw new ApiException(ApiErrorCode.AcFreqThresholdMismatch,
                "Number of AC frequencies and AC thresholds must agree.");
        }

        if (bcFreq.Length != bcHL.Length)
        {
            throw new ApiException(ApiErrorCode.BcFreqThresholdMismatch,
                "Number of BC frequencies and BC thresholds must agree.");
        }

        // Strip invalid thresholds based off null threshold value (for error checking at this level)
        int[] validACVals = [.. acHL.Select((v, i) => new { v, i }).Where(v => v.v != 999).Select(v => v.i)];
        // Bone conduction is filtered by the same 999 rule, and it is done independently of air
        // conduction, so the two ears' lists can end up different lengths.
        int[] validBCVals = [.. bcHL.Select((v, i) => new { v, i }).Where(v => v.v != 999).Select(v => v.i)];

        // Strip invalid thresholds based off null threshold value (store valid values)
        this.acFreq = [.. acFreq.Where((v, index) => validACVals.Contains(index))];
        this.acHL = [.. acHL.Where((v, index) => validACVals.Contains(index))];
        this.bcFreq = [.. bcFreq.Where((v, index) => validBCVals.Contains(index))];
        this.bcHL = [.. bcHL.Where((v, index) => validBCVals.Contains(index))];

        // Check requirements for number of valid hearing thresholds, and
        if (this.acFreq.Length < 2)
        {
            throw new ApiException(ApiErrorCode.TooFewAcThresholds,
                "At least two AC threshold values must be provided.");
        }

        if (this.acFreq.Length >= 2 && (!this.acFreq.Contains(500) || !this.acFreq.Contains(2000)))
        {
            throw new ApiException(ApiErrorCode.MissingRequiredFrequencies,
                "AC values at 500 and 2000 Hz are required.");
        }

        // An empty bone conduction list after filtering is allowed and means no air-bone gap. A
        // single entry is rejected because it cannot be interpolated.
        if (this.bcFreq.Length == 1)
        {
            throw new ApiException(ApiErrorCode.TooFewBcThresholds,
                "At least two BC threshold values must be provided " +
                "in order to specify bone conduction thresholds.");
        }

        // This check runs only when two or more bone conduction values survived filtering.
        if (this.bcFreq.Length >= 2 && (!this.bcFreq.Contains(500) || !this.bcFreq.Contains(2000)))
        {
            throw new ApiException(ApiErrorCode.MissingRequiredFrequencies,
                "BC values at 500 and 2000 Hz are required.");
        }
    }

    /// <summary>
    /// Clone goes through the four-array constructor, so the copy is validated again. The arrays
    /// already had their 999 entries removed, so the filter step leaves them unchanged.
    /// </summary>
    internal AudiometricThresholds Clone()
    {
        return new AudiometricThresholds(
            (double[])this.acFreq.Clone(), (double[])acHL.Clone(),
            (double[])bcFreq.Clone(), (double[])bcHL.Clone());
    }

    /// <summary>
    /// Calculates the audiometric air-bone gap data for the 9 test frequencies
    /// suitable for use in the main body of the fitting rationale. Values are computed
    /// by taking the air-bone gaps (ABGs) at each frequency; when they have to be
    /// interpolated to the test frequencies, the interior values are smoothed.
    /// </summary>
    /// <returns>Returns a double[] containing 9 values for each ABG at each test frequency. </returns>
    internal double[] GetABValues()
    {
        // No bone conduction data means a zero gap at every one of the nine test frequencies, so
        // HStd and BCHLStd then equal ACHLStd.
        if (bcHL.Length == 0)
        {
            return new double[9] { 0, 0, 0, 0, 0, 0, 0, 0, 0 };
        }
        else
        {
            // The value 999 marks a test frequency with no gap. A gap is filled in only where both
            // air and bone conduction were measured at a mapped frequency.
            double[] measuredABG = new double[] { 999, 999, 999, 999, 999, 999, 999, 999, 999 };
            foreach (double f in bcFreq)
            {
                if (NL3Constants.HztoHLFreqMap.TryGetValue(f, out int index) &&
                    acFreq.Contains(f))
                {
                    measuredABG[index] = acHL[Array.IndexOf(acFreq, f)]
                        - bcHL[Array.IndexOf(bcFreq, f)];
                }
            }
            // Strip invalid thresholds based on null threshold value:
            int[] validABGVals = [.. measuredABG.Select((v, i) => new { v, i }).Where(v => v.v != 999).Select(v => v.i)];
            double[] freqHLvals = [.. NL3Constants.HLFrequencyValues.Where((v, index) => validABGVals.Contains(index))];
            measuredABG = [.. measuredABG.Where((v, index) => validABGVals.Contains(index))];

            // 125 Hz is not in the frequency map, so it is added separately at the front, but only
            // when both air and bone conduction exist there.
            if (acFreq.Contains(125) && bcFreq.Contains(125))
            {
                double[] fh = [125];
                freqHLvals = [.. fh.Concat(freqHLvals)];
                fh[0] = acHL[Array.IndexOf(acFreq, 125)] - bcHL[Array.IndexOf(bcFreq, 125)];
                measuredABG = [.. fh.Concat(measuredABG)];
            }
            // When the gaps already cover exactly the standard frequencies, they are returned
            // unsmoothed.
            if (NL3Constants.StdFrequencyValues.SequenceEqual(freqHLvals))
            {
                return (double[])measuredABG.Clone();
            }
            else
            {
                // Otherwise the gaps are interpolated onto the nine frequencies. The interior
                // points 1 to 7 are then smoothed with 0.25/0.5/0.25 weights, and the end points
                // are left unchanged. For example, neighbours 10, 20 and 30 give 20.
                double[] interpolatedABG = Utils.ConvertToNLFreqsPchip(freqHLvals, measuredABG);
                // Results go into a separate buffer first, so every point is smoothed from the
                // unsmoothed values rather than from neighbours that were already updated.
                double[] smoothABG = new double[interpolatedABG.Length];
                for (int i = 1; i < 8; i++)
                {
                    smoothABG[i] = (0.25 * interpolatedABG[i - 1])
                        + 0.5 * interpolatedABG[i]
                        + 0.25 * interpolatedABG[i + 1];
                }
                for (int i = 1; i < 8; i++)
                {
                    interpolatedABG[i] = smoothABG[i];
                }
                return interpolatedABG;
            }
        }
    }

    /// <summary>
    /// The module that corresponds to the AudiometricThresholds object.
    /// This property cannot be set by the user.
    /// </summary>
    internal NL3Module Module { get => module; set => module = value; }

    /// <summary>
    /// The air conduction frequency values corresponding to the user-provided air
    /// conduction threshold values (valid range: 125 Hz - 8000 Hz)
    /// </summary>
    public double[] ACFreq { get => acFreq ?? []; set => acFreq = value; }

    /// <summary>
    /// The air conduction hearing thresholds in dB HL (valid range: -10 dB - 120 dB).
    /// </summary>
    public double[] ACHL { get => acHL ?? []; set => acHL = value; }

    /// <summary>
    /// The bone conduction frequency values corresponding to the user-provided
    /// bone conduction threshold values (valid range: 125 Hz - 8000 Hz).
    /// </summary>
    public double[] BCFreq { get => bcFreq ?? []; set => bcFreq = value; }

    /// <summary>
    /// The bone conduction hearing thresholds in dB HL (valid range: -10 dB - 110 dB).
    /// </summary>
    public double[] BCHL { get => bcHL ?? []; set => bcHL = value; }

    /// <summary>
    /// The air conduction thresholds after being standardized to the test levels.
    /// Is not used for computing REIG or REAG but only for checking for missing
    /// or invalid (i.e. less than -10 dB) thresholds.
    /// </summary>
    internal double[] ACHLStd => Utils.ConvertToNLFreqsLinear(acFreq, acHL);

    /// <summary>
    /// The bone conduction thresholds after being standardized to the test levels.
    /// Is not used for computing REIG or REAG but only for checking for missing
    /// or invalid (i.e. less than -10 dB) thresholds.
    /// </summary>
    internal double[] BCHLStd
    {
        get
        {
            // The bone threshold is taken as the air threshold minus the gap, and both are
            // recomputed every time this is read. It is not taken from the measured bone values
            // directly.
            double[] brtStd = new double[ACHLStd.Length];
            for (int i = 0; i < ACHLStd.Length; i++)
            {
                brtStd[i] = ACHLStd[i] - ABGStd[i];
            }
            return brtStd;
        }
    }

    /// <summary>
    /// The air-bone gap per frequency (done by GetABValues), standardized to
    /// the test levels.
    /// </summary>
    internal double[] ABGStd => GetABValues();

    /// <summary>
    /// The hearing thresholds in HL, after being standardized to the test levels.
    /// Used for calculations.
    /// </summary>
    internal double[] HStd
    {
        get
        {
            double[] result = new double[ACHLStd.Length];
            for (int i = 0; i < ACHLStd.Length; i++)
            {
                // Values are clamped at 0 dB so that a gap larger than the air threshold cannot
                // give a negative hearing level.
                result[i] = Math.Max(0, ACHLStd[i] - ABGStd[i]);
            }
            return result;
        }
    }

    /// <summary>
    /// Air conduction hearing thresholds after being converted to ANSI. Deprecated. Used for REIG, REAG, and
    /// SSPL90 calculations.
    /// </summary>
    internal double[] ACHLTHOB => Utils.ConvertToTOF(ACHLStd, module);

    /// <summary>
    /// Bone conduction hearing thresholds after being converted to ANSI. Deprecated. Used for REIG, REAG, and
    /// SSPL90 calculations.
    /// </summary>
    internal double[] BCHLTHOB => Utils.ConvertToTOF(BCHLStd, module);

    /// <summary>
    /// Air-bone gap values after being converted to ANSI. Deprecated. Used for REIG, REAG, and
    /// SSPL90 calculations.
    /// </summary>
    internal double[] ABGTHOB => Utils.ConvertToTOF(ABGStd, module);

    /// <summary>
    /// Hearing thresholds in HL after being converted to ANSI. Deprecated. Used for REIG, REAG, and
    /// SSPL90 calculations.
    /// </summary>
    internal double[] HTHOB => Utils.ConvertToTOF(HStd, module);

    /// <summary>
    /// Four-frequency average of the standardized hearing thresholds. Used for REIG, REAG, and SSPL90 calculations.
    /// </summary>
    internal double HStd4FA => (HStd[2] + HStd[3] + HStd[4] + HStd[6]) / 4;

    /// <summary>
    /// Hearing thresholds after being converted to SPL (_db_) via REDD. Deprecated, as the
    /// constructor should only accept Hearing Threshold levels (HTL). Used in parallel fitting
    /// calculations and checked to be present before REIG, REAG, and SSPL90 calculations.
    /// </summary>
    internal double[] ACHLSPL
    {
        get
        {
            double[] spl = new double[ACHLTHOB.Length];
            for (int i = 0; i < ACHLTHOB.Length; i++)
            {
                // This is an element-wise sum, so the converted thresholds and the REDD table have
                // to be the same length.
                spl[i] = ACHLTHOB[i] + redd[i];
            }
            return spl;
        }
    }

    /// <summary>
    /// Similar to C#'s ToString method (which returns the calling object's class name)
    /// This is overwritten to return extended class information. In this case, this method
    /// returns each parameter of the AudiometricThresholds class and the object's values in big-endian.
    /// <para> Example output:</para>
    /// <para> AudiometricThresholds</para>
    /// <para> ACFreq:
    /// [250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000]</para>
    /// <para> ACHL:
    /// [40, 45, 50, 55, 60, 55, 50, 40, 35]</para>
    /// <para> BCFreq: [250, 500, 750, 1000]</para>
    /// <para> BCHL: [45, 50, 55, 60]</para>
    /// </summary>
    /// <returns>A string containing AudiometricThresholds parameter names and values as well as the class name
    /// it is created in. Each parameter name and value are printed on a new line in big-endian format.</returns>
    public override string ToString()
    {
        return $"{nameof(AudiometricThresholds)}\n"
            + $" {nameof(ACFreq)}:\t\t[{string.Join(", ", ACFreq.Select(f => f.ToString(CultureInfo.InvariantCulture)))}]\n"
            + $" {nameof(ACHL)}:\t\t[{string.Join(", ", ACHL.Select(f => f.ToString(CultureInfo.InvariantCulture)))}]\n"
            + $" {nameof(BCFreq)}:\t\t[{string.Join(", ", BCFreq.Select(f => f.ToString(CultureInfo.InvariantCulture)))}]\n"
            + $" {nameof(BCHL)}:\t\t[{string.Join(", ", BCHL.Select(f => f.ToString(CultureInfo.InvariantCulture)))}]\n";
    }

}
