/*
 * Holds the plain header strings of the calibration report; the print view model fills every
 * field, and NextCalibration stays null when the selected calibration has no expiration period.
 */
using Seldavex.MvvmTools.Services;

namespace Cores.AudCalibration.ViewModels
{
    /// <summary>
    /// Display strings for the report header, rebuilt by UpdateCalibrationInformation.
    /// </summary>
    public class CalibrationInformationDisplay
    {
        public string Title { get; set; }
        public string Transducer { get; set; }
        public string SerialNumber { get; set; }
        public string CalibrationTime { get; set; }
        public string DeviceName { get; set; }
        public string DeviceSerial { get; set; }
        public string NextCalibration { get; set; }
        public string Equipment { get; set; }
        public string Operator { get; set; }
    }
}
