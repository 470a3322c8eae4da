using Common.Interfaces.Enums;

namespace Modules.VROAModule.ViewModels.Setup
{
    /// <summary>Settings shared by the VRA tests.</summary>
    public class VRACommonSettings
    {
        /// <summary>Free-field results are stored as binaural whatever ear is chosen.</summary>
        public bool ScoreAlwaysAsBinaural { get; set; } = true;

        public OutputType DefaultOutputType { get; set; } = OutputType.FreeField;
    }
}
