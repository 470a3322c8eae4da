using System;

namespace Cores.AudCore
{
    /// <summary>Holds the audiometer's updates for its lifetime; on Dispose the changes go to the engine in one update.</summary>
    public class SuspendUpdate : IDisposable
    {
        private readonly BaseAudiometer m_audiometer;

        public SuspendUpdate(BaseAudiometer audiometer)
        {
            m_audiometer = audiometer;
            m_audiometer.SuspendUpdate();
        }

        public void Dispose()
        {
            m_audiometer.ResumeUpdate(true);
        }
    }
}
