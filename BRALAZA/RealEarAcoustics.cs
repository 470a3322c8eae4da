namespace BRALAZA;

/// <summary>
/// Struct that comprises a <see cref="NALNL3Wrapper"/> object's
/// <see cref="REUR"/> property.
/// </summary>
public struct RealEarAcoustics
{
    /// <summary>
    /// <see cref="RealEarAcoustics"/> constructor. Defaults both <see cref="REUR"/> objects
    /// to null if not provided.
    /// </summary>
    /// <param name="reurLeft"> The <see cref="REUR"/> measurement for the left-ear <see cref="NALNL3Wrapper"/>. </param>
    /// <param name="reurRight"> The <see cref="REUR"/> measurement for the right-ear <see cref="NALNL3Wrapper"/>.</param>
    public RealEarAcoustics(REUR? reurLeft = null, REUR? reurRight = null)
    {
        // Either REUR can be left null when only one ear is measured.
        this.REURLeft = reurLeft;
        this.REURRight = reurRight;
    }

    /// <summary>
    /// The real ear unaided response measurement for the left-ear <see cref="NALNL3Wrapper"/>.
    /// </summary>
    public REUR? REURLeft { get; set; }

    /// <summary>
    /// The real ear unaided response measurement for the right-ear <see cref="NALNL3Wrapper"/>.
    /// </summary>
    public REUR? REURRight { get; set; }

    /// <summary>
    /// Similar to C#'s ToString method (which returns the calling object's class name)
    /// This is overwritten to return extended class information. In this case, this method
    /// returns the RealEarAcoustics struct's values in big-endian.
    /// </summary>
    /// <returns> A string containing the RealEarAcoustics struct's values and parameter
    /// names in big-endian format.</returns>
    public override string ToString()
    {
        // A null REUR prints as empty text.
        return $"RealEarAcoustics\n" +
            $"----------------\n" +
            $" REURLeft:\t{REURLeft}\n" +
            $" REURRight:\t{REURRight}\n";
    }
}
