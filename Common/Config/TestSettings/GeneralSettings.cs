namespace Common.Config.TestSettings
{
    /// <summary>Settings shared by all modules.</summary>
    public class GeneralSettings
    {
        /// <summary>Shows the right ear's graph first (on the left side), as seen facing the patient.</summary>
        public bool SwitchDualGraphs { get; set; }
    }
}
