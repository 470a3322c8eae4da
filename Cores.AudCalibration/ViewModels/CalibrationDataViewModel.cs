/*
 * Wraps one stored calibration for display and adds when it was made and when the next one is due.
 * NextCalibration adds the configured expiration months to that time, so 12 months gives the same
 * day a year later. It is null when no months are set or the calibration is not a
 * TransducerCalibration.
 */
using System;
using Common.Config.Suite;
using Common.Interfaces.Core.Aud;
using Cores.Core.Aud;

namespace Cores.AudCalibration.ViewModels
{
    /// <summary>One stored calibration as the calibration screen lists it.</summary>
    public class CalibrationDataViewModel
    {
        private readonly CalibrationSettings m_settings;

        public CalibrationDataViewModel(ITransducerCalibration calibration, CalibrationSettings settings)
        {
            Calibration = calibration;
            m_settings = settings;
        }

        public ITransducerCalibration Calibration { get; }

        public int? ExpirationMonths => m_settings.ExpirationMonths;

        public DateTime? Time => (Calibration as TransducerCalibration)?.GetTime();

        public DateTime? NextCalibration => ExpirationMonths.HasValue ? Time?.AddMonths(ExpirationMonths.Value) : null;
    }
}
