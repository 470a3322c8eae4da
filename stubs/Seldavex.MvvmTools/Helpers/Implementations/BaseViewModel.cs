// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): called members only.
namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class BaseViewModel : PropertyChangeHelper
    {
    }
}
