/*
 * Transducer choices held by FittingOutputSettings.FittingTransducer, with Phone1 as the default.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public enum FittingTransducer
    {
        Phone1,
        Phone2,
        Ff1,
        Ff2,
        Ff3,
        BOTH,
        ER37R,
    }
}
