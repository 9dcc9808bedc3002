/*
 * Reads and writes Vector2di as a JSON object with x and y properties, for any Newtonsoft.Json
 * serializer this converter is registered with.
 */
using System;
using MathLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Heroes.Common {
    /// <summary>
    /// Writes a Vector2di as {"x":..,"y":..}, the form the balance files use.
    /// </summary>
    public class Vector2Serializer : JsonConverter {
        public override bool CanConvert(Type objectType) {
            // Taking the nullable form too lets Vector2di? members use this converter.
            return objectType == typeof(Vector2di) || objectType == typeof(Vector2di?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            // A JSON null reads as a null vector.
            if (reader.TokenType == JsonToken.Null) {
                return null;
            }
            JObject obj = JObject.Load(reader);
            // Other properties are ignored; a missing x or y makes the cast throw.
            return new Vector2di((int)obj["x"], (int)obj["y"]);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            var v = (Vector2di)value;
            writer.WriteStartObject();
            writer.WritePropertyName("x");
            writer.WriteValue(v.x);
            writer.WritePropertyName("y");
            writer.WriteValue(v.y);
            writer.WriteEndObject();
        }
    }
}
