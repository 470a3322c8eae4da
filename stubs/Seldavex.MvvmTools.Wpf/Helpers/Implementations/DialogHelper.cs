// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): one window per view model, of the type its
// IWindowViewModel names, with the view model as DataContext.
using System;
using System.Collections.Generic;
using System.Windows;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class DialogHelper : IDialogHelper
    {
        private readonly Dictionary<object, Window> m_windows = new Dictionary<object, Window>();

        public void ShowWindow(object viewModel, Action<Window, bool> onOpenChanged)
        {
            if (m_windows.ContainsKey(viewModel))
                return;
            var window = (Window)Activator.CreateInstance(((IWindowViewModel)viewModel).WindowsType);
            window.DataContext = viewModel;
            window.Owner = Application.Current?.MainWindow;
            m_windows[viewModel] = window;
            window.Closed += (s, e) =>
            {
                m_windows.Remove(viewModel);
                onOpenChanged?.Invoke(window, false);
            };
            onOpenChanged?.Invoke(window, true);
            window.Show();
        }

        public void BringToFront(object viewModel)
        {
            if (m_windows.TryGetValue(viewModel, out Window window))
                window.Activate();
        }
    }
}
