using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Cores.AudCore
{
    /// <summary>One tinnitus masking signal (a wave at a frequency and hearing level), mixed into channel 0's output.</summary>
    public class TinnitusSignal : ITinnitusSignal
    {
        private readonly BaseAudiometer m_audiometer;
        private readonly TinnitusControl m_control;
        private int m_frequency = 1000;
        private double m_level;
        private readonly double[] m_levelOffsets = new double[2];
        private readonly double[] m_maxLevels = new double[2];

        public TinnitusSignal(BaseAudiometer audiometer, TinnitusControl control)
        {
            m_audiometer = audiometer;
            m_control = control;
            UpdateMaxLevels();
        }

        public int Frequency
        {
            get { return m_frequency; }
            set { m_frequency = value; m_control.Update(); }
        }

        public double Level
        {
            get { return m_level; }
            set { m_level = value; m_control.Update(); }
        }

        /// <summary>The highest level the output reaches at any frequency up to the control's MaxFrequency.</summary>
        public double GetMaxLevel(Earside earside)
        {
            return m_maxLevels[earside.Index()];
        }

        public double GetLevelOffset(Earside earside)
        {
            return m_levelOffsets[earside.Index()];
        }

        /// <summary>The output level of the signal: its level plus the transducer's offset at its frequency.</summary>
        internal double GetCompensatedLevel(Earside earside)
        {
            return m_level + m_audiometer.CalculateTargetOffset(m_control.SignalChannel, earside, m_control.Transducer, m_frequency, SignalType.Wave, AudioMode.Playback);
        }

        internal void SetExternalLevelOffset(Earside earside, double offset)
        {
            m_levelOffsets[earside.Index()] = offset;
        }

        internal void UpdateMaxLevels()
        {
            for (int i = 0; i < 2; i++)
                m_maxLevels[i] = -m_control.GetMaxOffset((Earside)i);
        }

        public void Dispose()
        {
        }
    }
}
