/*
 * Gathers every part of a fitting's settings. The client, output, NAL and DSL parts are get-only,
 * so their objects persist for this instance's lifetime and listeners can subscribe to them once.
 * The two hearing-aid objects can be replaced, and a replacement raises its own property change.
 * Anyone listening to a hearing aid's properties has to move to the new object.
 */
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Config.TestSettings.Rem.Fitting
{
    /// <summary>Settings of a hearing-aid fitting: client, output, NAL, DSL and one hearing aid per ear.</summary>
    public class FittingSettings : PropertyChangeHelper, ISettings
    {
        private FittingModuleType m_moduleType;
        /// <summary>
        /// Both ears start with separate instances, so a change on one ear does not reach the
        /// other.
        /// </summary>
        private HearingAidSettings m_leftHearingAidSettings = new HearingAidSettings();
        private HearingAidSettings m_rightHearingAidSettings = new HearingAidSettings();

        public FittingClientSettings FittingClientSettings { get; } = new FittingClientSettings();

        public FittingOutputSettings FittingOutputSettings { get; } = new FittingOutputSettings();

        public FittingNalSettings FittingNalSettings { get; } = new FittingNalSettings();

        public FittingDslSettings FittingDslSettings { get; } = new FittingDslSettings();

        public FittingModuleType ModuleType
        {
            get => m_moduleType;
            set => SetProperty(value, ref m_moduleType);
        }

        public HearingAidSettings LeftHearingAidSettings
        {
            get => m_leftHearingAidSettings;
            set => SetProperty(value, ref m_leftHearingAidSettings);
        }

        public HearingAidSettings RightHearingAidSettings
        {
            get => m_rightHearingAidSettings;
            set => SetProperty(value, ref m_rightHearingAidSettings);
        }

        public HearingAidSettings GetHearingAidSettings(Earside earside)
        {
            // Only Right selects the right aid, so Left, Binaural or any other side returns the
            // left one.
            return earside == Earside.Right ? RightHearingAidSettings : LeftHearingAidSettings;
        }
    }
}
