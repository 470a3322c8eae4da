/*
 * Reference position held by FittingNalSettings, with AreaUnderHeadphone as the default.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public enum NalReferencePosition
    {
        AreaUnderHeadphone,
        NoseToHeadDistance,
    }
}
