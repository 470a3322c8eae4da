/*
 * Fixes the install folder, the data folder and the demo flag when the object is built.
 */
using System;
using System.IO;
using Common.Interfaces.Configuration;

namespace Common.Config
{
    /// <summary>The program's configuration: where its data and its installation lie.</summary>
    public class Configuration : IConfiguration
    {
        public Configuration(string dataPath = null, bool isDemoMode = false)
        {
            InstallPath = AppContext.BaseDirectory;
            // Without a data path, the data folder is "Data" under the application's base
            // directory.
            DataPath = dataPath ?? Path.Combine(InstallPath, "Data");
            IsDemoMode = isDemoMode;
        }

        public string DataPath { get; }

        public string InstallPath { get; }

        public bool IsDemoMode { get; }

        /// <summary>
        /// Each Configuration creates its own SettingsManager, so settings instances are shared
        /// only through the same configuration.
        /// </summary>
        public ISettingsManager SettingsManager { get; } = new SettingsManager();
    }
}
