/*
 * Client age choices for a fitting, which ToDateOfBirth turns into birth dates.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public enum FittingAge
    {
        A6Months,
        A1Years,
        A2Years,
        A3Years,
        A15Years,
        A16Years,
        A17Years,
        A18Years,
        A15YearsOlder,
    }
}
