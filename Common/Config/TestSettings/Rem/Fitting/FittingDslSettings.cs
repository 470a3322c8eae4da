using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Config.TestSettings.Rem.Fitting
{
    /// <summary>The DSL part of the fitting settings; its calculator listens to its changes.</summary>
    public class FittingDslSettings : PropertyChangeHelper
    {
    }
}
