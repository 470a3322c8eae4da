using System.Windows;
using System.Windows.Controls;
using Cores.AudCalibration.ViewModels;
using Cores.AudCalibration.Views;

namespace Suite
{
    /// <summary>One window with a tab for each screen of the suite.</summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Screens.Items.Add(new TabItem { Header = "Calibration", Content = new CalibrationInfoView { DataContext = new CalibrationInfoViewModel() } });
        }
    }
}
