// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): a collection holding the items of a base collection,
// following the base collection's changes; the base collection can be swapped or set to null.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Seldavex.MvvmTools.Collections
{
    public class FilteredObservableCollection<T> : ObservableCollection<T>
    {
        private IEnumerable<T> m_baseObservableCollection;

        public IEnumerable<T> BaseObservableCollection
        {
            get { return m_baseObservableCollection; }
            set
            {
                if (m_baseObservableCollection is INotifyCollectionChanged oldNotifier)
                    oldNotifier.CollectionChanged -= OnBaseCollectionChanged;
                m_baseObservableCollection = value;
                if (value is INotifyCollectionChanged notifier)
                    notifier.CollectionChanged += OnBaseCollectionChanged;
                Refresh();
            }
        }

        public void Refresh()
        {
            Clear();
            if (m_baseObservableCollection != null)
                foreach (T item in m_baseObservableCollection.ToList())
                    Add(item);
        }

        private void OnBaseCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }
    }
}
