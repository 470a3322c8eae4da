namespace BRALAZA;

/// <summary>
/// Struct that comprises a <see cref="NALNL3Wrapper"/> object's
/// <see cref="AudiometricThresholds"/> property.
/// </summary>
public struct AudiometricMeasures
{
    /// <summary>
    /// <see cref="AudiometricMeasures"/> constructor. Defaults <see cref="AudiometricThresholds"/> objects
    /// to null if not provided.
    /// </summary>
    /// <param name="thresholdsLeft">
    /// The audiometric hearing thresholds to associate with the left ear. Valid range: -10 dB HL - 120 dB HL
    /// </param>
    /// <param name="thresholdsRight"> The audiometric hearing thresholds to associate with the right ear. Valid range: -10 dB HL - 110 dB HL</param>
    public AudiometricMeasures(
        AudiometricThresholds? thresholdsLeft = null,
        AudiometricThresholds? thresholdsRight = null)
    {
        this.ThresholdsLeft = thresholdsLeft;
        this.ThresholdsRight = thresholdsRight;
    }

    /// <summary>
    /// The audiometric hearing thresholds to associate with the left ear. Valid range: -10 dB HL - 120 dB HL
    /// </summary>
    public AudiometricThresholds? ThresholdsLeft { get; set; }

    /// <summary>
    /// The audiometric hearing thresholds to associate with the right ear. Valid range: -10 dB HL - 110 dB HL
    /// </summary>
    public AudiometricThresholds? ThresholdsRight { get; set; }

    /// <summary>
    /// Similar to C#'s ToString method (which returns the calling object's class name)
    /// This is overwritten to return extended class information. In this case, this method
    /// returns the AudiometricMeasures object's values in big-endian.
    /// </summary>
    /// <returns>A string containing the AudiometricMeasures object's values and parameter
    /// names in big-endian format.</returns>
    public override string ToString()
    {
        // string.Join is given a single object here, so each side prints its ToString output, or
        // empty text when null.
        return $"{nameof(AudiometricMeasures)}\n" +
            $" {nameof(ThresholdsLeft)}:\t\t[{string.Join(", ", ThresholdsLeft)}]\n" +
            $" {nameof(ThresholdsRight)}:\t\t[{string.Join(", ", ThresholdsRight)}]\n";
    }
}
