using System.Collections.Generic;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data
{
    /// <summary>The connected database, through which clients, sessions and journals store themselves.</summary>
    public static class DatabaseManager
    {
        public static IDatabase Database { get; set; }

        /// <summary>The modules whose sessions are loaded; null loads all.</summary>
        public static ICollection<ModuleId> ModuleIds { get; set; }
    }
}
