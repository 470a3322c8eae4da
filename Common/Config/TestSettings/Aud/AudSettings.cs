using Common.Config.TestSettings.Aud.ToneAudiometry;

namespace Common.Config.TestSettings.Aud
{
    /// <summary>Settings of the audiometry module.</summary>
    public class AudSettings
    {
        /// <summary>View of the clinician's audiogram.</summary>
        public AudiometryViewSettings AudiometryViewSettings { get; } = new AudiometryViewSettings();

        /// <summary>View of the patient audiogram window.</summary>
        public AudiometryViewSettings PatientViewSettings { get; } = new AudiometryViewSettings();
    }
}
