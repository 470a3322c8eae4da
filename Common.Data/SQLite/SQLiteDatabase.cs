using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using Common.Data.Common;
using Common.Interfaces.Access;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.SQLite
{
    /// <summary>
    ///     Class SQLiteDatabase.
    /// </summary>
    /// <seealso cref="Seldavex.MvvmTools.Helpers.Implementations.PropertyChangeHelper" />
    /// <seealso cref="Common.Interfaces.Data.IDatabase" />
    /// <seealso cref="System.Collections.Generic.IEnumerable{Common.Interfaces.Data.IClient}" />
    /// <seealso cref="System.Collections.IEnumerable" />
    /// <seealso cref="System.Collections.Specialized.INotifyCollectionChanged" />
    /// <seealso cref="Common.Interfaces.Data.ILocalDatabase" />
    /// <seealso cref="System.IDisposable" />
    public class SQLiteDatabase(bool readOnly = false) : PropertyChangeHelper,
                                                         IDatabase,
                                                         IEnumerable<IClient>,
                                                         INotifyCollectionChanged,
                                                         ILocalDatabase
    {
        #region Constants

        /// <summary>
        /// The current database version
        /// </summary>
        private const long CurrentDatabaseVersion = 3;

        /// <summary>
        /// The database file name
        /// </summary>
        private const string DatabaseFileName = "Database.sqlite";
        /// <summary>
        /// The file path
        /// </summary>
        private readonly string m_filePath;

        #endregion

        #region Fields
        /// <summary>
        /// The SQLite engine
        /// </summary>
        private SQLiteEngine m_sqLiteEngine;

        /// <summary>
        /// The selected client
        /// </summary>
        private IClient m_selectedClient;

        /// <summary>
        /// The clients
        /// </summary>
        private readonly List<IClient> m_clients = [];

        /// <summary>
        /// Occurs when [collection changed].
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged = (_,_)=>{};

        /// <summary>
        /// The read only
        /// </summary>
        private readonly bool m_readOnly = readOnly;

        #endregion

        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="SQLiteDatabase" /> class.
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        public SQLiteDatabase(string filePath, bool readOnly = false) : this(readOnly) => m_filePath = filePath;

        #endregion

        #region Properties

        /// <summary> Gets the SQLite engine. </summary>
        /// <value> The SQLite engine. </value>
        internal SQLiteEngine SQLiteEngine => m_sqLiteEngine;

        #endregion

        #region Methods

        /// <summary> Connects this instance. </summary>
        /// <returns></returns>
        public ConnectionResult Connect()
        {
            // A second Connect on an open instance returns early, so clients are loaded only once
            // per engine.
            if(m_sqLiteEngine != null)
            {
                return ConnectionResult.Success;
            }
            // Without an explicit path, the file lives under the configured data path, in a
            // Database folder, as Database.sqlite.
            string filePath = m_filePath ??
                              Path.Combine(SuiteProps.Configuration.DataPath,"Database",DatabaseFileName);

            // The folder has to exist before the engine opens or creates the file inside it.
            FileHelper.CreateDirectory(Path.GetDirectoryName(filePath),false);

            m_sqLiteEngine = new SQLiteEngine(filePath);

            if(m_sqLiteEngine.IsOpen)
            {
                // Files written by an older schema, with a user version below
                // CurrentDatabaseVersion, get their missing tables and columns added. The version
                // is stored only after InitDatabase returns, so a failed upgrade is attempted
                // again on the next connect.
                try
                {
                    if(m_sqLiteEngine.GetDatabaseUserVersion() < CurrentDatabaseVersion)
                    {
                        InitDatabase();
                        m_sqLiteEngine.SetDatabaseUserVersion(CurrentDatabaseVersion);
                    }
                    // This is registered before clients are loaded, because clients reach the engine
                    // through DatabaseManager.Database when they save or load their sessions and
                    // journals.
                    DatabaseManager.Database = this;
                    LoadClients();
                }
                catch
                {
                    // A failed upgrade or load leaves no engine behind either, so a later Connect
                    // tries again.
                    Close();
                    throw;
                }
                return ConnectionResult.Success;
            }
            // A file that fails to open leaves no engine behind, so IsConnected stays false and a
            // later Connect tries again.
            m_sqLiteEngine = null;
            return ConnectionResult.Cancel;
        }

        /// <summary> Closes this instance. </summary>
        private void Close()
        {
            if(m_sqLiteEngine != null)
            {
                m_sqLiteEngine.Close();
                // Nulling the engine lets a later Connect open a new one.
                m_sqLiteEngine = null;
            }
        }

        /// <summary> Disconnects this instance. </summary>
        /// <returns></returns>
        public bool Disconnect()
        {
            Close();
            return true;
        }

        /// <summary> Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged
        /// resources. </summary>
        public void Dispose()
        {
            Close();
        }

        #region SelectedClient

        /// <summary>
        ///     Gets the selected client.
        /// </summary>
        /// <value>The selected client.</value>
        public IClient SelectedClient
        {
            get => m_selectedClient;
            private set
            {
                // Assigning the same instance raises no PropertyChanged.
                if(ReferenceEquals(m_selectedClient , value))
                {
                    return;
                }

                m_selectedClient = value;
                OnPropertyChanged(nameof(SelectedClient));
            }
        }

        #endregion

        /// <summary> Gets a value indicating whether this instance is connected. </summary>
        /// <value> <c> true </c> if this instance is connected; otherwise, <c> false </c>. </value>
        public bool IsConnected => m_sqLiteEngine != null && m_sqLiteEngine.IsOpen;

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>The is read only.</value>
        public bool IsReadOnly => m_readOnly;

        /// <summary>
        /// Gets the type of the database.
        /// </summary>
        /// <value>The type of the database.</value>
        public DatabaseType DatabaseType => m_readOnly ? DatabaseType.SingleFile : DatabaseType.SQLite;

        /// <summary>
        ///     Creates the client.
        /// </summary>
        /// <returns>IClient.</returns>
        /// <seealso cref="IClient" />
        public IClient CreateClient() => new SQLiteClient(null);

        /// <summary> Creates the session. </summary>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="earside">The ear side.</param>
        /// <returns></returns>
        public ISession CreateSession(ModuleId moduleId, Earside earside = Earside.Undefined)
        {
            // The session is bound to whichever client is selected at call time, which may be
            // null.
            return new SQLiteSession(moduleId,earside,SelectedClient, null);
        }

        /// <summary>
        ///     Creates the journal.
        /// </summary>
        /// <returns>IJournal.</returns>
        /// <seealso cref="IJournal" />
        public IJournal CreateJournal()
        {
            // This is null when nothing is selected or when the selection is not a SQLiteClient.
            return new SQLiteJournal(m_selectedClient as SQLiteClient,null);
        }

        /// <summary> Gets the type of the session. </summary>
        /// <value> The type of the session. </value>
        public Type SessionType => typeof(SQLiteSession);

        /// <summary>
        ///     Gets the type of the client.
        /// </summary>
        /// <value>The type of the client.</value>
        public Type ClientType => typeof(SQLiteClient);

        /// <summary>
        ///     Gets the type of the journal.
        /// </summary>
        /// <value>The type of the journal.</value>
        /// <seealso cref="Type" />
        public Type JournalType => typeof(SQLiteJournal);


        /// <summary>
        /// Occurs when the selected client is about to change; returns whether the change is allowed.
        /// </summary>
        public event Func<bool>    CanSwitchClientFunc;

        /// <summary>
        /// Gets or sets the select client function.
        /// </summary>
        /// <value>The select client function.</value>
        public Func<bool> SelectClientAction { get; set; }

        /// <summary>
        /// Methods that contains actual select client functionality.
        /// </summary>
        /// <returns><b>true</b> if client was successfully selected from database.</returns>
        public bool SelectClient() => SelectClientAction?.Invoke() ?? false;

        /// <summary>
        /// Methods that contains actual select client functionality.
        /// </summary>
        /// <returns><b>true</b> if client was successfully selected from database.</returns>
        public bool SelectClient(IClient client)
        {
            // With no handler the switch is always allowed. With several handlers, invoking the
            // event returns only the last handler's result.
            if(CanSwitchClientFunc == null ||
               CanSwitchClientFunc != null && CanSwitchClientFunc())
            {
                SelectedClient = client;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the session that is associated with the passed in command line.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>ISession.</returns>
        public ISession GetLaunchSession(string[] args) => null;

        /// <summary>
        /// Gets the journal that is associated with the passed in command line.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>IJournal.</returns>
        public IJournal GetLaunchJournal(string[] args) => null;

        /// <summary>
        ///     Removes the specified client.
        /// </summary>
        /// <param name="client">The client.</param>
        public void Remove(IClient client)
        {
            // The database row is deleted first; the list and the selection are updated
            // afterwards.
            client.RemoveFromDatabase();
            // The index is read before removal, since the Remove event has to carry the client's
            // former position.
            int index = m_clients.IndexOf(client);
            m_clients.Remove(client);
            if(ReferenceEquals(client , m_selectedClient))
            {
                // Clearing the selection raises PropertyChanged before CollectionChanged fires.
                SelectedClient = null;
            }
            CollectionChanged(this,new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,client,index));
        }

        /// <summary>
        ///     Adds the client.
        /// </summary>
        /// <param name="client">The client.</param>
        public void AddClient(IClient client)
        {
            // Only the in-memory list changes; this does not write to the database.
            m_clients.Add(client);
            // After the append the new client sits at Count - 1, e.g. index 4 when the list now
            // holds five clients.
            CollectionChanged(this,new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,client,m_clients.Count-1));
        }

        /// <summary>
        ///     Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>IEnumerator&lt;IClient&gt;.</returns>
        public IEnumerator<IClient> GetEnumerator() => m_clients.GetEnumerator();

        /// <summary>
        ///     Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        /// <seealso cref="System.Collections.IEnumerator" />
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        ///     Loads the clients.
        /// </summary>
        private void LoadClients()
        {
            // Each row becomes a client whose fields are copied at once, while its sessions and
            // journals are read later on first access.
            m_clients.Clear();
            var dataTable = m_sqLiteEngine.GetDataTable("SELECT * FROM clients");
            // A null table leaves the list empty.
            if(dataTable != null)
            {
                foreach(DataRow row in dataTable.Rows)
                {
                    m_clients.Add(new SQLiteClient(row));
                }
            }
        }

        /// <summary>
        ///     Initializes the database.
        /// </summary>
        private void InitDatabase()
        {
            {
                // Every table is handled the same way: create it if absent, then add any listed
                // column it lacks. Existing columns are never changed or dropped, so running this
                // over an older file only adds to it.
                Dictionary<string,string> values = new()
                {
                    {"id","integer"},
                    {"guid","text"},
                    {"firstname","text"},
                    {"lastname","text"},
                    {"middlename","text"},
                    {"gender","integer"},
                    {"dateofbirth","text"}, // ISO-8601 string
                    {"ssn","text"},
                    {"address1","text"},
                    {"address2","text"},
                    {"zip","text"},
                    {"city","text"},
                    {"state","text"},
                    {"homephone","text"},
                    {"mobilephone","text"},
                    {"email","text"},
                    {"patientno","text"},
                    {"createdby","text"},
                    {"createdate","text"}, //ISO-8601 string
                    {"status","integer"},
                    {"physician","text"},
                    {"comment","text"}
                };

                // New tables get id as their primary key.
                if(!m_sqLiteEngine.DoesTableExist("clients"))
                {
                    m_sqLiteEngine.CreateTable("clients",values,"id");
                }

                // This adds columns introduced after the table was first created, each with the
                // type listed above.
                foreach(KeyValuePair<string,string> column in values)
                {
                    if(!m_sqLiteEngine.DoesColumnExist("clients", column.Key))
                    {
                        m_sqLiteEngine.CreateColumn("clients", column.Key, column.Value);
                    }
                }
            }

            {
                Dictionary<string,string> values = new()
                {
                    {"id","integer"},
                    {"guid","text"},
                    {"clientid","integer"},
                    {"createdate","text"},//ISO-8601 string
                    {"moduleId","text"},
                    {"earside","text"},
                    {"description","text"},
                };

                if(!m_sqLiteEngine.DoesTableExist("sessions"))
                {
                    // Sessions reference clients.id through clientid, so clients is set up first.
                    m_sqLiteEngine.CreateTable("sessions",values,"id",
                        "clientid","id","clients");

                    // The index is created only together with the table, so a sessions table that
                    // already existed gets no index here.
                    m_sqLiteEngine.CreateIndex("sessionclientid","sessions","clientid");
                }

                foreach(KeyValuePair<string,string> column in values)
                {
                    if(!m_sqLiteEngine.DoesColumnExist("sessions", column.Key))
                    {
                        m_sqLiteEngine.CreateColumn("sessions", column.Key, column.Value);
                    }
                }
            }
            {
                Dictionary<string,string> values = new()
                {
                    {"id","integer"},
                    {"guid","text"},
                    {"clientid","integer"},
                    {"createdate","text"},//ISO-8601 string
                    {"dataversion","integer"},
                    {"data","blob"},
                };

                if(!m_sqLiteEngine.DoesTableExist("journals"))
                {
                    // Journals reference clients.id through clientid, so clients is set up first.
                    m_sqLiteEngine.CreateTable("journals", values, "id",
                        "clientid", "id", "clients");

                    // As with sessions, the index is created only together with a new table.
                    m_sqLiteEngine.CreateIndex("journalsclientid", "journals", "clientid");
                }

                foreach(KeyValuePair<string,string> column in values)
                {
                    if(!m_sqLiteEngine.DoesColumnExist("journals", column.Key))
                    {
                        m_sqLiteEngine.CreateColumn("journals", column.Key, column.Value);
                    }
                }
            }

            {
                Dictionary<string,string> values = new()
                {
                    {"id","integer"},
                    {"guid","text"},
                    {"sessionid","integer"},
                    {"testtype","integer"},
                    {"dataversion","integer"},
                    {"data","blob"},
                    {"testid","text"},
                };

                if(!m_sqLiteEngine.DoesTableExist("tests"))
                {
                    // Tests reference sessions.id through sessionid, so this runs after sessions.
                    m_sqLiteEngine.CreateTable("tests", values, "id",
                        "sessionid", "id", "sessions");

                    m_sqLiteEngine.CreateIndex("testsessionid", "tests", "sessionid");
                }

                foreach(KeyValuePair<string,string> column in values)
                {
                    if(!m_sqLiteEngine.DoesColumnExist("tests", column.Key))
                    {
                        m_sqLiteEngine.CreateColumn("tests", column.Key, column.Value);
                    }
                }
            }
        }

        #endregion

        public bool SaveUser(IUser user)
        {
            return true;
        }

        public bool DeleteUser(IUser user)
        {
            return true;
        }

        bool IDatabase.ExecutePrint(string[] args)
        {
            return false;
        }
    }
}
