using System.ComponentModel;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Data
{
    /// <summary>The data of one test in a session.</summary>
    public interface IDataSet : INotifyPropertyChanged
    {
        TestId TestId { get; }

        bool HasData { get; }

        /// <summary>The key of the stored row; null until first saved.</summary>
        object DatabaseId { get; }
    }
}
