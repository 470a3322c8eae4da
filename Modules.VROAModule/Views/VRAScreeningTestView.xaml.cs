/*
 * Page of the screening test, bound to its view model. Mouse press and release on the test control
 * are passed to CommandExecuter as separate TestDown and TestUp commands, so the view model
 * receives both edges.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Common.Interfaces.Enums;
using Modules.VROAModule.ViewModels;

namespace Modules.VROAModule.Views
{
    public partial class VRAScreeningTestView : UserControl
    {
        private readonly ScreeningVRATestViewModel m_viewModel;

        public VRAScreeningTestView(ScreeningVRATestViewModel viewModel)
        {
            InitializeComponent();
            // The view model is stored as well as bound, for the mouse handlers.
            DataContext = m_viewModel = viewModel;
        }

        private void OnTestDown(object sender, MouseButtonEventArgs e) => m_viewModel.CommandExecuter(Commands.TestDown);

        private void OnTestUp(object sender, MouseButtonEventArgs e) => m_viewModel.CommandExecuter(Commands.TestUp);
    }
}
