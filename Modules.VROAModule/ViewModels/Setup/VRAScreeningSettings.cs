using System.Collections.Generic;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.ViewModels.Setup
{
    /// <summary>Settings of the VRA screening test.</summary>
    public class VRAScreeningSettings : PropertyChangeHelper, IVRASettings
    {
        private double m_level = 30;
        private bool m_includeNoSoundTrial = true;

        /// <summary>The frequencies (Hz) screened, one matrix cell each.</summary>
        public List<int> Frequencies { get; set; } = new List<int> { 500, 1000, 2000, 4000 };

        /// <summary>The screening level (dB HL).</summary>
        public double Level { get => m_level; set => SetProperty(value, ref m_level); }

        /// <summary>Adds a no-sound cell ("N") to the matrix.</summary>
        public bool IncludeNoSoundTrial { get => m_includeNoSoundTrial; set => SetProperty(value, ref m_includeNoSoundTrial); }
    }
}
