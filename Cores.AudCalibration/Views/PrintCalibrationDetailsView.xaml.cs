using System.Windows.Controls;
using Cores.AudCalibration.ViewModels;

namespace Cores.AudCalibration.Views
{
    /// <summary>The calibration report element: header, per-ear tables and the table of all calibrations.</summary>
    public partial class PrintCalibrationDetailsView : UserControl
    {
        public PrintCalibrationDetailsView(PrintCalibrationDetailsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
