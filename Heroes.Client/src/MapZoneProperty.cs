/*
 * Holds a zone's color and polygon list, serialized to JSON under color and polygons, and wraps
 * them in a BsonSerializableProperty so MapZone can keep them as a Unity-serialized field.
 */
using UnityEngine;
using System.Collections.Generic;
using MathLib;
using Newtonsoft.Json;
using Heroes.Common.Game.Map;
using Heroes.Common;
using MongoDB.Bson.Serialization.Attributes;
using Heroes.Common.NetworkFramework;

public class MapZoneData
{
    [JsonProperty("color")]
    private Color _color;

    [JsonProperty("polygons")]
    private List<Polygon2d> _polygons = new List<Polygon2d>();

    public List<Polygon2d> Polygons { get { return _polygons; } }
    public Color Color { get { return _color; } set { _color = value; } }
}

[System.Serializable]
public class MapZoneDataProperty : BsonSerializableProperty<MapZoneData>
{
    public MapZoneDataProperty()
        : base(new MapZoneData())
    {
    }
}
