/*
 * Describes a sound card used as an audiometer: its ids, a WinDevice, a mutable transducer list
 * and a case-insensitive option table. CheckOption is true only when the option exists and its
 * value equals the given one, ignoring case.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Hardware;

namespace Hardware.WinHardware
{
    /// <summary>Hardware description of a sound card used as audiometer.</summary>
    public class SoundCardHardware : IHardware
    {
        public SoundCardHardware(string id, string hardwareId, params string[] hardwareIds)
        {
            Id = id;
            HardwareId = hardwareId;
            // A null or empty params array becomes null, so callers see null rather than an empty
            // array when no extra ids are given.
            HardwareIds = hardwareIds == null || hardwareIds.Length == 0 ? null : hardwareIds;
            Device = new WinDevice();
        }

        public string Id { get; }

        public string HardwareId { get; }

        public string[] HardwareIds { get; }

        public object Device { get; }

        public IList<ITransducer> Transducers { get; } = new List<ITransducer>();

        /// <summary>Device options such as "DemoDevice"; names and values compare case-insensitively.</summary>
        public IDictionary<string, string> Options { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public bool CheckOption(string name, string value)
        {
            return Options.TryGetValue(name, out string option) && string.Equals(option, value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
