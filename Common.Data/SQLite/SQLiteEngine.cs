/*
 * Wraps one SQLite connection and builds SQL text for the data classes. Open creates the file if
 * it is missing and enables foreign keys; the other methods then run on that connection, and many
 * return null, false or nothing when it is not open. Insert and Update take two paths chosen by
 * the dictionary's value type: string values are inlined with doubled quotes, and anything else is
 * bound as positional parameters @0, @1… whose DbType comes from m_typeMap. Failures are handled
 * unevenly: GetDataTable, ExecuteNonQuery, Insert and Update log and rethrow, ExecuteScalar and
 * DoesColumnExist log and return a default, and the Create methods, Delete and ClearTable return
 * false silently.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace Common.Data.SQLite
{
	internal class SQLiteEngine
    {
        string m_dbConnection;
        SQLiteConnection m_cnn;
		/// <summary>
		/// Keyed by a value's runtime type; DBNull maps to Object so null values bind as SQL NULL.
		/// A value whose type is missing, such as an enum, makes the lookup throw
		/// KeyNotFoundException, which Insert and Update log and rethrow.
		/// </summary>
		readonly Dictionary<Type, DbType> m_typeMap = new Dictionary<Type, DbType>();

        public SQLiteEngine()
        {
			m_typeMap[typeof(byte)]			= DbType.Byte;
			m_typeMap[typeof(sbyte)]		= DbType.SByte;
			m_typeMap[typeof(short)]		= DbType.Int16;
			m_typeMap[typeof(ushort)]		= DbType.UInt16;
			m_typeMap[typeof(int)]			= DbType.Int32;
			m_typeMap[typeof(uint)]			= DbType.UInt32;
			m_typeMap[typeof(long)]			= DbType.Int64;
			m_typeMap[typeof(ulong)]		= DbType.UInt64;
			m_typeMap[typeof(float)]		= DbType.Single;
			m_typeMap[typeof(double)]		= DbType.Double;
			m_typeMap[typeof(decimal)]		= DbType.Decimal;
			m_typeMap[typeof(bool)]			= DbType.Boolean;
			m_typeMap[typeof(string)]		= DbType.String;
			m_typeMap[typeof(char)]			= DbType.StringFixedLength;
			m_typeMap[typeof(Guid)]			= DbType.Guid;
			m_typeMap[typeof(DateTime)]		= DbType.DateTime;
			m_typeMap[typeof(DateTimeOffset)] = DbType.DateTimeOffset;
			m_typeMap[typeof(byte[])]		= DbType.Binary;
			m_typeMap[typeof(byte?)]		= DbType.Byte;
			m_typeMap[typeof(sbyte?)]		= DbType.SByte;
			m_typeMap[typeof(short?)]		= DbType.Int16;
			m_typeMap[typeof(ushort?)]		= DbType.UInt16;
			m_typeMap[typeof(int?)]			= DbType.Int32;
			m_typeMap[typeof(uint?)]		= DbType.UInt32;
			m_typeMap[typeof(long?)]		= DbType.Int64;
			m_typeMap[typeof(ulong?)]		= DbType.UInt64;
			m_typeMap[typeof(float?)]		= DbType.Single;
			m_typeMap[typeof(double?)]		= DbType.Double;
			m_typeMap[typeof(decimal?)]		= DbType.Decimal;
			m_typeMap[typeof(bool?)]		= DbType.Boolean;
			m_typeMap[typeof(char?)]		= DbType.StringFixedLength;
			m_typeMap[typeof(Guid?)]		= DbType.Guid;
			m_typeMap[typeof(DateTime?)]	= DbType.DateTime;
			m_typeMap[typeof(DateTimeOffset?)] = DbType.DateTimeOffset;
			m_typeMap[typeof(DBNull)]		= DbType.Object;
		}

        /// <summary>
        /// A failed open is logged inside Open and leaves the engine constructed but with IsOpen
        /// false.
        /// </summary>
        public SQLiteEngine(string filePath) : this() => Open(filePath);

        ~SQLiteEngine() => Close();

		public void Dispose() => Close();

		public bool IsCascadingSupported => true;

		[System.Security.SecuritySafeCritical]
		void Open() => m_cnn.Open();

		public bool Open(string filePath)
        {
            try
            {
				// Any earlier connection is closed and disposed first, so reopening switches
				// files.
				Close();
				m_dbConnection = "Data Source=" + filePath + "; Version=3";

				if (File.Exists(filePath))
					m_cnn = new SQLiteConnection(m_dbConnection);
				else
				{
					// Need to create a file when opening connection
					m_cnn = new SQLiteConnection(m_dbConnection + "; New=True");
				}

				// SQLite enforces foreign keys per connection and defaults to off, so every Open
				// must switch them on; without that, the cascade clauses written by CreateTable
				// have no effect.
				Open();

				// pragma foreign_keys = ON doesn't work from the constructor
				ExecuteNonQuery("PRAGMA foreign_keys = ON");

				return IsOpen;
			}
			catch (Exception e)
			{
				// After a failure the connection is closed but still referenced, so IsOpen reads
				// false.
				m_cnn?.Close();
				ProcessError(e);
			}
			return false;
		}

        public void Close()
        {
			if (IsOpen)
			{
				m_cnn.Close();
				m_cnn.Dispose();
				m_cnn = null;
			}
		}

		public bool IsOpen => m_cnn != null && m_cnn.State == ConnectionState.Open;

		void ProcessError(Exception e) => SuiteTools.ErrorLogger.Log(e.Source, e);

		/// <summary>
		/// Reads the whole result into memory; an error is logged and rethrown to the caller.
		/// </summary>
		public DataTable GetDataTable(string sql)
		{
			if (!IsOpen)
				return null;

			DataTable dt = new DataTable();
			try
			{
				using (SQLiteCommand cmd = new SQLiteCommand(sql, m_cnn))
				{
					using (SQLiteDataReader reader = cmd.ExecuteReader())
					{
						dt.Load(reader);
						reader.Close();
					}
				}
			}
			catch (Exception e)
			{
				ProcessError(e);	// Log the error
				throw;
			}
            return dt;
        }

        public void ExecuteNonQuery(string sql) => ExecuteNonQuery(sql, out int _);

		public void ExecuteNonQuery(string sql, out int rowsUpdated)
		{
			rowsUpdated = 0;
			if (!IsOpen)
				return;

			try
			{
				using (SQLiteCommand cmd = new SQLiteCommand(sql, m_cnn))
				{
					rowsUpdated = cmd.ExecuteNonQuery();
				}
			}
			catch (Exception e)
			{
				ProcessError(e);    // Log the error
				throw;
			}
		}

        /// <summary>
        /// Returns null for a closed connection, for an error that was logged, and for a query with
        /// no rows, so callers cannot tell these apart.
        /// </summary>
        public object ExecuteScalar(string sql)
        {
			if (!IsOpen)
				return null;

			try
			{
				using (SQLiteCommand cmd = new SQLiteCommand(sql, m_cnn))
				{
					return cmd.ExecuteScalar();
				}
			}
			catch (Exception e)
			{
				ProcessError(e);    // Log the error
			}			
			return null;
        }

		public bool DoesTableExist(string tableName)
		{
			try
			{
				// count(*) comes back as a long; quotes are doubled, so a name like it's is sent
				// as 'it''s'.
				var result = ExecuteScalar($"SELECT count(*) FROM sqlite_master WHERE type='table' AND name='{tableName?.Replace("'", "''")}'");
				return result != null && (long)result == 1;
			}
			catch
			{
			}
			return false;
		}

		public bool DoesColumnExist(string tableName, string columnName)
		{
			try
			{
				using (SQLiteCommand cmd = m_cnn.CreateCommand())
				{
					// table_info gives one row per column; names are compared with ordinal,
					// case-sensitive Equals, so Data does not match data.
					cmd.CommandText = $"PRAGMA table_info('{tableName?.Replace("'", "''")}')";
					using (SQLiteDataReader reader = cmd.ExecuteReader())
					{
						int ordinal = reader.GetOrdinal("Name");
						while (reader.Read())
						{
							if (reader.GetString(ordinal).Equals(columnName))
								return true;
						}
					}
				}
			}
			catch (Exception e)
			{
				ProcessError(e);    // Log the error
			}
			return false;
		}

		/// <summary>
		/// Example: columns {id: INTEGER, name: TEXT} with primaryKey id give CREATE TABLE t (id
		/// INTEGER, name TEXT, PRIMARY KEY (id)); a foreign key is added only when foreignKey,
		/// referencedKey and foreignTable are all set.
		/// </summary>
		public bool CreateTable(string name, Dictionary<string, string> columns, string primaryKey = null, string foreignKey = null, string referencedKey = null, string foreignTable = null, bool cascade = true)
		{
			if (!IsOpen || columns.Count < 1)
				return false;

			string vals = string.Join(", ", columns.Select(n => n.Key + ' ' + n.Value));
			if (primaryKey != null)
				vals += ", PRIMARY KEY (" + primaryKey + ")";
			
			if (foreignKey != null && referencedKey != null && foreignTable != null)
			{
				vals += ", FOREIGN KEY(" + foreignKey + ") REFERENCES " + foreignTable + '(' + referencedKey + ')';

				if (cascade)
					vals += " ON UPDATE CASCADE ON DELETE CASCADE";
			}				

			var sql = "CREATE TABLE " + name + " (" + vals + ");";
			try
			{
				ExecuteNonQuery(sql);
				return true;
			}
			catch
			{ }
			return false;
		}

		public bool CreateColumn(string tableName, string columnName, string type)
		{
			var sql = $"ALTER TABLE {tableName} ADD COLUMN '{columnName?.Replace("'", "''")}' {type}";
			try
			{
				ExecuteNonQuery(sql);
				return true;
			}
			catch
			{ }
			return false;
		}

		public bool CreateIndex(string name, string tableName, string columnName)
		{
			try
			{
				ExecuteNonQuery($"CREATE INDEX {name} ON {tableName} ({columnName});");
				return true;
			}
			catch
			{
			}
			return false;
		}

		public bool Update<ValueT>(string tableName, IDictionary<string, ValueT> data, string where)
		{
			if (!IsOpen || data.Count == 0)
				return false;

			try
			{
				// The check uses the declared type ValueT, so an IDictionary<string, object> takes
				// the parameter path even when every value is a string.
				if (typeof(ValueT) == typeof(string))
				{
					string vals = "";
					// Each pair becomes key = 'value' followed by a comma; {a: x, b: it's} gives a
					// = 'x', b = 'it''s' once the last comma is cut below.
					foreach (var val in data)
						vals += $" {val.Key} = '{val.Value?.ToString().Replace("'", "''")}',";
					vals = vals.Substring(0, vals.Length - 1);

					// A null where adds no WHERE clause, so every row of the table is updated.
					ExecuteNonQuery($"UPDATE {tableName} SET {vals} {(where == null ? "" : "WHERE " + where)};");
				}
				else
				{
					List<string> values = new List<string>();
					int i = 0;
					foreach (var val in data)
					{
						values.Add($"{val.Key}=@{i}");
						++i;
					}
					string vals = string.Join(",", values);
					using (SQLiteCommand cmd = new SQLiteCommand($"UPDATE {tableName} SET {vals} {(where == null ? "" : "WHERE " + where)};", m_cnn))
					{
						int parameterIndex = 0;
						// Values are bound in the order the loop above numbered the keys, which
						// relies on the dictionary enumerating keys and values in the same order.
						foreach (var val in data.Values)
						{
							object v = (object)val ?? DBNull.Value;
							cmd.Parameters.Add(new SQLiteParameter('@' + parameterIndex.ToString(), m_typeMap[v.GetType()]) { Value = v });
							++parameterIndex;
						}

						cmd.ExecuteNonQuery();
					}					
				}
				return true;
			}
			catch (Exception e)
			{
				ProcessError(e);
				throw;
			}
		}

		/// <summary>
		/// Errors are logged by ExecuteNonQuery and then turned into false here.
		/// </summary>
		public bool Delete(string tableName, string where)
        {
			try
			{
				ExecuteNonQuery($"DELETE FROM {tableName} WHERE {where};");
				return true;
			}
			catch { }
			return false;
        }


		public long? Insert<ValueT>(string tableName, IDictionary<string, ValueT> data)
		{
			// last_insert_rowid is kept per connection, so it must run on the same connection
			// right after the insert; with FROM tableName it yields one equal row per table row,
			// and only the first is read.
			long? _GetLastInsertedId(SQLiteCommand command)
			{	// It's important to do this within the same connection
				command.CommandText = "SELECT last_insert_rowid() FROM " + tableName;
				using (DataTable t = new DataTable())
				{
					using (SQLiteDataReader r = command.ExecuteReader())
						t.Load(r);
					return (long)t.Rows[0][0];
				}
			}

			if (!IsOpen || data.Count == 0)
				return null;
			try
			{
				string names = string.Join(",", data.Keys.ToArray());

				if (typeof(ValueT) == typeof(string))
				{	// Make a string of argument values - escaping so strings are okay
					// In this path a null value becomes the empty string '' rather than NULL.
					string values = string.Join(",", data.Values.ToArray().Select(n => '\'' + (n?.ToString().Replace("'", "''") ?? "") + '\''));
					using (SQLiteCommand cmd = new SQLiteCommand("INSERT INTO " + tableName + "(" + names + ") VALUES(" + values + ");", m_cnn))
					{
						cmd.ExecuteNonQuery();
						return _GetLastInsertedId(cmd);
					}
				}

				List<string> parameterNames = new List<string>();
				// Three columns give VALUES(@0,@1,@2), filled below from the values in enumeration
				// order.
				for (int i = 0; i < data.Count; ++i)
					parameterNames.Add('@' + i.ToString());
				string vallist = string.Join(",", parameterNames);

				using (SQLiteCommand cmd = new SQLiteCommand("INSERT INTO " + tableName + "(" + names + ") VALUES(" + vallist + ");", m_cnn))
				{
					int i = 0;
					foreach (var val in data.Values)
					{
						object v = (object)val ?? DBNull.Value;
						cmd.Parameters.Add(new SQLiteParameter('@' + i.ToString(), m_typeMap[v.GetType()]) { Value = v });
						++i;
					}
					cmd.ExecuteNonQuery();
					return _GetLastInsertedId(cmd);
				}
			}
			catch (Exception e)
			{
				ProcessError(e);
				throw;
			}
		}

		/// <summary>
		/// Deletes rows from every table but keeps the tables; a failure in one ClearTable is
		/// swallowed, so true can come back with some tables still filled.
		/// </summary>
		public bool ClearDatabase()
        {
			try
			{
				if (!IsOpen)
					return false;

				DataTable tables = GetDataTable("SELECT name FROM sqlite_master WHERE TYPE='table' ORDER BY name;");
				if (tables == null)
					return false;

                foreach (DataRow row in tables.Rows)
                {
					ClearTable(row["name"].ToString());
                }
				return true;
            }
			catch (Exception e)
            {
				ProcessError(e);
				return false;
            }
        }

		public bool ClearTable(string table)
		{
			try
			{
				ExecuteNonQuery($"DELETE FROM {table};");
				return true;
			}
			catch { }
			return false;
		}

		public long GetDatabaseUserVersion()
        {
			// Reads SQLite's user_version header integer, which is 0 in a new file, as a long.
			using (SQLiteCommand cmd = m_cnn.CreateCommand())
			{
				cmd.CommandText = "pragma user_version;";
				return (long)cmd.ExecuteScalar();
			}
		}

		public bool SetDatabaseUserVersion(long newUserVersion)
		{
			using (SQLiteCommand cmd = m_cnn.CreateCommand())
			{
				cmd.CommandText = $"pragma user_version = {newUserVersion};";
				cmd.ExecuteNonQuery();
				return true;
			}
		}
	} // class
} // namespace
