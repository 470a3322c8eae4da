using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>Blank placeholder for the suite's icon (no artwork here).</summary>
    public class ControlsIcon : Canvas
    {
        public ControlsIcon()
        {
            Width = 16;
            Height = 16;
        }
    }
}
