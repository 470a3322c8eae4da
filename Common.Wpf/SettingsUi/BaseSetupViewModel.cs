/*
 * Exposes a test's settings object and page title through ISetup. Both are fixed at construction,
 * and the settings object is shared by reference.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.SettingsUi
{
    /// <summary>A test's setup page over its settings object.</summary>
    public class BaseSetupViewModel : ISetup
    {
        public BaseSetupViewModel(object settings, string title, TestId testId)
        {
            Settings = settings;
            Title = title;
        }

        public object Settings { get; }

        public string Title { get; }
    }
}
