namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    /// <summary>How audiogram curves are drawn.</summary>
    public class AudiometryViewSettings
    {
        /// <summary>Shows a masked threshold's unmasked point as well.</summary>
        public bool ShowUnmaskedPoints { get; set; }
    }
}
