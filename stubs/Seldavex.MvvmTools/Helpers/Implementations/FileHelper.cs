// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): called members only.
using System;
using System.IO;
using System.Linq;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public static class FileHelper
    {
        /// <summary>Replaces the characters a file name may not hold (and, if replaceSpaces, blanks) with '_'.</summary>
        public static string GetSafeFileName(string name, bool replaceSpaces)
        {
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string((name ?? string.Empty).Select(c => invalid.Contains(c) || (replaceSpaces && c == ' ') ? '_' : c).ToArray());
        }

        /// <summary>Creates the folder (with its parents); returns false when it can't.</summary>
        public static bool CreateDirectory(string path, bool throwOnError)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception) when (!throwOnError)
            {
                return false;
            }
        }
    }
}
