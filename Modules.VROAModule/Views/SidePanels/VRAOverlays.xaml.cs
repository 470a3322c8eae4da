/*
 * Side panel whose bindings read the audiometry session overlay controller given as its
 * DataContext.
 */
using System.Windows.Controls;
using Modules.BaseModule.ViewModels.Aud;

namespace Modules.VROAModule.Views.SidePanels
{
    public partial class VRAOverlays : UserControl
    {
        public VRAOverlays(AudiometrySessionOverlayController viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
