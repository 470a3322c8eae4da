/*
 * Gives one settings object per type, creating it when needed.
 */
namespace Common.Interfaces.Configuration
{
    public interface ISettingsManager
    {
        T GetSetting<T>() where T : class, new();
    }
}
