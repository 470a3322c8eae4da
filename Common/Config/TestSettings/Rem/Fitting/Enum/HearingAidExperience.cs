/*
 * Hearing-aid experience held by FittingClientSettings, with NoExperience as the default.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public enum HearingAidExperience
    {
        NoExperience,
        Experienced,
    }
}
