/*
 * Contract for signal playback: output and signal type, frequency, level with a read-only
 * MaxLevel, the ear output enabled, and IsPlaying. It also covers per-channel input gain, per-ear
 * equalization and compressor parameters, which are nullable in SetCompressor.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public interface IPlaybackControl
    {
        OutputType OutputType { get; set; }

        SignalType SignalType { get; set; }

        int Frequency { get; set; }

        double Level { get; set; }

        double MaxLevel { get; }

        Earside EnableOutput { get; set; }

        bool IsPlaying { get; }

        void SetInputGain(double gain, int channel);

        double GetInputGain(int channel);

        void SetOutputEqualization(IEqualization equalization, Earside earside);

        void SetCompressor(double? threshold, double? ratio, double? gain, double? attackTime, double? releaseTime);
    }
}
