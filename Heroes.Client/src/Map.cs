/*
 * Client-side view of a map. It holds the map data, the MapObject components registered under it,
 * and the one selection panel shown for the current selection. MapObjects register themselves
 * through Register; Init then binds each one to its network object by ObjId, runs those that have
 * one, and notifies the children. Selection goes through the ObjectSelector on the same
 * GameObject. CreateSelectionGamePanel, AutoHideSelectionGamePanel and UpdateSelection share the
 * _showInstant flag so a panel can be rebuilt without replaying its appear animation. In the
 * editor outside play mode, fresh map data is created so objects can be placed, and Save removes
 * network objects that have no MapObject.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;

[Serializable]
public class MapBsonProperty : BsonSerializableProperty<Heroes.Common.Game.Map.Map> {
    /// <summary>
    /// Turns off automatic loading for the serialized map data property.
    /// </summary>
    public MapBsonProperty() {
        IsAutoLoadEnabled = false;
    }
}

[ExecuteInEditMode]
public class Map : MonoBehaviour {
    private Heroes.Common.Game.Map.Map _mapData;
    private List<MapObject> _objects = new List<MapObject>();
    private CachedPrefabs _cachedPrefabs;
    private MapSelectionGamePanel _selectionGamePanel;
    /// <summary>
    /// Set when the next panel should appear fully shown instead of animating;
    /// CreateSelectionGamePanel consumes it.
    /// </summary>
    private bool _showInstant = false;
    private Transform _effects;
    private bool _inited = false;

    public Heroes.Common.Game.Map.Map MapData { get { return _mapData; } }
    public List<MapObject> MapObjects { get { return _objects; } }
    public CachedPrefabs CachedPrefabs { get { return _cachedPrefabs; } }
    public Transform Effects { get { return _effects; } }

    /// <summary>
    /// Any live panel is deleted first. The new panel is then filled by onWnd before the animation
    /// handling and the button refresh run.
    /// </summary>
    public void CreateSelectionGamePanel(Action<MapSelectionGamePanel> onWnd) {
        bool wasAlive = false;
        if (_selectionGamePanel.IsAlive()) {
            wasAlive = true;
            _selectionGamePanel.Delete();
        }
        GameManager.WindowManager.Create<MapSelectionGamePanel>("GamePanels/MapSelectionGamePanel", wnd => {
            _selectionGamePanel = wnd;
            onWnd(wnd);
            // A panel that replaces a live one, or one requested instantly, jumps its Appear
            // animation to the end and forces a canvas layout pass so it is drawn complete.
            // Clearing the flag means only this one panel skips the animation.
            if (wasAlive || _showInstant) {
                _selectionGamePanel.gameObject.SetAnimationTime("Appear", _selectionGamePanel.gameObject.GetAnimationLength("Appear"));
                Canvas.ForceUpdateCanvases();
                _showInstant = false;
            }
            GameManager.GameModeSwitcher.GamePanel.UpdateButtons();
        });
    }

    public void ResetSelectionGamePanel()
    {
        if (_selectionGamePanel.IsAlive())
        {
            _selectionGamePanel.Delete();
        }
    }

    /// <summary>
    /// Used when another window opens over the map. The current selection is remembered and
    /// cleared, and the window's state changes then drive the panel: on Stopped, a panel that is
    /// still alive is stopped; on Disappear, the saved selection is selected again with
    /// _showInstant set, so its panel shows without animating. Nothing happens when no panel
    /// exists.
    /// </summary>
    public void AutoHideSelectionGamePanel(Window wnd) {
        if (_selectionGamePanel) {
            ISelectable selection = GetComponent<ObjectSelector>().Selection;
            Select(null);
            wnd.StateChangedEvent += (oldState, newState) => {
                // The handler stays attached to the window, so it returns early if the map has
                // been destroyed meanwhile.
                if (!this.IsAlive()) {
                    return;
                }
                if (newState == WindowState.Stopped) {
                    if (_selectionGamePanel.IsAlive()) {
                        _selectionGamePanel.Stop();
                    }
                } else if (newState == WindowState.Disappear) {
                    _showInstant = true;
                    GetComponent<ObjectSelector>().Select(selection, false);
                }
            };
        }
    }

    public MapObject FindMapObject(string name) {
        foreach (var obj in _objects) {
            if (obj.name == name) {
                return obj;
            }
        }
        return null;
    }

    public MapObject FindMapObject(NetworkObject netObj) {
        foreach (var obj in _objects) {
            if (obj.NetObject == netObj) {
                return obj;
            }
        }
        return null;
    }

    public ContractBase ForceSelectContract { get; set; }

    /// <summary>
    /// Selects the object's SelectorProxy, or clears the selection for null, and resets
    /// ForceSelectContract on every call.
    /// </summary>
    public void Select(MapObject mapObject) {
        GetComponent<ObjectSelector>().Select(mapObject != null ? mapObject.GetComponent<SelectorProxy>() : null, false);        
        ForceSelectContract = null;
    }

    /// <summary>
    /// Acts only when mapObject is the current selection. Deselecting and then reselecting with
    /// _showInstant set recreates its panel without the appear animation. mapObject must not be
    /// null.
    /// </summary>
    public void UpdateSelection(MapObject mapObject) {
        ObjectSelector selector = GetComponent<ObjectSelector>();
        ISelectable selection = mapObject.GetComponent<SelectorProxy>();
        if (selector.Selection == selection) {
            Select(null);
            _showInstant = true;
            selector.Select(selection, false);
        }
    }

    public void ScrollTo(MapObject mapObject) {
        GetComponent<MyScrollRect>().CustomSetPosition(mapObject.gameObject);
    }

    void Awake() {
        // Reuses an existing CachedPrefabs child if there is one; otherwise the component is added
        // to the map itself.
        Transform cachedPrefabsTr = transform.FindChild("CachedPrefabs");
        if (cachedPrefabsTr != null) {
            _cachedPrefabs = cachedPrefabsTr.GetComponent<CachedPrefabs>();            
        } else {
            _cachedPrefabs = gameObject.AddComponent<CachedPrefabs>();
        }
        _effects = transform.ForceFindRec("Effects");
        // The Effects container starts inactive.
        _effects.gameObject.SetActive(false);
    }

    /// <summary>
    /// Deletes each network object in the map data whose ObjId matches no registered MapObject,
    /// then sends PrepareToSerialize to the children. The loop runs over a copy of NetObjects
    /// because DeleteObject changes the map data while it iterates.
    /// </summary>
    public void Save() {
        List<NetworkObject> NetObjectsDB = new List<NetworkObject>(_mapData.NetManager.NetObjects);
        foreach (var netObj in NetObjectsDB) {
            bool deleteObj = true;
            MapObject obj = _objects.Find(obj2 => obj2.ObjId == netObj.ObjId);
            if (obj != null) {
                deleteObj = false;
            }
            if (deleteObj) {
                _mapData.NetManager.DeleteObject(netObj.ObjId);
            }
        }
        BroadcastMessage("PrepareToSerialize", SendMessageOptions.DontRequireReceiver);
    }

    void Start() {
        // Only in the editor outside play mode; at runtime the map waits for Init.
        if (Application.isEditor && !Application.isPlaying) {
            LoadFromLocalStorage();
            Initialize();            
        }        
    }

    void OnDestroy() {
        if (_selectionGamePanel) {
            _selectionGamePanel.Delete();
        }
    }

    /// <summary>
    /// Runtime entry point. Objects are bound to their network objects before Run, and the zone
    /// manager and children are notified only after both steps.
    /// </summary>
    public void Init(Heroes.Common.Game.Map.Map map) {
        _mapData = map;
        Initialize();
        Run();
        GetComponentInChildren<MapZoneManager>(true).OnMapInitialized();
        BroadcastMessage("OnMapInitialized", SendMessageOptions.DontRequireReceiver);        
        MyScrollRect scroll = GetComponent<MyScrollRect>();
        // For a horizontally scrolling map, the content is scaled to fit the view height; for
        // example, content 1200 units tall in a 600-unit view gets scale 0.5.
        if (!scroll.vertical) {
            float scale = scroll.viewRect.rect.size.y / scroll.content.rect.size.y;
            scroll.content.localScale = new Vector3(scale, scale, 1f);
        }
        // Starts the view on the first Castle found in _objects, if there is one.
        foreach (MapObject obj in _objects) {
            if (obj.GetComponent<Castle>() != null) {
                ScrollTo(obj);
                break;
            }
        }
        gameObject.ApplyClickAction("beacon_of_darkness", () => GameUtils.ShowStoryTutorial("tutorial_beacon_of_darkness", null));
    }

    void Update() {
        if (_mapData == null || !GameManager.IsInGameState) {
            return;
        }
    }

    void LoadFromLocalStorage() {
        if (_mapData == null) {
            if (_mapData == null) {
                _mapData = new Heroes.Common.Game.Map.Map();
            }
            _mapData.Initialize(new Heroes.Common.NetworkFramework.Time());
        }
    }

    /// <summary>
    /// Called by each MapObject as it attaches. An ObjId already used by a registered object is
    /// replaced with a new ObjectId. A network object whose RawValue is 0 then gets a newly created
    /// network object and takes its ObjId; if map data is missing at that point, the object is not
    /// added at all. Objects registered after the map data exists are initialized at once; earlier
    /// ones wait for Init.
    /// </summary>
    public void Register(MapObject mapObj) {
        if (_objects.Find(obj => obj.ObjId == mapObj.ObjId)) {
            mapObj.ObjId = new ObjectId();            
        }
        if (mapObj.ObjId.RawValue == 0 && mapObj.IsNetworkObject) {
            if (MapData == null) {
                Debug.LogError("_mapData doesn't exist");
                return;
            }
            NetworkObject netObj = MapData.NetManager.CreateObject();
            mapObj.ObjId = netObj.ObjId;            
        }
        _objects.Add(mapObj);
        if (MapData != null) {
            Initialize(mapObj);
        }
    }

    /// <summary>
    /// Removes the object from the list and, when map data exists, deletes its network object too.
    /// </summary>
    public void OnObjectDeleted(MapObject mapObj) {
        _objects.Remove(mapObj);
        if (MapData != null) {
            MapData.NetManager.DeleteObject(mapObj.ObjId);
        }        
    }

    void Initialize() {
        foreach (MapObject mapObj in _objects) {
            Initialize(mapObj);
        }
    }

    void Run() {
        foreach (MapObject mapObj in _objects) {
            // Only objects whose ObjId resolves to a network object are run.
            var netObj = MapData.NetManager.FindObject(mapObj.ObjId);
            if (netObj != null) {
                mapObj.Run();
            }
        }
    }

    void Initialize(MapObject mapObj) {
        // FindObject may return null here; the MapObject is initialized with that value anyway.
        var netObj = MapData.NetManager.FindObject(mapObj.ObjId);        
        mapObj.Initialize(netObj);
    }

    /// <summary>
    /// Walks from obj up through its parents and returns the first Map found, or null when there is
    /// none up to the root.
    /// </summary>
    public static Map FindMap(Transform obj) {
        var t = FindMapTransform(obj);
        if (t != null) {
            return t.GetComponent<Map>();
        }
        return null;
    }

    static Transform FindMapTransform(Transform obj) {
        if (obj.GetComponent<Map>() != null) {
            return obj;
        }
        if (obj.parent != null) {
            return FindMapTransform(obj.parent);
        }
        return null;
    }
}
