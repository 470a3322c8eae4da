/*
 * Storage exposing the audiometer's transducer calibrations.
 */
using System.Collections.Generic;

namespace Common.Interfaces.Core.Aud
{
    public interface IAudiometerCalibrationStorage
    {
        IEnumerable<ITransducerCalibration> Calibrations { get; }
    }
}
