/*
 * Contract giving access to the audiometer's calibration storage and its hardware description.
 */
using Common.Interfaces.Hardware;

namespace Common.Interfaces.Core.Aud
{
    public interface ITransducerManager
    {
        IAudiometerCalibrationStorage CalibrationStorage { get; }

        IHardware Hardware { get; }
    }
}
