// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): called members only.
using System.Globalization;

namespace Seldavex.MvvmTools.Converters
{
    public static class KiloValueConverter
    {
        /// <summary>value / divisor as text, e.g. 1500, 1000 gives "1.5"; withSuffix appends "k".</summary>
        public static string Convert(int value, int divisor, bool withSuffix)
        {
            return ((double)value / divisor).ToString(CultureInfo.CurrentCulture) + (withSuffix ? "k" : string.Empty);
        }
    }
}
