/*
 * Holds the output path of a fitting: the RECD type, the transducer and whether bone conduction is
 * used. Each change raises a notice through SetProperty.
 */
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Config.TestSettings.Rem.Fitting
{
    public class FittingOutputSettings : PropertyChangeHelper
    {
        private RecdType m_recdType;
        private bool m_useBone;
        private FittingTransducer m_fittingTransducer;

        public RecdType RecdType
        {
            get => m_recdType;
            set => SetProperty(value, ref m_recdType);
        }

        public bool UseBone
        {
            get => m_useBone;
            set => SetProperty(value, ref m_useBone);
        }

        public FittingTransducer FittingTransducer
        {
            get => m_fittingTransducer;
            set => SetProperty(value, ref m_fittingTransducer);
        }
    }
}
