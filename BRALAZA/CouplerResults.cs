namespace BRALAZA;

/// <summary>
/// Struct that comprises a <see cref="NALNL3Wrapper"/> object's
/// <see cref="NALNL3Wrapper.RECDResults"/>.
/// </summary>
public readonly struct CouplerResults
{
    /// <summary>
    /// The stored references can be null in a default struct.
    /// </summary>
    private readonly CouplerTargets ctLeft; //!< Left Ear Coupler.
    private readonly CouplerTargets ctRight; //!< Right Ear Coupler.

    /// <summary>
    /// Constructor for the CouplerResults struct. Returned from <see cref="NALNL3Wrapper.RECDResults"/>,
    /// as well as fitting functions.
    /// </summary>
    public CouplerResults(CouplerTargets ctLeft, CouplerTargets ctRight)
    {
        this.ctLeft = ctLeft;
        this.ctRight = ctRight;
    }

    /// <summary>
    /// <see cref="CouplerTargets"/> object that contains left-ear input levels in dB SPL and
    /// left-ear coupler values.
    /// </summary>
    public CouplerTargets CouplerTargetsLeft => ctLeft;

    /// <summary>
    /// <see cref="CouplerTargets"/> object that contains right-ear input levels in dB SPL and
    /// right-ear coupler values.
    /// </summary>
    public CouplerTargets CouplerTargetsRight => ctRight;

    /// <summary>
    /// Similar to C#'s ToString method (which returns the calling object's class name)
    /// This is overwritten to return extended class information. In this case, this method
    /// returns the CouplerResults object's values in big-endian.
    /// </summary>
    /// <returns>A string containing the CouplerResults object's values and parameter
    /// names in big-endian format.</returns>
    public override string ToString()
    {
        // The header prints the name CouplerTargets, not the name of this struct.
        return $"{nameof(CouplerTargets)}\n--------------\n {nameof(CouplerTargetsLeft)}:\t{CouplerTargetsLeft}\n {nameof(CouplerTargetsRight)}:\t{CouplerTargetsRight}\n";
    }
}

/// <summary>
/// Class that stores values associated with an individual Coupler output. This
/// is primarily used when generating a fitting via
/// <see cref="NALNL3Wrapper.Fit"/>. In this case, it stores the individual generated 2CC and
/// ear simulator results per input level, as well as their corresponding
/// input levels and frequencies.
/// </summary>
public class CouplerTargets
{
    private readonly double[] levels;
    private readonly double[,] twoccValues;
    private readonly double[,] earsimValues;
    private readonly double[] ssplValues;
    private readonly double[] frequencies = (double[])NL3Constants.ThobFrequencyValues.Clone();

    /// <summary>
    /// All fields stay null here. The getters below return empty arrays in that case.
    /// </summary>
    internal CouplerTargets() { }

    /// <summary>
    /// Constructor for the CouplerTargets class. Returned from
    /// <see cref="BRALAZA.CouplerResults.CouplerTargetsLeft"/> and <see cref="BRALAZA.CouplerResults.CouplerTargetsRight"/>.
    /// </summary>
    public CouplerTargets(double[] levels,
                          double[,] twoccValues,
                          double[,] earsimValues,
                          double[] ssplValues)
    {
        // Unlike RealEarTargets, this public constructor does not check matrix rows against
        // levels. A null argument throws at Clone.
        this.levels = (double[])levels.Clone();
        this.twoccValues = (double[,])twoccValues.Clone();
        this.earsimValues = (double[,])earsimValues.Clone();
        this.ssplValues = (double[])ssplValues.Clone();
    }

    /// <summary>
    /// The levels (in dB SPL) for which 2CC and Ear Simulator values have been calculated.
    /// </summary>
    public double[] Levels => levels ?? [];

    /// <summary>
    /// The frequencies (in Hz) for which 2CC and Ear Simulator values have been calculated.
    /// Should contain 250 Hz through 6000 Hz.
    /// </summary>
    public double[] Frequencies => frequencies;

    /// <summary>
    /// The 2CC input levels (dB) as an N x M matrix, where each row
    /// corresponds to <see cref="Levels"/> and each column corresponds to <see cref="Frequencies"/>.
    /// Rows are accessed via the Levels array and columns are accessed via the Frequencies array.
    /// </summary>
    public double[,] TwoCCValues => twoccValues ?? new double[0, 0];

    /// <summary>
    /// The Ear Simulator input levels (dB) as an N x M matrix, where each row
    /// corresponds to <see cref="Levels"/> and each column corresponds to <see cref="Frequencies"/>.
    /// Rows are accessed via the Levels array and columns are accessed via the Frequencies array.
    /// </summary>
    public double[,] EarSimulatorValues => earsimValues ?? new double[0, 0];

    /// <summary>
    /// The SSPL90 input levels (dB) at the set frequencies, where each column corresponds to <see cref="Frequencies"/>.
    /// Columns are accessed via this array.
    /// </summary>
    public double[] SSPLValues => ssplValues ?? [];
}
