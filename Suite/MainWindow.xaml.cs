using System.Windows;

namespace Suite
{
    /// <summary>One window with a tab for each screen of the suite.</summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
