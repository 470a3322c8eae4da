/*
 * Contract of one audiometer signal channel: the signal's type, frequency, level and presentation
 * state, its input routing and gain, compression, equalization and output, with change
 * notification for bound views.
 */
using System.ComponentModel;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Common
{
    public interface ISignalChannel : INotifyPropertyChanged
    {
        SignalType SignalType { get; set; }

        int Frequency { get; set; }

        double Level { get; set; }

        bool IsSignalPresented { get; set; }

        double InputGain { get; set; }

        int InputChannel { get; set; }

        CompressorData Compression { get; set; }

        IEqualization Equalization { get; }

        IOutputChannel OutputChannel { get; set; }

        void SetEqualization(IEqualization equalization, int index, bool enable);
    }
}
