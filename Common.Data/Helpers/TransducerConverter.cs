using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Data.Helpers
{
    /// <summary>Stores a transducer by its id and type, and reads it back as such.</summary>
    public class TransducerConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(ITransducer).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var transducer = (ITransducer)value;
            // Only Id and Type are written, so the frequencies are not stored.
            new JObject { ["Id"] = transducer.Id, ["Type"] = transducer.Type.ToString() }.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A stored null comes back as null rather than as an empty object.
            if (reader.TokenType == JsonToken.Null)
                return null;
            JObject o = JObject.Load(reader);
            // Reading gives a StoredTransducer with an empty frequency list, not the type that was
            // written. A missing or unknown Type string makes Enum.Parse throw.
            return new StoredTransducer { Id = (string)o["Id"], Type = Enum.Parse<TransducerType>((string)o["Type"]) };
        }

        private class StoredTransducer : ITransducer
        {
            public string Id { get; set; }

            public TransducerType Type { get; set; }

            public IList<int> Frequencies { get; } = new List<int>();
        }
    }
}
