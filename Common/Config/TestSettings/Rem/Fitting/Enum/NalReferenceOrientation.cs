/*
 * Reference orientation held by FittingNalSettings, with HeadFree as the default.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public enum NalReferenceOrientation
    {
        HeadFree,
        HeadFixed,
    }
}
