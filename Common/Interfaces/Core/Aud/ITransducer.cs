using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public interface ITransducer
    {
        string Id { get; }

        TransducerType Type { get; }

        /// <summary>The frequencies (Hz) the transducer is calibrated for.</summary>
        IList<int> Frequencies { get; }
    }
}
