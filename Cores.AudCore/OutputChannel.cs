/*
 * Routes a signal to the one transducer given at construction.
 */
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;

namespace Cores.AudCore
{
    public class OutputChannel : IOutputChannel
    {
        public OutputChannel(ITransducer transducer)
        {
            Transducer = transducer;
        }

        public ITransducer Transducer { get; }
    }
}
