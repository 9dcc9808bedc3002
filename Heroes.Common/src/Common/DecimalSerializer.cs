/*
 * Converts decimal and nullable decimal JSON values, writing them as invariant-culture strings and
 * reading back strings, plain numbers or null.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Heroes.Common {
    /// <summary>
    /// Stores decimals as invariant strings in the database, so no digit is lost; reads strings
    /// and plain numbers.
    /// </summary>
    public class DecimalSerializer : JsonConverter {
        public override bool CanConvert(Type objectType) {
            return objectType == typeof(decimal) || objectType == typeof(decimal?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            if (reader.TokenType == JsonToken.Null) {
                return null;
            }
            if (reader.TokenType == JsonToken.String) {
                // The invariant culture keeps the dot as the decimal separator, so "1.5" parses
                // the same on any machine.
                return decimal.Parse((string)reader.Value, CultureInfo.InvariantCulture);
            }
            // Numeric tokens arrive as boxed numbers and are converted with the same culture.
            return Convert.ToDecimal(reader.Value, CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            // Writing a string rather than a JSON number keeps every digit.
            writer.WriteValue(((decimal)value).ToString(CultureInfo.InvariantCulture));
        }
    }
}
