namespace BRALAZA;

/// <summary>
/// Struct that comprises a <see cref="NALNL3Wrapper"/> object's
/// <see cref="NALNL3Wrapper.REIGResults"/> and <see cref="NALNL3Wrapper.REAGResults"/>
/// properties.
/// </summary>
public readonly struct RealEarResults
{
    /// <summary>
    /// Both ears are stored by reference, and either can be null when the struct is default.
    /// </summary>
    private readonly RealEarTargets retLeft; //!< Left Ear RealEars.
    private readonly RealEarTargets retRight; //!< Right Ear RealEars.

    /// <summary>
    /// Constructor for the RealEarResults struct. Returned from <see cref="NALNL3Wrapper.REIGResults"/>
    /// and <see cref="NALNL3Wrapper.REAGResults"/>, as well as fitting functions.
    /// </summary>
    public RealEarResults(RealEarTargets retLeft, RealEarTargets retRight)
    {
        this.retLeft = retLeft;
        this.retRight = retRight;
    }

    /// <summary>
    /// <see cref="RealEarTargets"/> object that contains left-ear REIG and REAG values, its respective input
    /// levels in dB SPL, and the test 1/3 octave-band frequencies in Hz.
    /// </summary>
    public RealEarTargets RealEarTargetsLeft => retLeft;

    /// <summary>
    /// <see cref="RealEarTargets"/> object that contains right-ear REIG and REAG values, its respective input
    /// levels in dB SPL, and the test 1/3 octave-band frequencies in Hz.
    /// </summary>
    public RealEarTargets RealEarTargetsRight => retRight;

    /// <summary>
    /// Similar to C#'s ToString method (which returns the calling object's class name)
    /// This is overwritten to return extended class information. In this case, this method
    /// returns the RealEarResults object's values in big-endian.
    /// </summary>
    /// <returns>A string containing the RealEarResults object's values and parameter
    /// names in big-endian format.</returns>
    public override string ToString()
    {
        // The header prints the name RealEarTargets, not the name of this struct.
        return $"{nameof(RealEarTargets)}\n--------------\n {nameof(RealEarTargetsLeft)}:\t{RealEarTargetsLeft}\n {nameof(RealEarTargetsRight)}:\t{RealEarTargetsRight}\n";
    }
}

/// <summary>
/// A class that stores values associated with an individual RealEars output. This is
/// primarily used when generating a fitting via
/// <see cref="NALNL3Wrapper.Fit"/>. In this case, it stores the individual
/// generated REIG and REAG results per input level, as well as their corresponding
/// input levels and frequencies.
/// </summary>
public class RealEarTargets
{
    private readonly double[] levels;
    private readonly double[,] reigValues;
    private readonly double[,] reagValues;
    private readonly double[] resrValues;
    private readonly double[] frequencies = (double[])NL3Constants.ThobFrequencyValues.Clone();

    /// <summary>
    /// REIG and REAG must each have one row per level. The number of columns is not checked against
    /// Frequencies, and the RESR length is not checked at all.
    /// </summary>
    internal RealEarTargets(double[] levels, double[,] reigValues, double[,] reagValues, double[] resrValues)
    {
        if (reigValues.GetLength(0) != levels.Length)
        {
            throw new ApiException(ApiErrorCode.ReigDimensionMismatch,
                                "Number of levels and number of rows in REIG array do not match.");
        }

        if (reagValues.GetLength(0) != levels.Length)
        {
            throw new ApiException(ApiErrorCode.ReagDimensionMismatch,
                                "Number of levels and number of rows in REAG array do not match.");
        }

        // The inputs are copied defensively, so later changes made by the caller do not reach the
        // stored results.
        this.levels = (double[])levels.Clone();
        this.reigValues = (double[,])reigValues.Clone();
        this.reagValues = (double[,])reagValues.Clone();
        this.resrValues = (double[])resrValues.Clone();
    }

    /// <summary>
    /// The empty constructor leaves every array null. The getters return empty arrays in that case
    /// instead.
    /// </summary>
    internal RealEarTargets() {}

    /// <summary>
    /// The levels (in dB SPL) for which REIG and REAG values have been calculated.
    /// </summary>
    public double[] Levels => levels ?? [];

    /// <summary>
    /// The frequencies (in Hz) for which REIG and REAG values have been calculated.
    /// Should contain 250 Hz through 6000 Hz.
    /// </summary>
    public double[] Frequencies => frequencies;

    /// <summary>
    /// REIG values as an N x M matrix, where each row corresponds to
    /// <see cref="Levels"/> and each column corresponds to <see cref="Frequencies"/>. Rows are accessed
    /// via the Levels array and columns are accessed via the Frequencies array.
    /// </summary>
    public double[,] REIGValues => reigValues ?? new double[0, 0];

    /// <summary>
    /// REAG values as an N x M matrix, where each row corresponds to
    /// <see cref="Levels"/> and each column corresponds to <see cref="Frequencies"/>. Rows are accessed
    /// via the Levels array and columns are accessed via the Frequencies array.
    /// </summary>
    public double[,] REAGValues => reagValues ?? new double[0, 0];

    /// <summary>
    /// RESR values as a double array, where columns correspond to <see cref="Frequencies"/>. Columns are accessed via this array.
    /// </summary>
    public double[] RESRValues => resrValues ?? [];
}
