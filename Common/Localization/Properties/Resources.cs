namespace Common.Localization.Properties
{
    /// <summary>The suite's user interface texts (one language).</summary>
    public static class Resources
    {
        public static string DataAlreadyExists => "The current test already holds data of this kind. Replace it?";
    }
}
