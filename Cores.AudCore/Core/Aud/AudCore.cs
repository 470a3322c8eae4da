/*
 * Pairs an audiometer with a transducer manager built from that audiometer's hardware, so its
 * transducers and their calibrations are reachable from one object.
 */
using Common.Interfaces.Core.Aud;

namespace Cores.Core.Aud
{
    /// <summary>The audio core: the audiometer and its transducers.</summary>
    public class AudCore : IAudCore
    {
        public AudCore(IAudiometer audiometer)
        {
            Audiometer = audiometer;
            TransducerManager = new TransducerManager(audiometer.Hardware);
        }

        public IAudiometer Audiometer { get; }

        public ITransducerManager TransducerManager { get; }
    }
}
