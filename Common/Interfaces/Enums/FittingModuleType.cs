/*
 * Kinds of fitting module that a target calculator can support; None is the only value defined.
 */
namespace Common.Interfaces.Enums
{
    public enum FittingModuleType
    {
        None,
    }
}
