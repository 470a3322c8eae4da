/*
 * Fitting depth choices held by HearingAidSettings.FittingDepth, with CanalHa1 as the default.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public enum HiDepth
    {
        CanalHa1,
        CanalHa2,
        FlushHa2,
    }
}
