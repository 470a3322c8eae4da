using System.Windows;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.ViewModels.Setup
{
    /// <summary>Settings of the VRA module and its traditional test.</summary>
    public class VROASettings : PropertyChangeHelper, IVRASettings
    {
        private bool m_isScreening;
        private bool m_enableLogging = true;
        private bool m_autoRecord = true;
        private bool m_startTimerWithSignal = true;
        private bool m_enableNST;
        private int m_noSoundTrialsPercent = 20;
        private double m_rewardResponseTimer = 3;
        private double m_rewardLength = 4;
        private bool m_enablePuppet = true;
        private bool m_frequencyJump;
        private bool m_loggingWindowSoftwareRendering;

        /// <summary>The module's test page shows the screening test instead of the traditional one.</summary>
        public bool IsScreening { get => m_isScreening; set => SetProperty(value, ref m_isScreening); }

        public bool EnableLogging { get => m_enableLogging; set => SetProperty(value, ref m_enableLogging); }

        public bool AutoRecord { get => m_autoRecord; set => SetProperty(value, ref m_autoRecord); }

        /// <summary>The response window opens when the signal starts; otherwise when it ends.</summary>
        public bool StartTimerWithSignal { get => m_startTimerWithSignal; set => SetProperty(value, ref m_startTimerWithSignal); }

        /// <summary>No-sound trials are mixed in.</summary>
        public bool EnableNST { get => m_enableNST; set => SetProperty(value, ref m_enableNST); }

        public int NoSoundTrialsPercent { get => m_noSoundTrialsPercent; set => SetProperty(value, ref m_noSoundTrialsPercent); }

        /// <summary>Length of the response window (s).</summary>
        public double RewardResponseTimer { get => m_rewardResponseTimer; set => SetProperty(value, ref m_rewardResponseTimer); }

        /// <summary>Length of a reward (s).</summary>
        public double RewardLength { get => m_rewardLength; set => SetProperty(value, ref m_rewardLength); }

        public bool EnablePuppet { get => m_enablePuppet; set => SetProperty(value, ref m_enablePuppet); }

        /// <summary>After a point is scored the signal moves to the next higher frequency of the transducer.</summary>
        public bool FrequencyJump { get => m_frequencyJump; set => SetProperty(value, ref m_frequencyJump); }

        public bool LoggingWindowSoftwareRendering { get => m_loggingWindowSoftwareRendering; set => SetProperty(value, ref m_loggingWindowSoftwareRendering); }

        public Rect LogWindowPosition { get; set; } = Rect.Empty;

        public VRAScreeningSettings ScreeningSettings { get; set; } = new VRAScreeningSettings();
    }
}
