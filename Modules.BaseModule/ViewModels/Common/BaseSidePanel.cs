using System.Windows;

namespace Modules.BaseModule.ViewModels.Common
{
    /// <summary>One tab of a test page's side panel: its icon and its content.</summary>
    public class BaseSidePanel
    {
        public BaseSidePanel(FrameworkElement icon, FrameworkElement content)
        {
            Icon = icon;
            Content = content;
        }

        public FrameworkElement Icon { get; }

        public FrameworkElement Content { get; }

        /// <summary>Names the tab, e.g. "VraLog".</summary>
        public string Tag { get; set; }
    }
}
