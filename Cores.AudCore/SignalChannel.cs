/*
 * Represents one signal channel of an audiometer. Every settable property goes through Set. When
 * SetProperty reports a real change, Set ORs that property's flag into the audiometer's shared
 * m_globalUpdateFlags and calls the audiometer's Update. Setting a value equal to the current one
 * therefore raises nothing and requests no update. Equalization has no setter; SetEqualization
 * takes the same path and names the property explicitly.
 */
using System.Runtime.CompilerServices;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.AudCore
{
    /// <summary>One output channel of an audiometer; every change marks the audiometer for an update.</summary>
    public class SignalChannel : PropertyChangeHelper, ISignalChannel
    {
        private readonly BaseAudiometer m_audiometer;
        private SignalType m_signalType;
        /// <summary>
        /// Frequency starts at 1000; every other field starts at its type's default.
        /// </summary>
        private int m_frequency = 1000;
        private double m_level;
        private bool m_isSignalPresented;
        private double m_inputGain;
        private int m_inputChannel;
        private CompressorData m_compression;
        private IEqualization m_equalization;
        private IOutputChannel m_outputChannel;

        public SignalChannel(BaseAudiometer audiometer)
        {
            m_audiometer = audiometer;
        }

        public SignalType SignalType { get => m_signalType; set => Set(value, ref m_signalType, SignalUpdateFlags.SignalType); }

        public int Frequency { get => m_frequency; set => Set(value, ref m_frequency, SignalUpdateFlags.Frequency); }

        public double Level { get => m_level; set => Set(value, ref m_level, SignalUpdateFlags.Level); }

        public bool IsSignalPresented { get => m_isSignalPresented; set => Set(value, ref m_isSignalPresented, SignalUpdateFlags.Output); }

        public double InputGain { get => m_inputGain; set => Set(value, ref m_inputGain, SignalUpdateFlags.Input); }

        public int InputChannel { get => m_inputChannel; set => Set(value, ref m_inputChannel, SignalUpdateFlags.Input); }

        public CompressorData Compression { get => m_compression; set => Set(value, ref m_compression, SignalUpdateFlags.Compression); }

        public IEqualization Equalization => m_equalization;

        public IOutputChannel OutputChannel { get => m_outputChannel; set => Set(value, ref m_outputChannel, SignalUpdateFlags.Output); }

        public void SetEqualization(IEqualization equalization, int index, bool enable)
        {
            // Passing enable = false stores null, which clears any equalization set before.
            Set(enable ? equalization : null, ref m_equalization, SignalUpdateFlags.Equalization, nameof(Equalization));
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name. SetEqualization is not a
        /// property, so it passes Equalization's name itself.
        /// </summary>
        private void Set<T>(T value, ref T field, SignalUpdateFlags flag, [CallerMemberName] string propertyName = null)
        {
            if (SetProperty(value, ref field, propertyName))
            {
                // Flags accumulate with OR. For example, a Level change (4) followed by a
                // Frequency change (2) leaves 6 set, unless the audiometer has cleared the flags
                // in between.
                m_audiometer.m_globalUpdateFlags |= flag;
                m_audiometer.Update();
            }
        }
    }
}
