/*
 * Base for behaviours that sit beside a MapObject: subclasses override the two virtual hooks, and
 * Awake calls the initialization hook right away only when the MapObject already has its network
 * object.
 */
using UnityEngine;
using MathLib;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Game.Map;
using MongoDB.Bson.Serialization.Attributes;

[ExecuteInEditMode]
public class MapObjectComponent : MonoBehaviour
{
    void Awake()
    {
        MapObject mapObject = GetComponent<MapObject>();
        if (mapObject && mapObject.NetObject != null)
        {
            OnMapObjectInitialized();
        }
    }

    public MapObject MapObject
    {
        get { return GetComponent<MapObject>(); }
    }

    void Update()
    {
    }

    public virtual void OnMapObjectInitialized()
    {

    }

    public virtual void OnMapObjectRun()
    {

    }
}
