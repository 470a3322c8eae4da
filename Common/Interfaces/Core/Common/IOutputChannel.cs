/*
 * An output channel of the audiometer, known by the transducer it drives.
 */
using Common.Interfaces.Core.Aud;

namespace Common.Interfaces.Core.Common
{
    public interface IOutputChannel
    {
        ITransducer Transducer { get; }
    }
}
