using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.TelemetryManagerHelper;

namespace Suite
{
    /// <summary>The program's module controller: settings, the database and the sessions open for the selected client.</summary>
    public class ModuleController : IModuleController
    {
        private readonly List<ISession> m_sessions = new List<ISession>();

        public ModuleController(ISettingsManager settingsManager, IDatabase database)
        {
            SettingsManager = settingsManager;
            Database = database;
        }

        public ISettingsManager SettingsManager { get; }

        public IDatabase Database { get; }

        public IEnumerable<ISession> Sessions => m_sessions;

        /// <summary>The suite sends no telemetry.</summary>
        public ITelemetryControl TelemetryControl => null;

        public IDialogHelper DialogHelper { get; } = new DialogHelper();

        /// <summary>Saves the open sessions, with what the modules recorded in them; one with no data that was never saved is not written.</summary>
        public void SaveSessions()
        {
            foreach (ISession session in m_sessions.Where(s => s.HasData || s.DatabaseId != null))
                session.Save();
        }

        /// <summary>The module's open session of the selected client; a new one, added to the client, when none is open.</summary>
        public ISession GetSession(ModuleId moduleId)
        {
            m_sessions.RemoveAll(s => s.Client != Database.SelectedClient);
            ISession session = m_sessions.FirstOrDefault(s => s.ModuleId == moduleId);
            if (session == null)
            {
                session = Database.CreateSession(moduleId);
                Database.SelectedClient.Add(session);
                m_sessions.Add(session);
            }
            return session;
        }
    }
}
