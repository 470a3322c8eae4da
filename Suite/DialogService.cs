/*
 * Implements IDialogService with modal WPF message boxes that block until closed. It closes
 * windows by finding the one whose DataContext is the given view model.
 */
using System.Linq;
using System.Windows;
using Common.Interfaces.Dialogs;

namespace Suite
{
    /// <summary>The suite's message boxes, and the closing of a view model's window.</summary>
    public class DialogService : IDialogService
    {
        public void ErrorMessageBox(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void WarningMessageBox(string message)
        {
            MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public bool QuestionMessageBox(string message)
        {
            // Only Yes gives true; any other answer gives false.
            return MessageBox.Show(message, "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public void CloseWindow(object viewModel)
        {
            // The first open window bound to this view model is closed. If no window is bound to
            // it, nothing happens.
            Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.DataContext == viewModel)?.Close();
        }
    }
}
