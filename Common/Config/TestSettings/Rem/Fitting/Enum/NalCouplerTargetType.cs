/*
 * Has a single member, so Male is also the default of FittingNalSettings.CouplerTargetType.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public enum NalCouplerTargetType
    {
        Male,
    }
}
