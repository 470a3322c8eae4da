/*
 * Side panel bound to the traditional test's view model. Its button handler opens the logging view
 * through ShowLoggingView.
 */
using System.Windows;
using System.Windows.Controls;
using Modules.VROAModule.ViewModels;

namespace Modules.VROAModule.Views.SidePanels
{
    public partial class VRALoggingControls : UserControl
    {
        private readonly TraditionalVRATestViewModel m_viewModel;

        public VRALoggingControls(TraditionalVRATestViewModel viewModel)
        {
            InitializeComponent();
            // The view model is also kept in a field for the click handler.
            DataContext = m_viewModel = viewModel;
        }

        private void OnShowLog(object sender, RoutedEventArgs e) => m_viewModel.ShowLoggingView();
    }
}
