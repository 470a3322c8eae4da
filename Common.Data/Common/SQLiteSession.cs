/*
 * Stores a session as a row in the sessions table and each of its data sets as a compressed JSON
 * blob in the tests table, linked by sessionid. Save writes the session row first, inserting or
 * updating by the stored id, because each tests row needs that id; StoreDataSet then serializes,
 * compresses and inserts or updates every data set that has data. Load reads the tests rows once,
 * and only for a session that has an id, rebuilding data sets through DatasetFactory and
 * PopulateObject. RemoveFromDatabase deletes the rows and clears the ids, so a later Save inserts
 * fresh ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using Common.Data;
using Common.Data.Helpers;
using Common.Data.SQLite;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

using Newtonsoft.Json;

using Common.SuiteTools;

namespace Common.Data.Common
{
	[JsonObject]
    internal class SQLiteSession : BaseSession
	{
		const int DataVersion = 1;

		Guid m_guid;
		long? m_sqlId;

		public SQLiteSession() => m_guid = Guid.NewGuid();

		public SQLiteSession(ModuleId moduleId, Earside earside, IClient client = null, DataRow dataRow = null)
			: base(moduleId, earside, client)
		{
			if (dataRow != null)
			{
				m_sqlId = (long)dataRow["id"];
				m_guid = new Guid((string)dataRow["guid"]);
				CreationDate = DateTime.Parse((string)dataRow["createdate"], System.Globalization.CultureInfo.InvariantCulture);
				Description = dataRow["description"] as string;
			}
			else
			{
				m_guid = Guid.NewGuid();
				CreationDate = DateTime.Now;
			}
		}

		public override Guid Guid { get => m_guid; protected set => m_guid = value; }

		[JsonIgnore]
		public override object DatabaseId => m_sqlId;

		[JsonIgnore]
		IDatabase Database => DatabaseManager.Database;

		[JsonIgnore]
		SQLiteDatabase SQLiteDatabase => Database as SQLiteDatabase;

	#region Save to database
		public override bool Save(bool asNew = false)
		{
			// Clearing every id and issuing a new Guid and date makes the code below insert a full
			// new set of rows instead of updating the old ones; this happens before the read-only
			// check.
			if (asNew)
			{ // Save as a new session
				foreach (var ds in DataSets)
					(ds as BaseDataSet).DatabaseId = null;
				m_sqlId = null;
				m_guid = Guid.NewGuid();
				CreationDate = DateTime.Now;
			}

			if (Database.IsReadOnly)
				return false;

			try
			{
				// Marking the session as loaded keeps a later Load from clearing m_dataSets and
				// replacing the in-memory data sets with the stored ones.
				m_isLoaded = true;
				// GetData runs after this, so the sessions row is written with a null description.
				Description = null;		// Serialization will store it if everythings okay - this is to clean it up

				if (!m_sqlId.HasValue)
					m_sqlId = SQLiteDatabase.SQLiteEngine.Insert("sessions", GetData());
				else
					SQLiteDatabase.SQLiteEngine.Update("sessions", GetData(), "id=" + m_sqlId);

				foreach (var ds in DataSets.Where(n => n.HasData))
					StoreDataSet(ds);

				IsModified = false;
				OnPropertyChanged(nameof(Description));
				return true;
			}
			catch(Exception e)
			{ // Failed to save
				// The session row may already be written while some data sets are not, and
				// IsModified stays set.
				SuiteProps.ErrorMessageBox(e.Message);
			}
			return false;
		}

		IDictionary<string, object> GetData() => new Dictionary<string, object>() // Used to load and save the data from/into the database
		{
			{ "guid", m_guid.ToString() },
			{ "clientid", ((SQLiteClient)Client).SqlId.ToString() },
			{ "createdate", CreationDate.ToString("yyyy-MM-dd HH:mm:sss", System.Globalization.CultureInfo.InvariantCulture) },
			{ "moduleid", ModuleId.ToString() },
			{ "earside", Earside.ToString() },
			{ "description", Description },
		};

		void StoreDataSet(IDataSet dataSet)
		{
			Dictionary<string, object> _MakeData(IDataSet dataSet, byte[] data)
				=> new Dictionary<string, object>()
				{
					{ "guid", m_guid.ToString() },
					{ "sessionid", DatabaseId },
					{ "testid", dataSet.TestId.ToString() },
					{ "testtype", (int)dataSet.TestId },
					{ "dataversion", DataVersion },
					{ "data", data }
				};

			if (!JsonTools.Save(dataSet, out byte[] tmpData, 0, SessionSerializerHelper.Converters.ToArray()))
				throw new Exception("Cannnot store object");

			tmpData = SuiteProps.CompressData(tmpData);

			// A data set without a database id gets a new tests row and keeps the returned rowid;
			// otherwise its existing row is overwritten.
			if (dataSet.DatabaseId == null)
				(dataSet as BaseDataSet).DatabaseId = SQLiteDatabase.SQLiteEngine.Insert("tests", _MakeData(dataSet, tmpData));
			else
				SQLiteDatabase.SQLiteEngine.Update("tests", _MakeData(dataSet, tmpData), "id=" + dataSet.DatabaseId);

			HasNewData = IsModified = false;
		}

	#endregion

	#region Loading from database
		protected override bool Load()
		{
			lock (this)
			{
				if (m_isLoaded || !m_sqlId.HasValue)
					return false;

				// Set before reading, so any later call returns false at once, even if this one
				// loaded nothing.
				m_isLoaded = true;
				m_dataSets.Clear();

				DataTable dt = SQLiteDatabase.SQLiteEngine.GetDataTable("select * from tests where sessionid = '" + m_sqlId + "'");

				foreach (DataRow row in dt.Rows)
				{
					// Rows that cannot be read come back as null and are skipped, so the session
					// loads with the remaining data sets.
					IDataSet dataSet = LoadDataSet(row);
					if (dataSet != null)
					{
						m_dataSets.Add(dataSet);
						dataSet.PropertyChanged += base.OnDataSetPropertyChanged;
					}
				}
				OnPropertyChanged("HasData");
				HasNewData = false;
				IsModified = false;
				return true;
			}
		}

		IDataSet LoadDataSet(DataRow dataRow)
		{
			if (dataRow == null)
				return null;

			// Declared outside the try so the catch can log the JSON text with the error; an empty
			// string is logged when the failure comes before it is read.
			string data = null;

			try
			{
				TestId testId = 0;
				if (dataRow["testid"] != null)
					Enum.TryParse(dataRow.ConvertTo<string>("testid"), out testId);
				// The testid column holds the enum name; when it parses to Invalid, the numeric
				// testtype column is tried, and a row that is still Invalid is skipped.
				if (testId == TestId.Invalid)
					testId = (TestId)Convert.ToInt32(dataRow["testtype"]);
				if (testId == TestId.Invalid)
					return null;

				IDataSet dataSet = DatasetFactory.CreateDataSet(testId, this, Convert.ToInt64(dataRow["id"]));
				using (Stream memStream = new MemoryStream(SuiteProps.DecompressData((byte[])dataRow["data"])))
				{
					using (var sr = Seldavex.MvvmTools.Helpers.Implementations.StreamHelper.CreateStreamReader(memStream, false, 1024))
					{
						data = sr.ReadToEnd();
						JsonConvert.PopulateObject(data, dataSet, new JsonSerializerSettings() { Converters = SessionSerializerHelper.Converters });
						HasNewData = IsModified = false;
						return dataSet;
					}
				}
			}
			catch(Exception e)
			{
				SuiteTools.ErrorLogger.Log(e.Source, e, data ?? String.Empty);
				SuiteProps.ErrorMessageBox(e.Message);
			}
			return null;
		}
	#endregion

		public override object Clone()
		{
			// A null row gives the copy a new Guid, the current time and no database id, so saving
			// it inserts new rows.
			var newSession = new SQLiteSession(ModuleId, Earside, m_client, null);
			CloneTo(newSession);
			return newSession;
		}

		public void RemoveFromDatabase()
		{
			if (m_sqlId.HasValue)
			{
				SQLiteDatabase.SQLiteEngine.Delete("sessions", "id = " + m_sqlId);
				// With cascading reported, the test rows are left to the foreign key cascade and only
				// the ids are cleared, so a later save inserts them again.
				foreach (var d in DataSets.Where(n => n.DatabaseId != null))
				{
					if (!SQLiteDatabase.SQLiteEngine.IsCascadingSupported)	// Delete datasets from database
						SQLiteDatabase.SQLiteEngine.Delete("tests", "id=" + d.DatabaseId);
					(d as BaseDataSet).DatabaseId = null;
				}
				m_sqlId = null;
			}
		}
	} // class
} // namespace
