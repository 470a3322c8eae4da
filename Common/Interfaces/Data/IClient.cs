/*
 * A client record with its sessions and journals held in observable collections, which it can add
 * to and remove from; Load and Save report success as a bool.
 */
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Interfaces.Data
{
    public interface IClient : IClientData
    {
        IObservableCollection<ISession> Sessions { get; }

        IObservableCollection<IJournal> Journals { get; }

        bool Load();

        void Add(ISession session);

        void Remove(ISession session);

        void Add(IJournal journal);

        void Remove(IJournal journal);

        bool Save();

        void RemoveFromDatabase();
    }
}
