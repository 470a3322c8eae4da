namespace BRALAZA;

/// <summary>
/// Struct that comprises a <see cref="NALNL3Wrapper"/> object's
/// <see cref="RECD"/> property.
/// </summary>
public struct CouplerAcoustics
{
    /// <summary>
    /// <see cref="CouplerAcoustics"/> constructor. Defaults both <see cref="RECD"/> objects
    /// to null if not provided.
    /// </summary>
    /// <param name="recdLeft"> The <see cref="RECD"/> input for the left-ear <see cref="NALNL3Wrapper"/> (in dB SPL). </param>
    /// <param name="recdRight"> The <see cref="RECD"/> input for the right-ear <see cref="NALNL3Wrapper"/> (in dB SPL). </param>
    /// <remarks>Valid range for the <see cref="RECD"/> for both ears is -15 dB to 25 dB.<br/>
    /// The <see cref="RECD"/> should be measured in a <see cref="CouplerType.HA2"/> circuit using a laboratory microphone.
    /// </remarks>
    public CouplerAcoustics(RECD? recdLeft = null, RECD? recdRight = null)
    {
        // Either RECD can be left null. The ranges given in the remarks are not enforced here.
        this.RECDLeft = recdLeft;
        this.RECDRight = recdRight;
    }

    /// <summary>
    /// The <see cref="RECD"/> input for the left-ear <see cref="NALNL3Wrapper"/> (in dB SPL).
    /// </summary>
    public RECD? RECDLeft { get; set; }

    /// <summary>
    /// The <see cref="RECD"/> input for the right-ear <see cref="NALNL3Wrapper"/> (in dB SPL).
    /// </summary>
    public RECD? RECDRight { get; set; }

    /// <summary>
    /// Similar to C#'s ToString method (which returns the calling object's class name)
    /// This is overwritten to return extended class information. In this case, this method
    /// returns the CouplerAcoustics struct's values in big-endian.
    /// </summary>
    /// <returns> A string containing the CouplerAcoustics struct's values and parameter
    /// names in big-endian format.</returns>
    public override string ToString()
    {
        // A null RECD prints as empty text.
        return $"CouplerAcoustics\n" +
            $"----------------\n" +
            $" RECDLeft:\t{RECDLeft}\n" +
            $" RECDRight:\t{RECDRight}\n";
    }
}
