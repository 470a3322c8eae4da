/*
 * Maps one row of a SQLite clients table onto the shared client model and writes it back. The
 * constructor takes an optional DataRow. With a row it copies the id and guid and calls Load,
 * which fills the client properties from that row; without one it makes a fresh guid for a record
 * not yet stored. Sessions and journals are read lazily: the Sessions and Journals getters and
 * Add(ISession) call LoadData, which queries the sessions and journals tables by SqlId and sets
 * m_isDataLoaded once both reads succeed. Save builds a column-to-text map through GetValue,
 * inserts or updates, then rereads the stored row so a later Load sees what was written. A DataRow
 * extension turns DBNull into the default of the requested type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Common.Interfaces.Enums;
using Common.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.SQLite
{
    /// <summary>
    ///     Class SQLiteClient.
    /// </summary>
    /// <seealso cref="Common.Data.Common.ClientData" />
    /// <seealso cref="Common.Interfaces.Data.IClient" />
    /// <seealso cref="Common.Interfaces.Data.IClientData" />
    /// <seealso cref="Common.Interfaces.Data.IAddress" />
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
    internal class SQLiteClient : ClientData, IClient
    {
        #region Constants

        /// <summary>
        /// The column names
        /// </summary>
        private static readonly List<string> s_columnNames = new()
        {
            "guid",
            "firstname",
            "lastname",
            "middlename",
            "gender",
            "dateofbirth",
            "ssn",
            "address1",
            "address2",
            "zip",
            "city",
            "state",
            "homephone",
            "mobilephone",
            "email",
            "patientno",
            "createdby",
            "createdate",
            "status",
            "physician",
            "comment"
        };
        #endregion

        /// <summary>
        /// Data Loaded flag
        /// </summary>
        private bool                                                        m_isDataLoaded;

        /// <summary>
        /// The SQL identifier
        /// </summary>
        private long?                                                       m_sqlId;

        /// <summary>
        /// The data row
        /// </summary>
        private DataRow                                                     m_dataRow;

        /// <summary>
        /// The sessions
        /// </summary>
        private readonly AsyncObservableCollection<ISession>                m_sessions = [];

        /// <summary>
        /// The journals
        /// </summary>
        private readonly AsyncObservableCollection<IJournal>                m_journals = [];

        /// <summary>
        ///     Initializes a new instance of the <see cref="SQLiteClient" /> class.
        /// </summary>
        public SQLiteClient(DataRow dataRow = null)
        {
            // The row is kept so Load can reread it later; Save replaces it with the freshly
            // stored row.
            m_dataRow = dataRow;
            if(dataRow != null)                                                      
            {                                                                                                            
                // SQLite integer columns come back as long, so the id is unboxed as long; ClientId
                // holds the same value narrowed to int.
                m_sqlId = (long)dataRow["id"];    
                ClientId = (int)m_sqlId.Value;                                       
                m_guid = new Guid((string)dataRow["guid"]);
                // Load runs only after m_sqlId and m_guid are set; if it fails, the error is
                // logged and shown, but construction still completes.
                Load();                                                              
            }
            else
            {
                // A new client has no SqlId until Save inserts it, so LoadData and
                // RemoveFromDatabase have no row to match yet.
                m_guid = Guid.NewGuid();
            }
        }

        #region Properties

        /// <summary>
        /// Gets the SQL identifier.
        /// </summary>
        /// <value>The SQL identifier.</value>
        public long? SqlId => m_sqlId;

        /// <summary>
        /// Loads this instance.
        /// </summary>
        public bool Load()
        {
            // Without a row, as for a client made by CreateClient and never saved, Load changes
            // nothing and returns false.
            if(m_dataRow != null)
            {                                                                                             
                try                                                                                       
                {
                    // Clearing both lists and resetting the flag makes the next Sessions or
                    // Journals access query the database again, so a reload also refreshes the
                    // children.
                    m_journals.Clear();                                                                      
                    m_sessions.Clear();                                                                      
                    m_isDataLoaded = false;                                                                  
                    FirstName = m_dataRow.ConvertTo<string>("firstname");                                    
                    LastName = m_dataRow.ConvertTo<string>("lastname");                                      
                    MiddleName = m_dataRow.ConvertTo<string>("middlename");                                  
                    // Enum.ToObject accepts any stored integer, so a value with no named member
                    // still yields a Gender; a NULL gender reads as 0.
                    Gender = (Gender)Enum.ToObject(typeof(Gender), m_dataRow.ConvertTo<long>("gender"));       
                    string dateOfBirthStr = m_dataRow.ConvertTo<string>("dateofbirth");

                    // A null or empty string gives a null DateOfBirth; anything else is parsed
                    // with the invariant culture, for example "1980-05-01" becomes midnight of
                    // that day.
                    DateOfBirth = dateOfBirthStr is { } && dateOfBirthStr != ""
                        ? DateTime.Parse(dateOfBirthStr,
                                         CultureInfo.InvariantCulture)
                        : null;

                    SSN = m_dataRow.ConvertTo<string>("ssn");                                                
                    Address1 = m_dataRow.ConvertTo<string>("address1");                                      
                    Address2 = m_dataRow.ConvertTo<string>("address2");                                      
                    City = m_dataRow.ConvertTo<string>("city");                                              
                    ZipCode = m_dataRow.ConvertTo<string>("zip");                                            
                    State = m_dataRow.ConvertTo<string>("state");                                            
                    HomePhone = m_dataRow.ConvertTo<string>("homephone");                                    
                    MobilePhone = m_dataRow.ConvertTo<string>("mobilephone");                                
                    Email = m_dataRow.ConvertTo<string>("email");                                            
                    Number = m_dataRow.ConvertTo<string>("patientno");                                       
                    CreatedBy = m_dataRow.ConvertTo<string>("createdby");                                    
                    // Unlike dateofbirth, createdate has no empty check; a NULL there makes
                    // DateTime.Parse throw, so Load ends in the catch with Physician and Comment
                    // not yet reassigned.
                    CreatedDate = DateTime.Parse(m_dataRow.ConvertTo<string>("createdate"),                  
                        CultureInfo.InvariantCulture);
                    // Any nonzero status counts as active; GetValue writes it back as "1" or "0".
                    IsActive = m_dataRow.ConvertTo<long>("status") != 0;
                    Physician = m_dataRow.ConvertTo<string>("physician");                                         
                    Comment = m_dataRow.ConvertTo<string>("comment");                                        
                    return true;                                                                          
                }
                catch (Exception ex)
                {
                    // Properties set before the failing column keep their new values, and Load
                    // returns false.
                    ErrorLogger.Log("Database", ex);
                    SuiteProps.WarningMessageBox(ex.Message);
                }
            }
            return false;
        }


        /// <summary>
        /// Gets the sessions.
        /// </summary>
        /// <value>The sessions.</value>
        public IObservableCollection<ISession> Sessions
        {
            get
            {
                // Reading the property runs the lazy load, so callers never see the list before
                // the first query has been tried.
                LoadData();
                return m_sessions;
            }
        }

        /// <summary>
        /// Gets the journals.
        /// </summary>
        /// <value>The journals.</value>
        public IObservableCollection<IJournal> Journals
        {
            get
            {
                LoadData();
                return m_journals;
            }
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadData()
        {
            // Locking the instance makes concurrent first accesses run the queries once; a second
            // caller waits and then returns on the flag.
            lock(this)
            {
                if(m_isDataLoaded)
                {
                    return;
                }

                // The counts before this attempt let the catch block remove exactly what this
                // attempt added.
                int sessionCount = m_sessions.Count, journalCount = m_journals.Count;
                try
                {
                    // Collection notifications are held back while rows are inserted, instead of
                    // being raised per row.
                    using(new SuppressCollectionNotifications(m_sessions, true))
                    {
                        // Sessions are matched by clientid; string concatenation turns a null
                        // SqlId into nothing, giving clientid = ''.
                        using (var dataTable=SqlDb.GetDataTable("select * from sessions where clientid = '" +
                                                           SqlId +
                                                           "'"))
                        {
                            foreach (DataRow dataRow in dataTable.Rows)
                            {
                                // The moduleid text must name a ModuleId member; otherwise
                                // Enum.Parse throws, and the whole load goes to the catch block.
                                ModuleId moduleId =
                                    (ModuleId)Enum.Parse(typeof(ModuleId),
                                        dataRow.ConvertTo<string>("moduleid"));
                                // A null ModuleIds list means no filter; otherwise sessions of
                                // other modules are skipped and never enter m_sessions.
                                if (DatabaseManager.ModuleIds == null ||
                                    DatabaseManager.ModuleIds.Contains(moduleId))
                                {
                                    Earside earside = dataRow.ConvertTo<string>("earside").Parse<Earside>();
                                    // Each row goes to index 0, so the list ends in reverse table
                                    // order; rows A, B, C give C, B, A.
                                    m_sessions.Insert(0,
                                        new SQLiteSession(moduleId,
                                            earside,
                                            this,
                                            dataRow));
                                }
                            } // foreach
                        }
                    }
                    using(new SuppressCollectionNotifications(m_journals, true))
                    {
                        using (var dataTable=SqlDb.GetDataTable("select * from journals where clientid = '" +
                                                          SqlId + "'"))
                        {
                            foreach (DataRow dataRow in dataTable.Rows)
                            {
                                // Journals are appended and keep table order, which is why the
                                // rollback below trims them from the end.
                                m_journals.Add(new SQLiteJournal(this, dataRow));
                            } // foreach
                        }
                    }
                    // The flag is set only after both tables were read; after a failure it stays
                    // false, so the next access tries again.
                    m_isDataLoaded = true;
                }
                catch (Exception ex)
                {
                    // The rows this load added are taken out again, so the next access reads
                    // them once.
                    while(m_sessions.Count > sessionCount)
                        m_sessions.RemoveAt(0);
                    // Because journals were appended, removing at journalCount takes off only the
                    // tail this attempt added.
                    while(m_journals.Count > journalCount)
                        m_journals.RemoveAt(journalCount);
                    ErrorLogger.Log("Database", ex);
                    SuiteProps.WarningMessageBox(ex.Message);
                }
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        private string GetValue(string key)
        {
            // Turns each column name from s_columnNames into the text Save stores. Dates use the
            // invariant culture, gender becomes its number, status becomes "1" or "0", and a null
            // DateOfBirth becomes "". Any key not listed yields "".
            return key switch
            {
                "guid" => m_guid.ToString(),
                "city" => City,
                "firstname" => FirstName,
                "homephone" => HomePhone,
                "patientno" => Number,
                "createdby" => CreatedBy,
                "physician" => Physician,

                "lastname" => LastName,
                "address1" => Address1,
                "address2" => Address2,
                "middlename" => MiddleName,
                "createdate" => CreatedDate.ToString("yyyy-MM-dd HH:mm:sss", CultureInfo.InvariantCulture),

                "gender" => ((int)Gender).ToString(),
                "status" => IsActive ? "1" : "0",
                "dateofbirth" => DateOfBirth is {} ? DateOfBirth.Value.ToString("yyyy-MM-dd HH:mm:sss", CultureInfo.InvariantCulture) : "",

                "mobilephone" => MobilePhone,
                "ssn" => SSN,
                "zip" => ZipCode,
                "state" => State,
                "email" => Email,
                "comment" => Comment,

                _ => ""
            };
        }

        /// <summary>
        /// Adds the specified session.
        /// </summary>
        /// <param name="session">The session.</param>
        public void Add(ISession session)
        {
            // Loading first puts the stored sessions in the list, so the new session goes to the
            // front like loaded rows, and a later access does not query again.
            LoadData();
            // The session's owner is set before it becomes visible in the list.
            session.Client = this;
            m_sessions.Insert(0, session);
        }

        /// <summary>
        /// Removes the specified session.
        /// </summary>
        /// <param name="session">The session.</param>
        public void Remove(ISession session)
        {
            // A session not in this client's list is ignored, so no database delete runs for it.
            if(m_sessions.IndexOf(session) < 0)
            {
                return;
            }
            // The session leaves the in-memory list before its row is deleted.
            m_sessions.Remove(session);
            ((SQLiteSession)session).RemoveFromDatabase();
        }

        /// <summary>
        /// Adds the specified journal.
        /// </summary>
        /// <param name="journal">The journal.</param>
        public void Add(IJournal journal)
        {
            // Unlike Add(ISession), this neither calls LoadData nor sets the journal's client.
            m_journals.Add(journal);
        }

        /// <summary>
        /// Removes the specified journal.
        /// </summary>
        /// <param name="journal">The journal.</param>
        public void Remove(IJournal journal)
        {
            // Only the in-memory list changes here; no journal row is deleted.
            m_journals.Remove(journal);
        }

        /// <summary>
        /// Gets the database.
        /// </summary>
        /// <value>The database.</value>
        [JsonIgnore]
        private IDatabase Database => DatabaseManager.Database;

        /// <summary>
        /// The as-cast gives null when the current database is not a SQLiteDatabase; SqlDb and
        /// RemoveFromDatabase dereference it.
        /// </summary>
        [JsonIgnore]
        private SQLiteDatabase SQLiteDatabase => Database as SQLiteDatabase;

        /// <summary>
        /// Gets the SQL databases.
        /// </summary>
        /// <value>The SQL databases.</value>
        [JsonIgnore]
        private SQLiteEngine SqlDb => SQLiteDatabase.SQLiteEngine;

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public bool Save()
        {
            // Builds the map in s_columnNames order. That list has no "id", so the id is never
            // written, and on insert the value returned by Insert becomes the id.
            IDictionary<string,string> _GetData()
            {
                Dictionary<string,string> data = [];
                foreach(string key in s_columnNames)
                {
                    data.Add(key,GetValue(key));
                }

                return data;
            }

            // On a read-only database, Save returns false and writes nothing; edited properties
            // stay changed only in memory.
            if(Database.IsReadOnly)
            {
                return false;
            }
            if(m_sqlId == null)
            {
                // CreatedDate is stamped before _GetData runs, so the inserted row carries it.
                CreatedDate = DateTime.Now;
                m_sqlId = SqlDb.Insert("clients",_GetData());
            }
            else
            {
                // An existing client's row is updated in place, matched by its id.
                SqlDb.Update("clients" , _GetData() , "id=" + m_sqlId);
            }

            // If Insert gave back no id, Save returns false, and ClientId and m_dataRow stay as
            // they were.
            if(m_sqlId == null)
            {
                return false;
            }
            ClientId = (int)m_sqlId.Value;
            // Rereading the stored row keeps m_dataRow in step with what was written, so a later
            // Load reproduces the saved values rather than the constructor's original row.
            m_dataRow = SqlDb.GetDataTable("select * from clients where id = " + m_sqlId).Rows[0];
            return true;
        }

        /// <summary>
        ///     Removes from database.
        /// </summary>
        public void RemoveFromDatabase()
        {
            // A client that was never saved has no row, so nothing is deleted.
            if(m_sqlId.HasValue)
            {
                SQLiteDatabase.SQLiteEngine.Delete("clients","id = " + m_sqlId);
                // Without cascading deletes, sessions are removed one by one, read first if they
                // were never accessed.
                if(!SQLiteDatabase.SQLiteEngine.IsCascadingSupported)
                {
                    // Only sessions that pass the ModuleIds filter in LoadData end up in
                    // m_sessions and reach the loop below.
                    LoadData();
                    foreach(ISession session in m_sessions)
                    {
                        (session as SQLiteSession)?.RemoveFromDatabase();
                    }
                }
            }
        }
        #endregion

    }


    /// <summary>
    /// Extension class DataRowExtensions.
    /// </summary>
    internal static class DataRowExtensions
    {
        /// <summary>
        /// Converts to.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dataRow">The data row.</param>
        /// <param name="key">The key.</param>
        /// <returns>``0.</returns>
        public static T ConvertTo<T>(this DataRow dataRow , string key)
        {
            // DBNull becomes default(T): null for string and 0 for long, so a NULL status reads as
            // inactive.
            if(dataRow[key].GetType()==typeof(System.DBNull))
            {
                return default(T);
            }
            // This is a direct unboxing cast, so the stored type must match T exactly; an integer
            // column comes back as long, and asking for int would throw.
            return (T)dataRow[key];
        }
    }
}
