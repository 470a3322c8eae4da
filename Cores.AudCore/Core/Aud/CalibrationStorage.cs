/*
 * Keeps a list of transducer calibrations that is copied from the given sequence when it is
 * constructed, so later changes to that source do not show in Calibrations.
 */
using System.Collections.Generic;
using Common.Interfaces.Core.Aud;

namespace Cores.Core.Aud
{
    public class CalibrationStorage : IAudiometerCalibrationStorage
    {
        private readonly List<ITransducerCalibration> m_calibrations;

        public CalibrationStorage(IEnumerable<ITransducerCalibration> calibrations)
        {
            m_calibrations = new List<ITransducerCalibration>(calibrations);
        }

        public IEnumerable<ITransducerCalibration> Calibrations => m_calibrations;
    }
}
