/*
 * Side panel for the traditional test. It only sets the given view model as its DataContext.
 */
using System.Windows.Controls;
using Modules.VROAModule.ViewModels;

namespace Modules.VROAModule.Views.SidePanels
{
    public partial class VRATraditionalControls : UserControl
    {
        public VRATraditionalControls(TraditionalVRATestViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
