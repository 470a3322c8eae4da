namespace Common.Config.Suite
{
    /// <summary>Where print templates lie and the page they are laid out on.</summary>
    public class PrintSettings
    {
        /// <summary>The template folder, relative to the program's folder.</summary>
        public string TemplateFolder { get; set; } = "Templates";

        /// <summary>Page size in device-independent units (1/96 inch); A4 by default.</summary>
        public double PageWidth { get; set; } = 793.7;

        public double PageHeight { get; set; } = 1122.5;
    }
}
