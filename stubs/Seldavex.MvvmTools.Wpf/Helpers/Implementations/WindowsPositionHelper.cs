// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): saves and restores a window's place.
using System.Windows;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public static class WindowsPositionHelper
    {
        public static Rect StorePosition(Window window)
        {
            return new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
        }

        /// <summary>Puts the window at the stored place (none stored: Rect.Empty); keepOnScreen moves it inside the screens.</summary>
        public static void RecallPosition(Rect position, Window window, bool keepOnScreen)
        {
            if (position.IsEmpty)
                return;
            window.Width = position.Width;
            window.Height = position.Height;
            window.Left = keepOnScreen ? System.Math.Max(SystemParameters.VirtualScreenLeft, System.Math.Min(position.Left, SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - position.Width)) : position.Left;
            window.Top = keepOnScreen ? System.Math.Max(SystemParameters.VirtualScreenTop, System.Math.Min(position.Top, SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - position.Height)) : position.Top;
        }
    }
}
