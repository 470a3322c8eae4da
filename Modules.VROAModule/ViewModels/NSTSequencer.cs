/*
 * Decides for each trial whether it is a no-sound trial. Exactly one trial at a random position in
 * each block of 100 / percent trials is chosen. The block restarts with a new random position when
 * it completes, or when the percent or enable setting changes.
 */
using Modules.VROAModule.ViewModels.Setup;
using System;

namespace Modules.VROAModule.ViewModels
{
    public class NSTSequencer
    {
        private VROASettings m_vroaSettings;
        private Random m_random = new Random();

        private int m_index;
        private int m_nstIndex;

        public NSTSequencer(VROASettings vroaSettings)
        {
            m_vroaSettings = vroaSettings;
            m_vroaSettings.PropertyChanged += OnVraSettingsPropertyChanged;

            Reset();
        }

        public bool Next()
        {
            if (!m_vroaSettings.EnableNST || m_vroaSettings.NoSoundTrialsPercent == 0)
            {
                return false;
            }

            var result = m_index == m_nstIndex;

            // Integer division sets the block length: 25 % gives 4 trials, and 30 % gives 3.
            if (++m_index == 100 / m_vroaSettings.NoSoundTrialsPercent)
            {
                Reset();
            }

            return result;
        }

        public void Reset()
        {
            m_index = 0;

            if (m_vroaSettings.NoSoundTrialsPercent == 0)
            {
                m_nstIndex = 0;
            }
            else
            {
                // The upper bound of Random.Next is exclusive, so the position falls within 0 to
                // block length minus one.
                m_nstIndex = m_random.Next(0, 100 / m_vroaSettings.NoSoundTrialsPercent);
            }
        }

        private void OnVraSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(m_vroaSettings.NoSoundTrialsPercent):
                case nameof(m_vroaSettings.EnableNST):
                    Reset();
                    break;
            }
        }
    }
}
