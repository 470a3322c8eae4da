/*
 * Defines the wrapper API's numeric error codes as one enum whose 24 members run consecutively
 * from 1001 to 1024, giving each failure condition its own integer.
 */
namespace BRALAZA
{
    /// <summary>
    /// Numeric error codes returned by the IXRETEC-NL3 wrapper API.
    /// </summary>
    public enum ApiErrorCode
    {
        /// <summary>
        /// Values are explicit, so reordering members leaves existing codes unchanged; no member is
        /// 0, so default(ApiErrorCode) matches no named code.
        /// </summary>
        InvalidAgeYears = 1001,
        InvalidAgeMonths = 1002,
        InvalidDateOfBirth = 1003,
        ReurArrayLengthInvalid = 1004,
        ReugArrayLengthInvalid = 1005,
        RecdArrayLengthInvalid = 1006,
        InvalidLimitingChannels = 1007,
        AcFreqThresholdMismatch = 1008,
        TooFewAcThresholds = 1009,
        BcFreqThresholdMismatch = 1010,
        TooFewBcThresholds = 1011,
        ChildNotSupported = 1012,
        HearingLossTooHigh = 1013,
        LeftThresholdsOutOfRange = 1014,
        RightThresholdsOutOfRange = 1015,
        /// <summary>
        /// These NL3 codes are separate from the plain left and right range codes 1014 and 1015.
        /// </summary>
        LeftThresholdsOutOfRangeNL3 = 1016,
        RightThresholdsOutOfRangeNL3 = 1017,
        ReigDimensionMismatch = 1018,
        ReagDimensionMismatch = 1019,
        FrequencyValueMismatch = 1020,
        MissingRequiredFrequencies = 1021,
        InvalidReferenceLevel = 1022,
        InvalidMinMaxLevels = 1023,
        InsufficientAudiometricData = 1024
    }
}
