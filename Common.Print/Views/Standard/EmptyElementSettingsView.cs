using System.Windows.Controls;

namespace Common.Print.Views.Standard
{
    /// <summary>The settings view of an element that has no settings of its own.</summary>
    public class EmptyElementSettingsView : UserControl
    {
    }
}
