// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): called members only.
using System;
using System.Windows;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    /// <summary>Shows a view model in its own window (the window type the view model names).</summary>
    public interface IDialogHelper
    {
        /// <param name="onOpenChanged">called with the window and true once shown, false once closed</param>
        void ShowWindow(object viewModel, Action<Window, bool> onOpenChanged);

        void BringToFront(object viewModel);
    }
}
