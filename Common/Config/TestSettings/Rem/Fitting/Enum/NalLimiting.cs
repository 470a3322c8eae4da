/*
 * Limiting choices held by FittingNalSettings.Limiting, with Off as the default.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public enum NalLimiting
    {
        Off,
        On,
        Nl3,
    }
}
