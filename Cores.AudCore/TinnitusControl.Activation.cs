/*
 * Activates the tinnitus control. Activate saves the audiometer's audio mode, switches to
 * playback, creates the audio mux once, subscribes to channel 0's property changes, then computes
 * offsets and pushes the signals. A second call returns early, so neither the saved mode nor the
 * subscription is repeated.
 */
using Common.Interfaces.Enums;
using Pix;

namespace Cores.AudCore
{
    public partial class TinnitusControl
    {
        /// <summary>Keeps the audiometer's audio mode for Deactivate, switches to playback and follows channel 0's output.</summary>
        public virtual unsafe void Activate()
        {
            if (m_isActive)
                return;
            m_audioMode = m_audiometer.AudioMode;
            m_audiometer.AudioMode = AudioMode.Playback;
            if (m_muxProducer == null)
                m_muxProducer = Module1.New<CPixAudioMux>();
            m_signalPropertyChangeHandler = OnSignalPropertyChanged;
            m_audiometer.Channels[0].PropertyChanged += m_signalPropertyChangeHandler;
            // This must be set before UpdateSignals, which returns at once while the control is
            // inactive.
            m_isActive = true;
            CalculateOffsets();
            UpdateSignals();
        }

        private void UpdateSignals()
        {
            if (!m_isActive)
                return;
            foreach (TinnitusSignal signal in m_signals)
                signal.UpdateMaxLevels();
            // Each signal's maximum levels are refreshed first. Update then runs while updates are
            // suspended, so its changes reach the engine as one update.
            using (new SuspendUpdate(m_audiometer))
            {
                Update();
            }
        }
    }
}
