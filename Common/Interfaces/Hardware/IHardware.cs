using System.Collections.Generic;
using Common.Interfaces.Core.Aud;

namespace Common.Interfaces.Hardware
{
    /// <summary>Description of an audiometer device.</summary>
    public interface IHardware
    {
        string Id { get; }

        string HardwareId { get; }

        /// <summary>Ids of all devices that belong to the hardware; null when HardwareId alone names it.</summary>
        string[] HardwareIds { get; }

        object Device { get; }

        IList<ITransducer> Transducers { get; }

        bool CheckOption(string name, string value);
    }
}
