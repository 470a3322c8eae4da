/*
 * Prescription methods that a target calculator can implement, including an external one.
 */
namespace Common.Interfaces.Enums
{
    public enum FittingPrescriptionType
    {
        HalfGain,
        Pogo1,
        Pogo2,
        Berger,
        NalNl2,
        Dsl,
        External,
    }
}
