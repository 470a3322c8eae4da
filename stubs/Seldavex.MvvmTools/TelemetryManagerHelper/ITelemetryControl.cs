// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): the usage-telemetry client (the suite has no telemetry server).
using System.Collections.Generic;

namespace Seldavex.MvvmTools.TelemetryManagerHelper
{
    public interface ITelemetryControl
    {
        void Event(string category, string action, IDictionary<string, object> properties);
    }
}
