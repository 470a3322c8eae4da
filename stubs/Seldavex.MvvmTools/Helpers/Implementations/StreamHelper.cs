// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): called members only.
using System.IO;
using System.Text;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public static class StreamHelper
    {
        /// <summary>A UTF-8 reader of the stream.</summary>
        public static StreamReader CreateStreamReader(Stream stream, bool detectEncodingFromByteOrderMarks, int bufferSize)
        {
            return new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks, bufferSize);
        }
    }
}
