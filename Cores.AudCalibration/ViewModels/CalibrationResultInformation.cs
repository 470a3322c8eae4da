/*
 * Carry one ear's calibration table for the report: a labelled list of rows, one per tone
 * frequency or other signal.
 */
using Common.Interfaces.Enums;

namespace Cores.AudCalibration.ViewModels
{
    public class CalibrationResult
    {
        public double? Frequency { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Narrowband offset at the same frequency as a tone row; null when none was measured
        /// there.
        /// </summary>
        public double? NBN { get; set; }
        public double? Offset { get; set; }
        public SignalType Signal { get; set; }
    }

    public class CalibrationInfo
    {
        public string Label { get; set; }
        public System.Collections.Generic.IList<CalibrationResult> Result { get; set; }
    }
}
