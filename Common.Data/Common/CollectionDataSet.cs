using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Collections;

namespace Common.Data.Common
{
    /// <summary>A data set that is a list of items.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CollectionDataSet<T> : BaseDataSet, IEnumerable<T>, INotifyCollectionChanged
    {
        private readonly ObservableCollection<T> m_items = new ObservableCollection<T>();

        public CollectionDataSet(TestId testId) : base(testId)
        {
            // Every item change also raises Count and HasData. Sessions listen to PropertyChanged
            // to mark themselves modified.
            m_items.CollectionChanged += (s, e) =>
            {
                CollectionChanged?.Invoke(this, e);
                OnPropertyChanged(nameof(Count), nameof(HasData));
            };
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Written under the name "Items". There is no setter, so when reading, Json.NET adds items
        /// to this existing collection.
        /// </summary>
        [JsonProperty("Items")]
        private ObservableCollection<T> Items => m_items;

        public int Count => m_items.Count;

        public override bool HasData => m_items.Count > 0;

        public void Add(T item) => m_items.Add(item);

        public bool Remove(T item) => m_items.Remove(item);

        public void Clear() => m_items.Clear();

        public IEnumerator<T> GetEnumerator() => m_items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
