using System.Collections.Generic;
using Newtonsoft.Json;

namespace Common.Data.Helpers
{
    /// <summary>The converters data sets are stored and read with.</summary>
    public static class SessionSerializerHelper
    {
        public static List<JsonConverter> Converters { get; } = new List<JsonConverter> { new TransducerConverter() };
    }
}
