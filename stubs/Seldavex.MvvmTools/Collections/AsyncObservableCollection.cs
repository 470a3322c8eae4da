// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): an observable collection that may be filled from
// any thread; this stand-in raises its events on the calling thread.

namespace Seldavex.MvvmTools.Collections
{
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
    }
}
