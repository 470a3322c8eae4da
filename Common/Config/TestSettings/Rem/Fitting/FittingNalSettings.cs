/*
 * Holds the NAL prescription options, each raising change notices through SetProperty. Until set,
 * each enum holds its first member: AreaUnderHeadphone, HeadFree, Off and Male.
 */
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Config.TestSettings.Rem.Fitting
{
    public class FittingNalSettings : PropertyChangeHelper
    {
        private NalReferencePosition m_referencePosition;
        private NalReferenceOrientation m_referenceOrientation;
        private NalLimiting m_limiting;
        private double m_widebandSignalCompressionThreshold;
        private NalCouplerTargetType m_couplerTargetType;

        public NalReferencePosition ReferencePosition
        {
            get => m_referencePosition;
            set => SetProperty(value, ref m_referencePosition);
        }

        public NalReferenceOrientation ReferenceOrientation
        {
            get => m_referenceOrientation;
            set => SetProperty(value, ref m_referenceOrientation);
        }

        public NalLimiting Limiting
        {
            get => m_limiting;
            set => SetProperty(value, ref m_limiting);
        }

        public double WidebandSignalCompressionThreshold
        {
            get => m_widebandSignalCompressionThreshold;
            // A plain double with no range check, so it stays 0 until set.
            set => SetProperty(value, ref m_widebandSignalCompressionThreshold);
        }

        public NalCouplerTargetType CouplerTargetType
        {
            get => m_couplerTargetType;
            set => SetProperty(value, ref m_couplerTargetType);
        }
    }
}
