/*
 * Data path, install path, demo flag and settings manager of the program.
 */
namespace Common.Interfaces.Configuration
{
    public interface IConfiguration
    {
        string DataPath { get; }

        string InstallPath { get; }

        bool IsDemoMode { get; }

        ISettingsManager SettingsManager { get; }
    }
}
