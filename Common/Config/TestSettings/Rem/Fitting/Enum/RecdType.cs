/*
 * RECD choices held by FittingOutputSettings.RecdType, with CouplerHa1 as the default.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public enum RecdType
    {
        CouplerHa1,
        TransducerHa1,
        CouplerHa2,
        TransducerHa2,
    }
}
