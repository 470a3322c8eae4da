// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): called members only.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Seldavex.MvvmTools.Collections.Interfaces
{
    public interface IObservableCollection<T> : IList<T>, IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        new int Count { get; }

        new T this[int index] { get; set; }
    }
}
