using System.Windows;
using Common.Interfaces.ModuleInterface;
using Common.Print.Data.Enums;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Print.ViewModels
{
    /// <summary>
    /// One element of a print template: its place on the page (saved with the template) and the view it shows
    /// once loaded.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class PrintElementViewModel : PropertyChangeHelper
    {
        private FrameworkElement m_content;
        private FrameworkElement m_settingsView;

        public string Name { get; set; }

        public PrintElementGroupId GroupId { get; set; }

        public string StatusText { get; set; }

        public bool HasFontSize { get; set; }

        public bool HasHorizontalAlignment { get; set; }

        [JsonProperty] public double Left { get; set; }

        [JsonProperty] public double Top { get; set; }

        [JsonProperty] public double? Width { get; set; }

        [JsonProperty] public double? Height { get; set; }

        [JsonProperty] public double FontSize { get; set; } = 12;

        [JsonProperty] public HorizontalAlignment HorizontalAlignment { get; set; }

        public virtual double? DefaultWidth => null;

        public virtual double? DefaultHeight => null;

        /// <summary>Set by the printing before Load; null when the program has no module controller.</summary>
        public IModuleController ModuleController { get; set; }

        public FrameworkElement Content
        {
            get => m_content;
            set => SetProperty(value, ref m_content);
        }

        public FrameworkElement SettingsView
        {
            get => m_settingsView;
            set => SetProperty(value, ref m_settingsView);
        }

        /// <summary>Builds the element's content for printing or, with printing false, for the editor.</summary>
        /// <returns>true when the element has content to show</returns>
        public virtual bool Load(bool printing)
        {
            return Content != null;
        }
    }
}
