namespace Common.Config.Suite
{
    /// <summary>Settings of the audiometer calibration screen.</summary>
    public class CalibrationSettings
    {
        /// <summary>Months a calibration stays valid; null when it does not expire.</summary>
        public int? ExpirationMonths { get; set; } = 12;
    }
}
