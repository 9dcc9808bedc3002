/*
 * Lets Json.NET store a Unity Color as a float array in r, g, b, a order and read it back.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class ColorSerializer : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        var color = (Color)value;
        var floatColor = new[] { color.r, color.g, color.b, color.a };
        serializer.Serialize(writer, floatColor);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // The array must hold at least four values; any extra values are ignored.
        var floatColors = (float[])serializer.Deserialize(reader, typeof(float[]));
        return new Color
        {
            r = floatColors[0],
            g = floatColors[1],
            b = floatColors[2],
            a = floatColors[3]
        };
    }

    public override bool CanConvert(Type objectType)
    {
        return objectType.Equals(typeof(Color));
    }
}
