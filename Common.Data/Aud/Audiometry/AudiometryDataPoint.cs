using Common.Interfaces.Enums;

namespace Common.Data.Aud.Audiometry
{
    /// <summary>One point of an audiogram: a level (dB HL) at a frequency (Hz).</summary>
    public class AudiometryDataPoint
    {
        public AudiometryDataPoint(int frequency, double level, AudStatus status)
        {
            Frequency = frequency;
            Level = level;
            Status = status;
        }

        public int Frequency { get; }

        public double Level { get; }

        public AudStatus Status { get; }
    }
}
