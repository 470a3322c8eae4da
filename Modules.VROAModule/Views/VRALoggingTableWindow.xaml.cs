using System.Windows;

namespace Modules.VROAModule.Views
{
    /// <summary>The VRA log window over a VRALoggingViewModel (its DataContext).</summary>
    public partial class VRALoggingTableWindow : Window
    {
        public VRALoggingTableWindow()
        {
            InitializeComponent();
        }
    }
}
