/*
 * Wraps a device's hardware and builds a calibration storage from the calibrations already
 * attached to its transducers when it is constructed. Only Transducer instances that have a
 * calibration count. A null transducer list gives an empty storage.
 */
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Hardware;

namespace Cores.Core.Aud
{
    /// <summary>The transducers of a device and the storage of their calibrations.</summary>
    public class TransducerManager : ITransducerManager
    {
        public TransducerManager(IHardware hardware)
        {
            Hardware = hardware;
            CalibrationStorage = new CalibrationStorage((hardware.Transducers ?? new ITransducer[0])
                .OfType<Transducer>().Where(t => t.Calibration != null).Select(t => t.Calibration));
        }

        public IAudiometerCalibrationStorage CalibrationStorage { get; }

        public IHardware Hardware { get; }
    }
}
