/*
 * Keeps one journal entry as a row of the journals table, reached through the SQLite engine of the
 * current database. A journal is either new, with a fresh Guid and the current time, or rebuilt
 * from a fetched DataRow whose data blob Load copies into TextData. Save inserts the row on its
 * first call and keeps the returned id, then updates by that id. Entries created on an earlier
 * day, or held in a read-only database, are never written.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Common.Data.Helpers;
using Common.Data.SQLite;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

using Newtonsoft.Json;

using Common.SuiteTools;

namespace Common.Data.Common
{
    internal class SQLiteJournal : JournalData, IJournal
	{
		const int CurrentDataVersion = 1;

		Guid m_guid;
		SQLiteClient m_client;
		DataRow m_dataRow;
		int m_dataVersion = CurrentDataVersion;
		long? m_sqlId;

		/// <summary>
		/// Sets only the Guid; a client must be assigned before Save, since GetData reads the
		/// client's SqlId.
		/// </summary>
		public SQLiteJournal() => m_guid = Guid.NewGuid();

		public SQLiteJournal(SQLiteClient client = null, DataRow dataRow = null)
		{
			m_client = client;
			m_dataRow = dataRow;
			if (dataRow != null)
			{
				m_sqlId = (long)dataRow["id"];
				m_guid = new Guid((string)dataRow["guid"]);
				m_createDate = DateTime.Parse((string)dataRow["createdate"], System.Globalization.CultureInfo.InvariantCulture);
				// An entry created yesterday compares unequal to today's date and becomes
				// read-only, so Save returns without writing it.
				m_isReadOnly = m_createDate.Date != DateTime.Today;

				Load();
			}
			else
			{
				m_guid = Guid.NewGuid();
				m_createDate = DateTime.Now;
			}
		}

		[JsonIgnore]
		SQLiteDatabase SQLiteDatabase => DatabaseManager.Database as SQLiteDatabase;
	#nullable enable
		[JsonIgnore]
		public DataRow? DataRow { get => m_dataRow; set => SetProperty(value, ref m_dataRow); }
	#nullable disable

		public Guid Guid => m_guid;

		[JsonIgnore]
		public bool IsInDatabase => m_sqlId.HasValue;

		[JsonIgnore]
		public IClient Client { get => m_client; set => m_client = (SQLiteClient)value; }

		Dictionary<string, object> GetData() // Used to load and save the data from/into the database
		{
			return new Dictionary<string, object>()
			{
				{ "guid", m_guid.ToString() },
				{ "clientid", m_client.SqlId.ToString() },
				{ "createdate", m_createDate.ToString("yyyy-MM-dd HH:mm:sss", System.Globalization.CultureInfo.InvariantCulture) },
				{ "dataversion", m_dataVersion },
				{ "data", TextData }
			};
		}

		public void Save()
		{
			if (SQLiteDatabase.IsReadOnly || m_isReadOnly)
				return;
			m_dataVersion = CurrentDataVersion;

			if (!m_sqlId.HasValue)
				m_sqlId = SQLiteDatabase.SQLiteEngine.Insert("journals", GetData());
			else
				SQLiteDatabase.SQLiteEngine.Update("journals", GetData(), "id=" + m_sqlId);
			HasNewData = IsModified = false;
		}

		void Load()
		{
			TextData = (byte[])m_dataRow["data"];
			HasNewData = IsModified = false;
		}
	}
} // namespace
