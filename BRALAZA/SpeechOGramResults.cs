namespace BRALAZA;

/// <summary>
/// Struct that comprises a <see cref="NALNL3Wrapper"/> object's
/// <see cref="NALNL3Wrapper.SpeechOGramResults"/> property.
/// </summary>
public readonly struct SpeechOGramResults
{
    /// <summary>
    /// These fields hold speech targets, although the names are the same ones used for the real-ear
    /// fields.
    /// </summary>
    private readonly SpeechOGramTargets retLeft; //!< Left Ear Speech targets.
    private readonly SpeechOGramTargets retRight; //!< Right Ear Speech targets.

    /// <summary>
    /// Constructor for the SpeechOGramResults struct. Returned from
    /// <see cref="NALNL3Wrapper.SpeechOGramResults"/>, as well as fitting functions.
    /// </summary>
    public SpeechOGramResults(SpeechOGramTargets retLeft, SpeechOGramTargets retRight)
    {
        this.retLeft = retLeft;
        this.retRight = retRight;
    }

    /// <summary>
    /// <see cref="SpeechOGramTargets"/> object that contains left-ear Speech-O-Gram values
    /// and is created after calling <see cref="NALNL3Wrapper.Fit"/>.
    /// </summary>
    public SpeechOGramTargets SpeechTargetsLeft => retLeft;

    /// <summary>
    /// <see cref="SpeechOGramTargets"/> object that contains right-ear Speech-O-Gram values
    /// and is created after calling <see cref="NALNL3Wrapper.Fit"/>.
    /// </summary>
    public SpeechOGramTargets SpeechTargetsRight => retRight;

    /// <summary>
    /// Similar to C#'s ToString method (which returns the calling object's class name)
    /// This is overwritten to return extended class information. In this case, this method
    /// returns the SpeechOGramResults object's values in big-endian.
    /// </summary>
    /// <returns>A string containing the SpeechOGramResults object's values and parameter
    /// names in big-endian format.</returns>
    public override string ToString()
    {
        // The header prints the name SpeechOGramTargets, not the name of this struct.
        return $"{nameof(SpeechOGramTargets)}\n--------------\n {nameof(SpeechTargetsLeft)}:\t{SpeechTargetsLeft}\n {nameof(SpeechTargetsRight)}:\t{SpeechTargetsRight}\n";
    }
}

/// <summary>
/// Class that stores values associated with an individual speech test output. This
/// is primarily used when generating a fitting via
/// <see cref="NALNL3Wrapper.Fit"/>. In this case, it stores the individual
/// generated Speech-O-Gram per input level, as well as their corresponding
/// input levels and frequencies.
/// </summary>
public class SpeechOGramTargets
{
    private readonly double[] levels;
    private readonly double[,] speechRMSValues;
    private readonly double[,] speechMinValues;
    private readonly double[,] speechMaxValues;
    private readonly double[] thresholdValues;
    private readonly double[] frequencies = (double[])NL3Constants.ThobFrequencyValues.Clone();

    /// <summary>
    /// The row counts are not checked against levels. Every input is cloned, so a null argument
    /// throws.
    /// </summary>
    internal SpeechOGramTargets(double[] levels,
                                double[,] speechRMSValues,
                                double[,] speechMinValues,
                                double[,] speechMaxValues,
                                double[] thresholdValues)
    {
        this.levels = (double[])levels.Clone();
        this.speechRMSValues = (double[,])speechRMSValues.Clone();
        this.speechMinValues = (double[,])speechMinValues.Clone();
        this.speechMaxValues = (double[,])speechMaxValues.Clone();
        this.thresholdValues = (double[])thresholdValues.Clone();
    }

    /// <summary>
    /// This leaves all arrays null, and the getters replace them with empty arrays.
    /// </summary>
    internal SpeechOGramTargets() { }

    /// <summary>
    /// The levels (in dB SPL) for which Speech values have been calculated.
    /// </summary>
    public double[] Levels => levels ?? [];

    /// <summary>
    /// The frequencies (in Hz) for which Speech values have been calculated.
    /// Should contain 250 Hz through 6000 Hz.
    /// </summary>
    public double[] Frequencies => frequencies;

    /// <summary>
    /// The calculated speech test RMS values in dBSPL with final fitting values (i.e., IXRETEC's
    /// final recommended gain), as an N x M matrix. Each row
    /// corresponds to <see cref="Levels"/> (each input's respective level)
    /// and each column corresponds to <see cref="Frequencies"/>. Rows are accessed via the
    /// Levels array and columns are accessed via the Frequencies array.
    /// </summary>
    public double[,] SpeechRMSValues => speechRMSValues ?? new double[0, 0];

    /// <summary>
    /// The calculated speech test Minimum values in dBSPL, factoring in the final fitting
    /// values  (i.e., IXRETEC's final recommended gain),
    /// as an N x M matrix. Each row corresponds to <see cref="Levels"/> (each input's respective level)
    /// and each column corresponds to <see cref="Frequencies"/>. Rows are accessed via the Levels array
    /// and columns are accessed via the Frequencies array
    /// </summary>
    public double[,] SpeechMinValues => speechMinValues ?? new double[0, 0];

    /// <summary>
    /// The calculated speech test Maximum values in dBSPL, factoring in the final fitting
    /// values (i.e., IXRETEC's final recommended gain),
    /// as an N x M matrix. Each row corresponds to <see cref="Levels"/> (each input's respective level)
    /// and each column corresponds to <see cref="Frequencies"/>. Rows are accessed
    /// via the Levels array and columns are accessed via the Frequencies array.
    /// </summary>
    public double[,] SpeechMaxValues => speechMaxValues ?? new double[0, 0];

    /// <summary>
    /// The calculated audible HTL values, the minimum input levels of the speech test,
    /// factouring in the IXRETEC NL3 targeting algorithm,
    /// at which each frequency value is   audible at per input level.
    /// </summary>
    public double[] ThresholdValues => thresholdValues ?? [];
}
