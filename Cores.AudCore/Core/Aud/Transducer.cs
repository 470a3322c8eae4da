/*
 * Describes one transducer by its id, its type and the list of frequencies it supports. The list
 * is kept as given, not copied. It also holds the current calibration, which a new
 * TransducerCalibration sets on it.
 */
using System.Collections.Generic;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Cores.Core.Aud
{
    public class Transducer : ITransducer
    {
        public Transducer(string id, TransducerType type, IList<int> frequencies)
        {
            Id = id;
            Type = type;
            Frequencies = frequencies;
        }

        public string Id { get; }

        public TransducerType Type { get; }

        public IList<int> Frequencies { get; }

        /// <summary>The transducer's current calibration.</summary>
        public TransducerCalibration Calibration { get; set; }
    }
}
