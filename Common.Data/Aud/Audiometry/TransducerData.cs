using Common.Interfaces.Core.Aud;

namespace Common.Data.Aud.Audiometry
{
    /// <summary>The transducer an audiogram was measured with.</summary>
    public class TransducerData
    {
        public TransducerData(ITransducer transducer)
        {
            Transducer = transducer;
        }

        public ITransducer Transducer { get; }
    }
}
