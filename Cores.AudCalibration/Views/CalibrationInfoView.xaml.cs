using System.Windows.Controls;

namespace Cores.AudCalibration.Views
{
    /// <summary>The calibration screen; its DataContext is a CalibrationInfoViewModel.</summary>
    public partial class CalibrationInfoView : UserControl
    {
        public CalibrationInfoView()
        {
            InitializeComponent();
        }
    }
}
