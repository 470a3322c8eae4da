/*
 * Converts a fitting age choice into a date of birth counted back from today's date.
 */
using System;

namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public static class FittingAgeExtensions
    {
        /// <summary>The date of birth of a client of that age today.</summary>
        public static DateTime ToDateOfBirth(this FittingAge age)
        {
            switch (age)
            {
                case FittingAge.A6Months:
                    // Results are based on DateTime.Today, so they change from day to day and
                    // carry no time of day.
                    return DateTime.Today.AddMonths(-6);
                case FittingAge.A1Years:
                    return DateTime.Today.AddYears(-1);
                case FittingAge.A2Years:
                    return DateTime.Today.AddYears(-2);
                case FittingAge.A3Years:
                    return DateTime.Today.AddYears(-3);
                case FittingAge.A15Years:
                    return DateTime.Today.AddYears(-15);
                case FittingAge.A16Years:
                    return DateTime.Today.AddYears(-16);
                case FittingAge.A17Years:
                    return DateTime.Today.AddYears(-17);
                // A18Years and A15YearsOlder both fall here, and so would any undefined value,
                // giving eighteen years back.
                default:
                    return DateTime.Today.AddYears(-18);
            }
        }
    }
}
