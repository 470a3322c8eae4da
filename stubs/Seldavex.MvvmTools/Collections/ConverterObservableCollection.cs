// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): a collection that mirrors a source collection,
// converting each item, and follows the source's changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Seldavex.MvvmTools.Collections
{
    public class ConverterObservableCollection<TSource, TTarget> : ObservableCollection<TTarget>
    {
        private readonly IEnumerable<TSource> m_source;
        private readonly Func<TSource, TTarget> m_converter;
        private readonly bool m_disposeRemovedItems;

        /// <param name="disposeRemovedItems">dispose the converted items that leave the collection</param>
        public ConverterObservableCollection(IEnumerable<TSource> source, Func<TSource, TTarget> converter, bool disposeRemovedItems = true)
        {
            m_source = source;
            m_converter = converter;
            m_disposeRemovedItems = disposeRemovedItems;
            Reset();
            if (source is INotifyCollectionChanged notifier)
                notifier.CollectionChanged += OnSourceCollectionChanged;
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                        Insert(e.NewStartingIndex < 0 ? Count : e.NewStartingIndex + i, m_converter((TSource)e.NewItems[i]));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                        RemoveConverted(e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    RemoveConverted(e.OldStartingIndex);
                    Insert(e.NewStartingIndex, m_converter((TSource)e.NewItems[0]));
                    break;
                case NotifyCollectionChangedAction.Move:
                    Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                default:
                    Reset();
                    break;
            }
        }

        private void RemoveConverted(int index)
        {
            TTarget item = this[index];
            RemoveAt(index);
            if (m_disposeRemovedItems)
                (item as IDisposable)?.Dispose();
        }

        private void Reset()
        {
            while (Count > 0)
                RemoveConverted(Count - 1);
            if (m_source != null)
                foreach (TSource item in m_source.ToList())
                    Add(m_converter(item));
        }
    }
}
