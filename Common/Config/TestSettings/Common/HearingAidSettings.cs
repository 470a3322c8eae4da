/*
 * Describes the hearing aid on one ear. Every property setter goes through SetProperty, so bound
 * views and the fitting's listeners see each change. IgnoreTargets answers false for every
 * property name, so any change made here is to be treated as affecting the targets. Values are
 * stored as given, with no range checks or cross-checks between fields.
 */
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Config.TestSettings.Common
{
    /// <summary>The hearing aid fitted to one ear.</summary>
    public class HearingAidSettings : PropertyChangeHelper
    {
        /// <summary>
        /// Stored independently of ActualNumberOfChannels, and neither value limits the other.
        /// </summary>
        private int m_numberOfChannels;
        private int m_actualNumberOfChannels;
        /// <summary>
        /// Nullable, so null is a third state kept apart from true and false.
        /// </summary>
        private bool? m_isBinaural;
        private HiType m_hearingAidType;
        private HiTubing m_tubing;
        private HiVentTypes m_ventSize;
        private HiDepth m_fittingDepth;
        private HiCompressionSpeed m_compressionSpeed;

        public int NumberOfChannels
        {
            get => m_numberOfChannels;
            set => SetProperty(value, ref m_numberOfChannels);
        }

        public int ActualNumberOfChannels
        {
            get => m_actualNumberOfChannels;
            set => SetProperty(value, ref m_actualNumberOfChannels);
        }

        public bool? IsBinaural
        {
            get => m_isBinaural;
            set => SetProperty(value, ref m_isBinaural);
        }

        public HiType HearingAidType
        {
            get => m_hearingAidType;
            set => SetProperty(value, ref m_hearingAidType);
        }

        public HiTubing Tubing
        {
            get => m_tubing;
            set => SetProperty(value, ref m_tubing);
        }

        public HiVentTypes VentSize
        {
            get => m_ventSize;
            set => SetProperty(value, ref m_ventSize);
        }

        public HiDepth FittingDepth
        {
            get => m_fittingDepth;
            set => SetProperty(value, ref m_fittingDepth);
        }

        public HiCompressionSpeed CompressionSpeed
        {
            get => m_compressionSpeed;
            set => SetProperty(value, ref m_compressionSpeed);
        }

        /// <summary>Whether a change of the property leaves the targets as they are; every property here shapes them.</summary>
        public bool IgnoreTargets(string propertyName)
        {
            // The name is not examined, so unknown or empty names also give false.
            return false;
        }
    }
}
