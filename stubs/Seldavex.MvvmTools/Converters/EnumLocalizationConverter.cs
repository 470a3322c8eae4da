// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): the suite has no localized enum texts, so an
// enum value is shown by its name.
using System;

namespace Seldavex.MvvmTools.Converters
{
    public static class EnumLocalizationConverter
    {
        public static string Convert(object value, object format = null)
        {
            return value?.ToString();
        }
    }
}
