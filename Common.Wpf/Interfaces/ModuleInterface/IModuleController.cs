using System.Collections.Generic;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.TelemetryManagerHelper;

namespace Common.Interfaces.ModuleInterface
{
    /// <summary>What a module's view models reach of the program: settings, database and the open sessions.</summary>
    public interface IModuleController
    {
        ISettingsManager SettingsManager { get; }

        IDatabase Database { get; }

        /// <summary>The sessions open now (one per module at most).</summary>
        IEnumerable<ISession> Sessions { get; }

        /// <summary>Usage telemetry; null when none is sent.</summary>
        ITelemetryControl TelemetryControl { get; }

        IDialogHelper DialogHelper { get; }

        /// <summary>The module's open session of the selected client (one is opened if none is).</summary>
        ISession GetSession(ModuleId moduleId);
    }
}
