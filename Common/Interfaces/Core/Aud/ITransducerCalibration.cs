/*
 * Contract of a transducer calibration, exposing the calibration standard it follows.
 */
namespace Common.Interfaces.Core.Aud
{
    public interface ITransducerCalibration
    {
        CalibrationStandard Standard { get; }
    }
}
