using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Common.Config.Suite;
using Common.Interfaces.ModuleInterface;
using Common.Print.ViewModels.Structure;
using Common.SuiteTools;
using Newtonsoft.Json;

namespace Common.Print.ViewModels
{
    /// <summary>Loads print templates from the program's template folder and shows them for printing or editing.</summary>
    public class PrintingViewModel
    {
        private readonly PrintSettings m_settings;
        private readonly IModuleController m_moduleController;

        public PrintingViewModel(PrintSettings settings, IModuleController moduleController)
        {
            m_settings = settings;
            m_moduleController = moduleController;
        }

        /// <returns>the template, or null when the template folder has no such file</returns>
        public PrintTemplateVM LoadTemplate(string fileName)
        {
            // Path.Combine drops the earlier parts when a later argument is rooted, so fileName is
            // normally a bare name inside the template folder.
            string path = Path.Combine(SuiteProps.Configuration.InstallPath, m_settings.TemplateFolder, fileName);
            if (!File.Exists(path))
                return null;
            // Auto is needed because Elements holds subclasses of PrintElementViewModel. The type
            // name stored with each element is resolved through ElementBinder, so each element
            // comes back as its own class.
            var jsonSettings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                SerializationBinder = new PrintEditorViewModel.ElementBinder(),
            };
            PrintTemplateVM template = JsonConvert.DeserializeObject<PrintTemplateVM>(File.ReadAllText(path), jsonSettings);
            // FileName is set from the argument after loading, so window titles show the file that
            // was actually opened, not a name stored inside it.
            template.FileName = fileName;
            return template;
        }

        /// <summary>Lays the loaded elements out on a page and shows it in a preview window, from which it prints.</summary>
        public void PrintPreview(PrintTemplateVM template)
        {
            var page = new FixedPage { Width = m_settings.PageWidth, Height = m_settings.PageHeight };
            foreach (PrintElementViewModel element in template.Elements)
            {
                // The controller is handed over before Load, because elements read it while
                // loading; the header element takes the selected client from it.
                element.ModuleController = m_moduleController;
                // Elements whose Load reports false are left off the page, and the rest are still
                // laid out.
                if (!element.Load(true))
                    continue;
                FrameworkElement content = element.Content;
                // Size falls back from the element's own value to its default. NaN is WPF's Auto,
                // so an element with neither is sized to its content.
                content.Width = element.Width ?? element.DefaultWidth ?? double.NaN;
                content.Height = element.Height ?? element.DefaultHeight ?? double.NaN;
                // Without its own font size the content keeps the size inherited from the page.
                if (element.HasFontSize)
                    TextElement.SetFontSize(content, element.FontSize);
                FixedPage.SetLeft(content, element.Left);
                FixedPage.SetTop(content, element.Top);
                page.Children.Add(content);
            }
            var document = new FixedDocument();
            document.Pages.Add(new PageContent { Child = page });
            // ShowDialog blocks until the preview window is closed.
            new Window { Title = template.FileName, Content = new DocumentViewer { Document = document } }.ShowDialog();
        }

        /// <summary>Shows each element of the template with its settings view.</summary>
        public void EditPrintTemplate(PrintTemplateVM template)
        {
            var elements = new StackPanel();
            foreach (PrintElementViewModel element in template.Elements)
            {
                element.ModuleController = m_moduleController;
                // Load runs with printing false and its result is ignored, so every element is
                // shown for editing, even one the preview would skip.
                element.Load(false);
                var panel = new StackPanel();
                // An element may have no content or no settings view; only the parts that exist
                // are added.
                if (element.Content != null)
                    panel.Children.Add(element.Content);
                if (element.SettingsView != null)
                    panel.Children.Add(element.SettingsView);
                elements.Children.Add(new GroupBox { Header = element.Name, Content = panel });
            }
            new Window { Title = template.FileName, Content = new ScrollViewer { Content = elements } }.ShowDialog();
        }
    }
}
