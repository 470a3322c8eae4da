/*
 * Integration tests for the SQLite-backed client store. Each test instance gets its own temporary
 * folder, registers a Configuration for it and opens SQLiteDatabase on Database/Database.sqlite
 * inside it. Helpers create a saved client and an audiogram session holding one curve. Tests then
 * either reopen the file through a new SQLiteDatabase or count rows over a separate raw connection
 * to see what reached disk. Every database opened through Connect is tracked so that Dispose can
 * close them all before the folder is deleted.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Common.Config;
using Common.Data.Aud.Audiometry;
using Common.Data.Common;
using Common.Data.SQLite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Services;

namespace Tests
{
    public class DataTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance; xUnit builds a fresh class instance for each test, so tests
        /// never share a database file.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "data-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string m_file;
        private readonly List<SQLiteDatabase> m_databases = new List<SQLiteDatabase>();

        public DataTests()
        {
            m_file = Path.Combine(m_folder, "Database", "Database.sqlite");
            // Registered before any database is opened, with the temporary folder as its root.
            SeldavexServiceProvider.Register<IConfiguration>(new Configuration(m_folder));
        }

        public void Dispose()
        {
            // Closing every tracked database and clearing the connection pool releases file
            // handles; pooled connections could otherwise keep the file open and block the delete.
            m_databases.ForEach(d => d.Dispose());
            SQLiteConnection.ClearAllPools();
            // An IOException during the delete is swallowed, so cleanup cannot fail a test that
            // already passed.
            try
            {
                Directory.Delete(m_folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Opens a tracked database and fails the test unless Connect reports Success.
        /// </summary>
        private SQLiteDatabase Connect(bool readOnly = false)
        {
            var database = new SQLiteDatabase(m_file, readOnly);
            m_databases.Add(database);
            Assert.Equal(ConnectionResult.Success, database.Connect());
            return database;
        }

        /// <summary>
        /// Reads one integer through its own connection, bypassing SQLiteDatabase, so the result
        /// shows the state of the file itself; SQLite integers come back as Int64, hence the long
        /// cast.
        /// </summary>
        private long Scalar(string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + m_file))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                    return (long)command.ExecuteScalar();
            }
        }

        private static IClient NewClient(IDatabase database)
        {
            IClient client = database.CreateClient();
            // The apostrophe in the last name checks that text values are stored intact.
            client.FirstName = "Aino";
            client.LastName = "O'Neil";
            client.Gender = Gender.Female;
            client.DateOfBirth = new DateTime(2019, 12, 31);
            client.City = "Oulu";
            client.IsActive = true;
            // Saved before it is added to the database's client list; Save returning true means
            // the row was written.
            Assert.True(client.Save());
            database.AddClient(client);
            return client;
        }

        private static ISession NewAudiogramSession(IDatabase database, IClient client)
        {
            // The client is selected first, and the session is created after that.
            database.SelectClient(client);
            ISession session = database.CreateSession(ModuleId.Aud, Earside.Left);
            // ExtraData carries a TestLog, so the read-back test can check this payload as well as
            // the points.
            var curve = new AudiometryCurveData { Earside = Earside.Left, ThresholdType = ThresholdType.Threshold, TransducerData = new TransducerData(new TestTransducer()), ExtraData = new TestLog { Points = { 3, 4 } } };
            curve.Add(new AudiometryDataPoint(500, 20, AudStatus.OK));
            curve.Add(new AudiometryDataPoint(1000, 35.5, AudStatus.OK));
            var dataSet = new AudiometryDataSet();
            dataSet.Add(curve);
            session.Add(dataSet);
            // Added to the client's sessions but not saved; callers call Save themselves.
            client.Add(session);
            return session;
        }

        [Fact]
        public void NewFileGetsSchema()
        {
            Connect();

            // A fresh file must get all four tables and schema version 3 in user_version.
            Assert.Equal(4, Scalar("SELECT count(*) FROM sqlite_master WHERE type='table' AND name IN ('clients','sessions','journals','tests')"));
            Assert.Equal(3, Scalar("pragma user_version"));
        }

        [Fact]
        public void ClientSavedReconnectedAndReadBack()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // fi-FI uses a comma as decimal separator and a different date format, so this checks
            // that storage does not depend on culture; the finally block restores the caller's
            // culture.
            CultureInfo.CurrentCulture = new CultureInfo("fi-FI");
            try
            {
                SQLiteDatabase database = Connect();
                IClient client = NewClient(database);
                DateTime created = client.CreatedDate;
                client.Comment = "second save";
                Assert.True(client.Save());
                // Disconnecting and reconnecting the same instance must reload the data from the
                // file.
                database.Disconnect();
                database.Connect();

                IClient read = Assert.Single(database);
                Assert.Equal(("Aino", "O'Neil", Gender.Female, new DateTime(2019, 12, 31), "Oulu", true, "second save"),
                    (read.FirstName, read.LastName, read.Gender, read.DateOfBirth.Value, read.City, read.IsActive, read.Comment));
                // Compared only to the second, so fractions of a second are not expected to
                // survive.
                Assert.Equal(created.ToString("yyyy-MM-dd HH:mm:ss"), read.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss"));
                Assert.Equal(client.ClientId, read.ClientId);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SessionWithAudiogramSavedAndReadBack()
        {
            SQLiteDatabase database = Connect();
            IClient client = NewClient(database);
            ISession session = NewAudiogramSession(database, client);
            Assert.True(session.Save());
            // After saving, the client's session list holds exactly this instance once.
            Assert.Same(session, Assert.Single(client.Sessions));
            // Disposing and then opening a fresh SQLiteDatabase makes the reads below come from
            // disk.
            database.Dispose();

            ISession read = Assert.Single(Assert.Single(Connect()).Sessions);
            Assert.Equal((ModuleId.Aud, Earside.Left, session.Guid), (read.ModuleId, read.Earside, read.Guid));
            var dataSet = Assert.IsType<AudiometryDataSet>(Assert.Single(read));
            // The curve is looked up by ear, transducer, threshold type and mode, all matching
            // what NewAudiogramSession wrote.
            AudiometryCurveData curve = dataSet.GetCommonAudiogram(Earside.Left, new TestTransducer(), ThresholdType.Threshold, AudioMode.Conventional);
            Assert.Equal(new[] { (500, 20.0), (1000, 35.5) }, curve.Select(p => (p.Frequency, p.Level)));
            Assert.Equal(("TDH-39", TransducerType.TDH39), (curve.TransducerData.Transducer.Id, curve.TransducerType));
            Assert.Equal(new[] { 3, 4 }, Assert.IsType<TestLog>(curve.ExtraData).Points);
        }

        [Fact]
        public void SaveAsNewKeepsTheOldSessionsData()
        {
            SQLiteDatabase database = Connect();
            ISession session = NewAudiogramSession(database, NewClient(database));
            Assert.True(session.Save());
            // Saving as new must add a second session with its own copy of the two points and
            // leave the first intact.
            Assert.True(session.Save(true));
            database.Dispose();

            IClient client = Assert.Single(Connect());
            Assert.Equal(2, client.Sessions.Count);
            Assert.All(client.Sessions, s => Assert.Equal(2, ((AudiometryDataSet)s.Single()).Single().Count));
        }

        [Fact]
        public void SessionRemovedAndSavedAgainWritesItsTests()
        {
            SQLiteDatabase database = Connect();
            IClient client = NewClient(database);
            ISession session = NewAudiogramSession(database, client);
            Assert.True(session.Save());
            // Removing the session deletes its tests rows.
            client.Remove(session);
            Assert.Equal(0, Scalar("SELECT count(*) FROM tests"));

            // Saving the removed session again writes its single dataset back as one tests row.
            Assert.True(session.Save());
            Assert.Equal(1, Scalar("SELECT count(*) FROM tests"));
        }

        [Fact]
        public void FileThatIsNoDatabaseIsNotConnectedOnRetry()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(m_file));
            // 4096 bytes of 'x' make a file that exists but is not a SQLite database.
            File.WriteAllText(m_file, new string('x', 4096));
            var database = new SQLiteDatabase(m_file);
            m_databases.Add(database);

            // The second call checks that a retry also fails, and IsConnected must stay false
            // after both.
            Assert.ThrowsAny<Exception>(() => database.Connect());
            Assert.ThrowsAny<Exception>(() => database.Connect());
            Assert.False(database.IsConnected);
        }

        [Fact]
        public void JournalSavedAndReadBack()
        {
            SQLiteDatabase database = Connect();
            database.SelectClient(NewClient(database));
            IJournal journal = database.CreateJournal();
            // Journal text is stored as bytes; UTF-8 is used in both directions here.
            journal.TextData = Encoding.UTF8.GetBytes("hears well");
            journal.Save();
            database.Dispose();

            IJournal read = Assert.Single(Assert.Single(Connect()).Journals);
            Assert.Equal("hears well", Encoding.UTF8.GetString(read.TextData));
        }

        [Fact]
        public void RemovingAClientRemovesItsRows()
        {
            SQLiteDatabase database = Connect();
            IClient client = NewClient(database);
            Assert.True(NewAudiogramSession(database, client).Save());
            // The journal goes to the client selected by NewAudiogramSession.
            database.CreateJournal().Save();

            // One Remove must delete the client, its session, its tests and its journal from all
            // four tables.
            database.Remove(client);

            Assert.Empty(database);
            Assert.Equal(0, Scalar("SELECT (SELECT count(*) FROM clients) + (SELECT count(*) FROM sessions) + (SELECT count(*) FROM tests) + (SELECT count(*) FROM journals)"));
        }

        [Fact]
        public void ReadOnlyDatabaseWritesNothing()
        {
            // Connecting once as writable creates the file and schema, so the read-only connection
            // opens an existing file.
            Connect().Dispose();
            SQLiteDatabase database = Connect(true);

            IClient client = database.CreateClient();
            // Save reports false instead of throwing when the database is read-only.
            Assert.False(client.Save());
            database.AddClient(client);
            database.SelectClient(client);
            Assert.False(NewAudiogramSession(database, client).Save());
            // The journal's Save result is not checked; only the row counts below are.
            database.CreateJournal().Save();

            Assert.Equal(0, Scalar("SELECT (SELECT count(*) FROM clients) + (SELECT count(*) FROM sessions) + (SELECT count(*) FROM tests) + (SELECT count(*) FROM journals)"));
        }

        [Fact]
        public void CurveHoldsOnePointPerFrequencyAndCloneIsIndependent()
        {
            var curve = new AudiometryCurveData { ExtraData = new TestLog { Points = { 1 } } };
            curve.Add(new AudiometryDataPoint(500, 20, AudStatus.OK));
            // A second point at the same frequency replaces the first, so the curve keeps one
            // point at level 30.
            curve.Add(new AudiometryDataPoint(500, 30, AudStatus.OK));
            var clone = (AudiometryCurveData)curve.Clone();
            ((TestLog)clone.ExtraData).Points.Add(2);
            clone.Add(new AudiometryDataPoint(1000, 40, AudStatus.OK));

            Assert.Equal(30, Assert.Single(curve).Level);
            Assert.Equal(new[] { 1 }, ((TestLog)curve.ExtraData).Points);
            // With false, removing 500 Hz at level 20 fails because the stored level is 30; with
            // true the same call succeeds.
            Assert.False(curve.Remove(500, 20, false));
            Assert.True(curve.Remove(500, 20, true));
        }

        /// <summary>
        /// Payload placed in ExtraData; its Points list is what the tests compare after a save or a
        /// clone.
        /// </summary>
        public class TestLog
        {
            public List<int> Points { get; } = new List<int>();
        }

        /// <summary>
        /// Minimal transducer whose Id and Type must come back unchanged after a save; its
        /// Frequencies list is empty.
        /// </summary>
        private class TestTransducer : ITransducer
        {
            public string Id => "TDH-39";

            public TransducerType Type => TransducerType.TDH39;

            public IList<int> Frequencies { get; } = new List<int>();
        }
    }
}
