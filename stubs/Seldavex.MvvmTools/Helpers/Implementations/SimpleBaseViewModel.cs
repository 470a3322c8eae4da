// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): called members only.
using System;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class SimpleBaseViewModel : PropertyChangeHelper, IDisposable
    {
        public virtual void Dispose()
        {
        }
    }
}
