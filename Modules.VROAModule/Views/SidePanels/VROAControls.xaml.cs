/*
 * Side panel bound to the traditional test's view model, set as its DataContext and nothing more.
 */
using System.Windows.Controls;
using Modules.VROAModule.ViewModels;

namespace Modules.VROAModule.Views.SidePanels
{
    public partial class VROAControls : UserControl
    {
        public VROAControls(TraditionalVRATestViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
