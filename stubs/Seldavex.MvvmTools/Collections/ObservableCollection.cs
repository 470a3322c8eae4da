// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): called members only.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>, IObservableCollection<T>, ISuppressableNotifications
    {
        private int m_suppressCount;
        private bool m_changedWhileSuppressed;

        public ObservableCollection()
        {
        }

        public ObservableCollection(IEnumerable<T> items) : base(items ?? new T[0])
        {
        }

        public void SuppressNotifications(bool suppress, bool notifyOnRelease)
        {
            m_suppressCount += suppress ? 1 : -1;
            if (m_suppressCount == 0 && m_changedWhileSuppressed)
            {
                m_changedWhileSuppressed = false;
                if (notifyOnRelease)
                {
                    base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                    base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (m_suppressCount > 0)
                m_changedWhileSuppressed = true;
            else
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (m_suppressCount == 0)
                base.OnPropertyChanged(e);
        }
    }
}
