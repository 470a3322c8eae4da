/*
 * Hearing aid styles held by HearingAidSettings. HaveTube is true only for BTE.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public enum HiType
    {
        CIC,
        ITC,
        BTND,
        ITE,
        BTE,
        RIC,
        Unknown,
    }
}
