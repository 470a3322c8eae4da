namespace Common.Localization.Properties
{
    /// <summary>The print module's user interface texts (one language).</summary>
    public static class PrintModuleResources
    {
        public static string AUDCalibration => "Audiometer calibration";

        public static string ClientHeaderText => "Client header text";

        public static string LogoHeaderText => "Logo header text";
    }
}
