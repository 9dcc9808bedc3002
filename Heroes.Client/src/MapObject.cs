/*
 * Component for anything placed on a map. It finds the nearest Map among its ancestors, registers
 * with it once, and stores its ObjId as a serialized int so the link to its network object
 * survives serialization. The map later passes the matching NetworkObject in through Initialize
 * and calls Run; both are forwarded to every MapObjectComponent on the same GameObject.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;

[ExecuteInEditMode]
public class MapObject : MonoBehaviour {
    [SerializeField] Map _map;    
    [SerializeField] int _netId;
    [SerializeField] bool _isNetworkObject;
    bool _registered;
    NetworkObject _netObj;
    
    public bool IsNetworkObject {
        get { return _isNetworkObject; }
        // Turning the flag on creates a new network object in the map data and takes its ObjId,
        // which needs a map with map data. Turning it off keeps the existing network object.
        set {
            if (_isNetworkObject != value) {
                _isNetworkObject = value;
                if (value) {
                    _netObj = _map.MapData.NetManager.CreateObject();
                    ObjId = _netObj.ObjId;
                }
            }
        }
    }
    public NetworkId NetId { get { return _netObj.NetId; } }
    public ObjectId ObjId {
        get { return new ObjectId(_netId); }
        set {
            if (_netId != value.RawValue) {
                _netId = value.RawValue;
            }
        }
    }    
    public NetworkObject NetObject { get { return _netObj; } }
    public Map Map { get { return _map; } }

    /// <summary>
    /// Called from Awake and from every Update, so an object whose map was not found yet keeps
    /// trying. _registered ensures it registers only once.
    /// </summary>
    void AttachToMap() {
        if (_map == null) {
            _map = global::Map.FindMap(transform);
        }
        if (_map && !_registered) {
            _map.Register(this);
            _registered = true;
        }        
    }

    public void Initialize(NetworkObject netObj) {
        // The component callbacks run again when a different network object arrives, and always
        // for objects that are not network objects.
        if (_netObj != netObj || !IsNetworkObject) {
            _netObj = netObj;
            foreach (var component in GetComponents<MapObjectComponent>()) {
                component.OnMapObjectInitialized();
            }
        }        
    }

    public void Run() {
        foreach (var component in GetComponents<MapObjectComponent>()) {
            component.OnMapObjectRun();
        }        
    }

    public TComponent RequireNetComponent<TComponent>() where TComponent : Heroes.Common.NetworkFramework.Component, new() {
        // First makes the object a network object so _netObj exists, then returns the existing
        // component of that type or adds one.
        IsNetworkObject = true;
        TComponent comp = _netObj.GetComponent<TComponent>();
        if (comp == null) {
            comp = _netObj.AddComponent<TComponent>();
        }
        return comp;
    }

    void OnDestroy() {
        // Only destruction in edit mode removes the object and its network data from the map;
        // destruction while playing leaves the map data unchanged.
        if (!Application.isPlaying && _map) {
            _map.OnObjectDeleted(this);
        }        
    }

    void Awake() {        
        // Without a serialized map reference the stored id is reset to 0, so Register treats the
        // object as new.
        if (_map == null) {
            _netId = 0;
        }
        AttachToMap();
    }

    void Start() {
    }

    void Update() {
        AttachToMap();
    }

    public GameObject CreateIndicator(string resName, Action onClick) {
        CachedPrefabs cachedPrefabs = GetComponent<MapObject>().Map.CachedPrefabs;
        GameObject resPrefab = cachedPrefabs.FindPrefab(resName);
        GameObject resource = Instantiate<GameObject>(resPrefab);
        // The indicator is parented under the UIPivot child, placed at its origin with unit scale;
        // onClick is optional.
        resource.transform.parent = transform.Find("UIPivot");
        resource.transform.localPosition = Vector3.zero;
        resource.transform.localScale = Vector3.one;
        if (onClick != null) {
            resource.ApplyClickAction(onClick);
        }
        return resource;
    }
}
