using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Common
{
    /// <summary>A session: its data sets are loaded on first use.</summary>
    public abstract class BaseSession : PropertyChangeHelper, ISession
    {
        protected bool m_isLoaded;
        protected readonly ObservableCollection<IDataSet> m_dataSets = new ObservableCollection<IDataSet>();
        protected IClient m_client;

        protected BaseSession()
        {
            // Forwards changes with the session as the sender.
            m_dataSets.CollectionChanged += (s, e) => CollectionChanged?.Invoke(this, e);
        }

        protected BaseSession(ModuleId moduleId, Earside earside, IClient client) : this()
        {
            ModuleId = moduleId;
            Earside = earside;
            m_client = client;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public abstract Guid Guid { get; protected set; }

        public abstract object DatabaseId { get; }

        public ModuleId ModuleId { get; }

        public Earside Earside { get; }

        public DateTime CreationDate { get; set; }

        public string Description { get; set; }

        [JsonIgnore]
        public IClient Client { get => m_client; set => m_client = value; }

        [JsonIgnore]
        public IEnumerable<IDataSet> DataSets
        {
            get
            {
                // Reading DataSets triggers the one-time load from storage.
                Load();
                return m_dataSets;
            }
        }

        /// <summary>
        /// Goes through DataSets, so it can trigger the load.
        /// </summary>
        public bool HasData => DataSets.Any(d => d.HasData);

        public bool IsModified { get; set; }

        public bool HasNewData { get; set; }

        public bool IsReadOnly => DatabaseManager.Database?.IsReadOnly == true;

        public void Add(IDataSet dataSet)
        {
            // Loading first keeps the first Load, which clears the list, from dropping the data
            // set added here.
            Load();
            m_dataSets.Add(dataSet);
            // From now on, any property change of the data set marks the session modified.
            dataSet.PropertyChanged += OnDataSetPropertyChanged;
            HasNewData = IsModified = true;
        }

        public abstract bool Save(bool asNew = false);

        /// <summary>Reads the data sets once; false when there is nothing to read.</summary>
        protected abstract bool Load();

        public abstract object Clone();

        protected void OnDataSetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            HasNewData = IsModified = true;
            OnPropertyChanged(nameof(HasData));
        }

        /// <summary>Gives the target this session's description and copies of its data sets.</summary>
        protected void CloneTo(BaseSession target)
        {
            target.Description = Description;
            foreach (IDataSet dataSet in DataSets)
            {
                // The copy is a new data set created for the target, filled by a JSON round trip
                // with the session converters, so later edits to either side stay separate.
                IDataSet copy = DatasetFactory.CreateDataSet(dataSet.TestId, target);
                var settings = new JsonSerializerSettings { Converters = SessionSerializerHelper.Converters };
                JsonConvert.PopulateObject(JsonConvert.SerializeObject(dataSet, settings), copy, settings);
                // Add marks the target as modified and as having new data.
                target.Add(copy);
            }
        }

        public IEnumerator<IDataSet> GetEnumerator() => DataSets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
