namespace BRALAZA;

/// <summary>
/// Struct that contains nullable parameters to customize fitting output.
/// </summary>
public struct TargetParameters
{
    /// <summary>
    /// These fields are nullable so that default(TargetParameters) still reports the documented
    /// defaults through the getters.
    /// </summary>
    private double[]? thisLevels;
    private NL3Module? thisModule;
    private CompressionSpeed? thisCompSpeed;
    private double? thisCompThreshold;
    private InputSignalType? inputSignalType;

    /// <summary>
    /// Create an instance of the TargetParameters class to customize the IXRETEC-NL3 fitting algorithm to fit
    /// desired frequencies and levels. Future fittings will be based on these levels and parameters.
    /// </summary>
    /// <param name="levels">The input levels in dB SPL for which prescribed insertion gains will be computed
    /// (valid range: 20 dB SPL - 120 dB SPL). By default, this value is set to [50, 65, 80] dB SPL.</param>
    /// <param name="module">The algorithm module (i.e., adult, millennial). By default, this value is set to <see cref="NL3Module.BRALAZA"/>.</param>
    /// <param name="compressionSpeed">The compression speed. By default,
    /// this value is set to <see cref="CompressionSpeed.Fast"/>.</param>
    /// <param name="compressionThreshold">The Fader-level at which NL3 OPAL compression will begin by default in
    /// <see cref="NL3Module.BRALAZA"/> and  <see cref="NL3Module.Linear"/> modules.
    /// By default, this value is set to 52 dB SPL. For the <see cref="NL3Module.MinimalHearingLoss"/>
    /// module it is always set to 65 dB SPL.
    /// Valid values range from 45 dB SPL - 65 dB SPL.</param>
    /// <param name="inputSignalType">The type of audio signal played in the RealEars analysis. This defaults to <see cref="InputSignalType.Speech"/>.
    /// <see cref="InputSignalType.Speech"/> applies  to older REMs and speech through the computer.
    /// <see cref="InputSignalType.PinkNoise"/> applies to older REMs with pink noise (not recommended).
    /// Also, there are new types, PinkNoiseFlat, PinkNoisePlus, and PinkNoiseMinus for newer REMs. This relates to the
    /// premiphasis tilt correction.
    /// <see cref="InputSignalType.Speech"/> and <see cref="InputSignalType.PinkNoise"/> apply to older REMs. New device types offer pink noise as well as other tilt correction composite
    /// signal options (positive, negative, and flat). Speech and pink noise do not require tilt correction.</param>
    public TargetParameters(double[] levels,
                           NL3Module module = NL3Module.BRALAZA,
                           CompressionSpeed compressionSpeed = CompressionSpeed.Fast,
                           double compressionThreshold = 52,
                           InputSignalType inputSignalType = InputSignalType.Speech)
    {
        thisLevels = levels;
        thisModule = module;
        thisCompSpeed = compressionSpeed;
        if (module == NL3Module.MinimalHearingLoss)
        {
            // The minimal hearing loss module forces 65 here, and compressionThreshold is ignored.
            // The property setter can still override it afterwards.
            thisCompThreshold = 65;
        }
        else
        {
            thisCompThreshold = compressionThreshold;
        }
        this.inputSignalType = inputSignalType;
    }

    /// <summary>
    /// The input levels in dB SPL for which prescribed insertion gains will
    /// be computed (valid range: 20 dB SPL - 120 dB SPL). By default,
    /// this value is set to [50, 65, 80] dB SPL.
    /// </summary>
    public double[] Levels
    {
        get
        {
            // When nothing is set, a new default array is returned on every read. Writing into
            // that array is not stored.
            return thisLevels ?? [50, 65, 80];
        }

        set
        {
            thisLevels = value;
        }
    }

    /// <summary>
    /// The algorithm module (e.g., <see cref="NL3Module.BRALAZA"/>). By default, this
    /// value is set to <see cref="NL3Module.BRALAZA"/> if not otherwise specified.
    /// </summary>
    public NL3Module Module
    {
        get
        {
            return thisModule ?? NL3Module.BRALAZA;
        }

        set
        {
            thisModule = value;
        }
    }

    /// <summary>
    /// The compression speed. By default,
    /// this value is set to <see cref="CompressionSpeed.Fast"/>.
    /// </summary>
    public CompressionSpeed CompressionSpeed
    {
        get
        {
            return thisCompSpeed ?? CompressionSpeed.Fast;
        }

        set
        {
            thisCompSpeed = value;
        }
    }
    /// <summary>
    /// The Fader-level at which NL3 OPAL compression will begin by default
    /// in <see cref="NL3Module.BRALAZA"/> and  <see cref="NL3Module.Linear"/> modules.
    /// By default, this value is set to 52 dB SPL. When constructed with the
    /// <see cref="NL3Module.MinimalHearingLoss"/> module, the compression threshold value
    /// is set to 65 dB SPL.
    /// </summary>
    public double CompressionThreshold
    {
        get
        {
            // This default of 52 applies only to a struct that was never constructed. The module
            // rule in the constructor is not applied here.
            return thisCompThreshold ?? 52;
        }

        set
        {
            thisCompThreshold = value;
        }
    }

    /// <summary>
    /// The type of audio signal played in the RealEars analysis.
    /// The option <see cref="InputSignalType.Speech"/> applies  to older REMs and speech through the computer.
    /// The option <see cref="InputSignalType.PinkNoise"/> applies to older REMs with pink noise (not recommended).
    /// Also, there are new types, PinkNoiseFlat, PinkNoisePlus, and PinkNoiseMinus for newer REMs. This relates to the
    /// premiphasis tilt correction.
    /// </summary>
    public InputSignalType InputSignalType
    {
        get
        {
            return inputSignalType ?? InputSignalType.Speech;
        }

        set
        {
            inputSignalType = value;
        }
    }

    /// <summary>
    /// Similar to C#'s ToString method (which returns the calling object's class name)
    /// This is overwritten to return extended class information. In this case, this method
    /// prints each parameter name and its non-null default values.
    /// </summary>
    /// <returns>A string containing each non-null TargetParameters parameter and its
    /// default value (in big-endian). </returns>
    public override string ToString()
    {
        // InputSignalType is not included in this output.
        return $"TargetParams\n"
                + $"  Levels:\t\t{string.Join(", ", Levels)}\n"
                + $"  Module:\t\t{Module}\n"
                + $"  CompressionSpeed:\t{CompressionSpeed}\n"
                + $"  CompressionThreshold:\t{CompressionThreshold}\n";
    }
}
