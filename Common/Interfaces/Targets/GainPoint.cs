namespace Common.Interfaces.Targets
{
    /// <summary>A gain (dB) at a frequency (Hz); equal when both are equal.</summary>
    public record GainPoint(int Frequency, double Gain);
}
