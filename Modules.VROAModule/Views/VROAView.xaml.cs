using System.Windows;
using System.Windows.Controls;
using Modules.VROAModule.ViewModels;

namespace Modules.VROAModule.Views
{
    /// <summary>The VRA module's page: the active test, its setup and side panels; shown it activates the test.</summary>
    public partial class VROAView : UserControl
    {
        public VROAView(VROAViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private VROAViewModel ViewModel => (VROAViewModel)DataContext;

        private void OnLoaded(object sender, RoutedEventArgs e) => ViewModel.Activate();

        private void OnUnloaded(object sender, RoutedEventArgs e) => ViewModel.Deactivate();
    }
}
