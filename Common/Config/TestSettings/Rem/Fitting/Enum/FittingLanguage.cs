/*
 * Language choice held by FittingClientSettings.LanguageType, with English as the default.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public enum FittingLanguage
    {
        English,
        Chinese,
    }
}
