// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): the modifier keys held now, read from the WPF keyboard.
using System.Windows.Input;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public static class KeyboardHelper
    {
        public static bool IsAltDown => (Keyboard.Modifiers & ModifierKeys.Alt) != 0;

        public static bool IsCtrlDown => (Keyboard.Modifiers & ModifierKeys.Control) != 0;

        public static bool IsCtrlShiftDown => IsCtrlDown && (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

        public static bool IsKeyDown(Key key) => Keyboard.IsKeyDown(key);
    }
}
