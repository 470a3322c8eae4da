using System.Windows;
using System.Windows.Controls;
using Cores.AudCalibration.ViewModels;
using Cores.AudCalibration.Views;
using Common.Interfaces.ModuleInterface;
using Modules.VROAModule.ViewModels;
using Modules.VROAModule.Views;
using Seldavex.MvvmTools.Services;

namespace Suite
{
    /// <summary>One window with a tab for each screen of the suite.</summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var moduleController = SeldavexServiceProvider.Resolve<IModuleController>();
            Screens.Items.Add(new TabItem { Header = "VRA", Content = new VROAView(new VROAViewModel(moduleController)) });
            Screens.Items.Add(new TabItem { Header = "Calibration", Content = new CalibrationInfoView { DataContext = new CalibrationInfoViewModel() } });
        }
    }
}
