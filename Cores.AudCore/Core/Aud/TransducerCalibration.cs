/*
 * Stores one calibration record of a transducer: the standard, hardware id, time and serial
 * numbers given at construction, plus a three-level table of offsets keyed by ear side, signal
 * type and frequency. Constructing a calibration makes it the transducer's current one. SetOffset
 * creates the inner tables on demand and overwrites any entry already at that key. GetOffset
 * follows the same path and falls back to 0 when any level is missing.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Cores.Core.Aud
{
    /// <summary>
    /// One calibration of a transducer on a device: per side, signal type and frequency the offset (dB)
    /// from the hearing level to the output level at full scale.
    /// </summary>
    public class TransducerCalibration : ITransducerCalibration
    {
        private readonly DateTime m_time;
        private readonly string m_serial;
        private readonly string m_deviceSerial;

        public TransducerCalibration(Transducer transducer, string hardwareId, CalibrationStandard standard, DateTime time, string serial, string deviceSerial)
        {
            Transducer = transducer;
            HardwareId = hardwareId;
            Standard = standard;
            m_time = time;
            m_serial = serial;
            m_deviceSerial = deviceSerial;
            // Because the back-reference is set here, the calibration constructed last for a
            // transducer replaces any earlier one as its Calibration.
            transducer.Calibration = this;
        }

        public CalibrationStandard Standard { get; }

        public Transducer Transducer { get; }

        public string TransducerId => Transducer.Id;

        public string HardwareId { get; }

        public CalibrationNotes CalibrationNotes { get; set; }

        public Dictionary<Earside, IDictionary<SignalType, IDictionary<int, double>>> Calibrations { get; } = new Dictionary<Earside, IDictionary<SignalType, IDictionary<int, double>>>();

        public DateTime GetTime()
        {
            return m_time;
        }

        /// <summary>The transducer's serial number.</summary>
        public string GetSerial()
        {
            return m_serial;
        }

        public string GetDeviceSerial()
        {
            return m_deviceSerial;
        }

        public void SetOffset(Earside earside, SignalType signalType, int frequency, double offset)
        {
            if (!Calibrations.TryGetValue(earside, out IDictionary<SignalType, IDictionary<int, double>> signals))
                Calibrations[earside] = signals = new Dictionary<SignalType, IDictionary<int, double>>();
            if (!signals.TryGetValue(signalType, out IDictionary<int, double> offsets))
                signals[signalType] = offsets = new SortedDictionary<int, double>();
            offsets[frequency] = offset;
        }

        /// <returns>the stored offset, or 0 when none is stored</returns>
        public double GetOffset(Earside earside, SignalType signalType, int frequency)
        {
            if (Calibrations.TryGetValue(earside, out IDictionary<SignalType, IDictionary<int, double>> signals)
                && signals.TryGetValue(signalType, out IDictionary<int, double> offsets)
                && offsets.TryGetValue(frequency, out double offset))
                return offset;
            // A missing entry reads the same as a stored offset of 0.
            return 0;
        }
    }
}
