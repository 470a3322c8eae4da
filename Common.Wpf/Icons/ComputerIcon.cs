using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>Blank placeholder for the suite's icon (no artwork here).</summary>
    public class ComputerIcon : Canvas
    {
        public ComputerIcon()
        {
            Width = 16;
            Height = 16;
        }
    }
}
