/*
 * Tubing choices held by HearingAidSettings.Tubing. An unset field holds the first member,
 * Norm_T_HA, not None.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public enum HiTubing
    {
        Norm_T_HA,
        Thin_T_HA,
        NarrowBore_T_HA_1_5,
        NarrowBore_T_HA,
        NormAcrossActualNumberOfChannels_T_HA,
        NormHal7200_T_HA,
        NormHal7206_T_HA,
        Slim_T_HA,
        UltraSlim,
        None,
    }
}
