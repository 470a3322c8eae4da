/*
 * One session of a client: its identity, module and ear, a description and the test data sets,
 * which it also enumerates. It raises collection and property changes. IsModified and HasNewData
 * are settable flags, and Save can store the session as a new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Data
{
    /// <summary>One visit of a client in a module: the data sets of its tests.</summary>
    public interface ISession : IEnumerable<IDataSet>, INotifyCollectionChanged, INotifyPropertyChanged, ICloneable
    {
        Guid Guid { get; }

        object DatabaseId { get; }

        ModuleId ModuleId { get; }

        Earside Earside { get; }

        DateTime CreationDate { get; set; }

        string Description { get; set; }

        IClient Client { get; set; }

        IEnumerable<IDataSet> DataSets { get; }

        bool HasData { get; }

        bool IsModified { get; set; }

        bool HasNewData { get; set; }

        bool IsReadOnly { get; }

        void Add(IDataSet dataSet);

        bool Save(bool asNew = false);
    }
}
