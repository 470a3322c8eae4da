/*
 * Contract of the client store. It covers connecting and disconnecting, selecting the current
 * client, creating clients, sessions and journals of its own concrete types, and finding the
 * session or journal to open from launch arguments. It also saves and deletes users, enumerates
 * its clients and raises property changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Data
{
    /// <summary>The store of clients with their sessions and journals.</summary>
    public interface IDatabase : IEnumerable<IClient>, INotifyPropertyChanged, IDisposable
    {
        ConnectionResult Connect();

        bool Disconnect();

        IClient SelectedClient { get; }

        bool IsConnected { get; }

        bool IsReadOnly { get; }

        DatabaseType DatabaseType { get; }

        IClient CreateClient();

        /// <summary>
        /// Earside defaults to Undefined, so a caller can create a session without naming a side.
        /// </summary>
        ISession CreateSession(ModuleId moduleId, Earside earside = Earside.Undefined);

        IJournal CreateJournal();

        Type SessionType { get; }

        Type ClientType { get; }

        Type JournalType { get; }

        event Func<bool> CanSwitchClientFunc;

        Func<bool> SelectClientAction { get; set; }

        bool SelectClient();

        bool SelectClient(IClient client);

        ISession GetLaunchSession(string[] args);

        IJournal GetLaunchJournal(string[] args);

        void Remove(IClient client);

        void AddClient(IClient client);

        bool SaveUser(IUser user);

        bool DeleteUser(IUser user);

        bool ExecutePrint(string[] args);
    }
}
