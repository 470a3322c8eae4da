/*
 * Vent choices held by HearingAidSettings.VentSize, with Ventout1 as the default.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public enum HiVentTypes
    {
        Ventout1,
        Ventout2,
        Ventout3,
        Ventout4,
        Ventout5,
        Ventout6,
        OPEN,
    }
}
