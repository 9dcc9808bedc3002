/*
 * Draws and drives one map zone. Its serialized polygons and color become a filled DrawPolygon and
 * a MapZoneContour outline, both instantiated from prefabs held by the parent MapZoneManager and
 * destroyed by DestroyRender at the start of every Rebuild. Rebuild chooses what to build from the
 * context: editor preview, edit-mode scene, the player's own map mode, or other maps, where
 * ownership decides color and clickability. After OnMapObjectInitialized hooks the network Zone
 * and owner components, an owner change clears the selection and rebuilds this zone and its
 * sibling zones; when the zone becomes the player's, a cloud animation and a tutorial chain run
 * first. Selecting the zone fills the map's selection panel with take-back or attack buttons.
 */
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using MathLib;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class MapZone : MapObjectComponent, ISelectable
{
    /// <summary>
    /// Set only by OnMapObjectInitialized; until then it is null, and UpdateGui and Update skip
    /// their network-dependent work.
    /// </summary>
    private Zone _netZoneComponent;
    /// <summary>
    /// Renderers made by BuildPolygon and BuildContour; they stay null when the prefab is missing,
    /// and every Rebuild destroys and recreates them rather than reusing them.
    /// </summary>
    private DrawPolygon _polygonRenderer;
    private MapZoneContour _contourRenderer;
    private GameObject _areaMesh;
    private GameObject _graphicsParent;

    /// <summary>
    /// Saved with the scene but hidden from the inspector; it holds the polygons and the base color
    /// that every build reads.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private MapZoneDataProperty _zoneData = new MapZoneDataProperty();

    /// <summary>
    /// Read by Update to choose the brightest tint; set by Select and cleared by Deselect.
    /// </summary>
    private bool _selected;

    /// <summary>
    /// Alpha of the polygon when not selected, and the fixed alpha of the cloud tint in Update;
    /// Select drops the polygon to _selectedAlpha.
    /// </summary>
    private const float _defaultAlpha = 1.0f;
    private const float _selectedAlpha = 0.5f;

    /// <summary>
    /// How far a zone's drawing reaches past its polygon, in map units: the width of the outline
    /// band MapZoneContour draws inside the edge.
    /// </summary>
    public const float RenderHeight = 1.0f;

    /// <summary>
    /// Local scale seen at the last editor Rebuild; it stays zero until the first editor Rebuild,
    /// which is how Rebuild knows there is nothing to rescale yet.
    /// </summary>
    private Vector2 prevScale;

    public string Name
    {
        get { return gameObject.name; }
        set { gameObject.name = value; }
    }

    public Zone NetZoneComponent
    {
        get { return _netZoneComponent; }
    }

    public OwnerComponent NetOwnerComponent
    {
        get { return _netZoneComponent.NetObject.GetComponent<OwnerComponent>(); }
    }

    public MapZoneManager ZoneManager
    {
        // Expects the zone to be a direct child of its MapZoneManager; the component is looked up
        // again on every access.
        get { return transform.parent.GetComponent<MapZoneManager>(); }
    }

    public GameObject AreaMesh
    {
        get
        {
            // Looks for an existing child named AreaMesh before creating one, so a child saved in
            // the scene is reused and not duplicated.
            if (_areaMesh == null)
            {
                var t = transform.FindChild("AreaMesh");
                if (t != null)
                {
                    _areaMesh = t.gameObject;
                }
                else
                {
                    _areaMesh = new GameObject("AreaMesh");
                    _areaMesh.transform.SetParent(this.transform, false);
                }
            }
            return _areaMesh;
        }
    }

    public GameObject GraphicsParent
    {
        get
        {
            // Same lookup-then-create pattern as AreaMesh, so a saved GraphicsParent child is
            // reused.
            if (_graphicsParent == null)
            {
                var t = transform.FindChild("GraphicsParent");
                if (t != null)
                {
                    _graphicsParent = t.gameObject;
                }
                else
                {
                    _graphicsParent = new GameObject("GraphicsParent");
                    _graphicsParent.transform.SetParent(this.transform, false);
                }
            }
            return _graphicsParent;
        }
    }

    public List<Polygon2d> Polygons
    {
        get { return _zoneData.Value.Polygons; }
    }

    public Color PolygonColor
    {
        get { return _zoneData.Value.Color; }
        // Stores the new base color but changes only the renderer's RGB, keeping its current
        // alpha, because alpha carries the selected or default state.
        set
        {
            _zoneData.Value.Color = value;
            if (_polygonRenderer != null)
            {
                _polygonRenderer.Color = new Color(
                    _zoneData.Value.Color.r,
                    _zoneData.Value.Color.g,
                    _zoneData.Value.Color.b,
                    _polygonRenderer.Color.a);
            }
        }
    }

    /// <summary>
    /// Sets the title from the localized pve_map_&lt;MapId&gt;_title text. In game, for a positive
    /// MapId, it adds up the rewards of every point of that PvE map that is not Completed and shows
    /// the total in RewardLeft; with three points and one completed, the other two rewards are
    /// shown.
    /// </summary>
    void UpdateGui()
    {
        if (_netZoneComponent != null &&
            _netZoneComponent.BalanceData != null)
        {
            Utils.SetText(GraphicsParent, "Text",
                GameEngine.Localization.GetTextForce(string.Format("pve_map_{0}_title", _netZoneComponent.BalanceData.MapId)));

            if (GameManager.IsInGameState &&
                _netZoneComponent.BalanceData.MapId > 0)
            {
                PveMapState mapState = GameManager.NetworkConnection.PrivateProfile.PveMapsStates
                    .GetPveMapState(_netZoneComponent.BalanceData.MapId);
                ItemStorage rewardLeft = new ItemStorage();
                PveMap balanceData = mapState.BalanceData;
                foreach (PveMapPoint p in balanceData.Data)
                {
                    if (mapState.GetPointState(p.GetId()) != PointState.Completed)
                    {
                        rewardLeft.Add(p.Reward);
                    }
                }
                Utils.SetItemStorage(GraphicsParent, "RewardLeft", rewardLeft);
            }
        }
    }

    /// <summary>
    /// Rebuilds the visuals from scratch, destroying the old renderers first so repeated calls
    /// never stack copies. With editor set, it builds a translucent preview whose renderers are
    /// hidden and unsaved, and it deactivates GraphicsParent.
    /// </summary>
    public void Rebuild(bool editor)
    {
        DestroyRender();

        UpdateGui();

        if (_netZoneComponent != null &&
            _netZoneComponent.BalanceData != null && !editor)
        {
            // Outside the editor preview, the canvas is shown only while the zone is available.
            Utils.SetVisible(GraphicsParent, "Canvas", _netZoneComponent.IsZoneAvailable());
        }

        if (editor)
        {
            // Keeps the world shape fixed when the transform's scale changes by dividing the old
            // scale by the new one. For example, prevScale.x 2 and a new scale of 4 turn x 10 into
            // 5, and 5×4 equals the old 10×2.
            if (prevScale.x != 0)
            {
                if (prevScale.x != transform.localScale.x || prevScale.y != transform.localScale.y)
                {
                    foreach (var p in _zoneData.Value.Polygons)
                    {
                        for (int i = 0; i < p.Points.Count; ++i)
                        {
                            Vector2 s = Vector2.Scale(new Vector2(p.Points[i].x, p.Points[i].y), new Vector2(prevScale.x / transform.localScale.x, prevScale.y / transform.localScale.y));
                            p.Points[i] = new Vector2d(s.x, s.y);
                        }
                    }
                }
            }
            prevScale = transform.localScale;

            Color c = _zoneData.Value.Color;
            // The editor preview draws at 0.3 alpha so the scene underneath stays visible.
            c.a = 0.3f;
            BuildPolygon(true, false, c);
            BuildContour(c);
            if (_polygonRenderer)
            {
                // DontSave keeps these generated objects out of the saved scene and
                // HideInHierarchy keeps them out of the hierarchy; each Rebuild makes them again.
                _polygonRenderer.gameObject.hideFlags = HideFlags.DontSave | HideFlags.HideInHierarchy | HideFlags.NotEditable;
            }
            if (_contourRenderer)
            {
                _contourRenderer.gameObject.hideFlags = HideFlags.DontSave | HideFlags.HideInHierarchy | HideFlags.NotEditable;
            }
            GraphicsParent.SetActive(false);
        }
        else if (!Application.isPlaying)
        {
            // Edit mode outside the preview shows the graphics parent as authored and builds no
            // renderers.
            GraphicsParent.SetActive(true);
        }
        else
        {
            // Own-map mode: zones the player does not own show clickable cloud graphics, and owned
            // zones hide them.
            if (GameManager.NetworkConnection.IsMyMapMode)
            {
                // Visits the objects under GraphicsParent; each sprite gets a BoxCollider and a
                // click action that selects this zone.
                Utils.Process(GraphicsParent, obj =>
                {
                    if (!NetOwnerComponent.IsMine)
                    {
                        GraphicsParent.SetActive(true);
                        if (obj.GetComponent<SpriteRenderer>() != null)
                        {
                            obj.RequireComponent<BoxCollider>();
                            Utils.ApplyClickAction(obj, () =>
                            {
                                var anim = GraphicsParent.transform.FindRec("AnimParent");
                                // Clicks are ignored while the clouds are disappearing.
                                if (anim != null && Utils.IsAnimationPlaying(anim.gameObject, "CloudsDisappearAnim"))
                                    return;

                                GetComponent<MapObject>().Map.GetComponent<ObjectSelector>().Select(this);
                            });
                        }
                    }
                    else
                    {
                        GraphicsParent.SetActive(false);
                    }
                });
            }
            else
            {
                // On other maps, an owned zone gets an invisible but clickable red polygon plus a
                // contour, and any other zone gets a visible, non-clickable black fill.
                if (NetOwnerComponent.IsMine)
                {
                    Color c = Color.red;
                    BuildPolygon(false, true, c);
                    BuildContour(c);
                }
                else
                {
                    Color c = Color.black;
                    BuildPolygon(true, false, c);
                }
            }
        }
    }

    /// <summary>
    /// Started on GameManager's coroutine runner, not on this component. It waits frame by frame
    /// for the cloud animation to finish, then rebuilds this zone and its siblings.
    /// </summary>
    private IEnumerator HideGraphicsParent()
    {
        var anim = GraphicsParent.transform.FindRec("AnimParent");
        if (anim != null)
        {
            Utils.PlayAnimation(anim.gameObject, "CloudsDisappearAnim");
            while (Utils.IsAnimationPlaying(anim.gameObject, "CloudsDisappearAnim"))
            {
                yield return new WaitForEndOfFrame();
            }
        }

        Rebuild(false);
        UpdateSiblings();

        // The Initial tutorial shows five tips in a row, each waiting until the previous one is
        // dismissed; it expects the map to contain objects named castle, town_swordsmen and
        // altar_water.
        if (GameManager.TutorialManager.ShouldShowTutorial(TutorialId.Initial))
        {
            GameManager.TutorialManager.ShowTutorial(new TutorDesc()
            {
                Message = GameEngine.Localization.GetTextForce("tutorial_territory_map"),
                ClickType = TutorClickType.FinishOnAnyClick
            });
            while (GameManager.TutorialManager.IsTutorialVisible)
            {
                yield return new WaitForEndOfFrame();
            }

            GameManager.TutorialManager.ShowTutorial(new TutorDesc()
            {
                Obj = GetComponent<MapObject>().Map.transform.FindRec("castle").gameObject,
                Message = GameEngine.Localization.GetTextForce("tutorial_castle"),
                ClickType = TutorClickType.FinishOnAnyClick,
                DistScale = 0.5f
            });
            while (GameManager.TutorialManager.IsTutorialVisible)
            {
                yield return new WaitForEndOfFrame();
            }

            GameManager.TutorialManager.ShowTutorial(new TutorDesc()
            {
                Obj = GetComponent<MapObject>().Map.transform.FindRec("town_swordsmen").gameObject,
                Message = GameEngine.Localization.GetTextForce("tutorial_town_swordsmen"),
                ClickType = TutorClickType.FinishOnAnyClick,
                DistScale = 0.5f
            });
            while (GameManager.TutorialManager.IsTutorialVisible)
            {
                yield return new WaitForEndOfFrame();
            }

            GameManager.TutorialManager.ShowTutorial(new TutorDesc()
            {
                Obj = GetComponent<MapObject>().Map.transform.FindRec("altar_water").gameObject,
                Message = GameEngine.Localization.GetTextForce("tutorial_altar_water"),
                ClickType = TutorClickType.FinishOnAnyClick,
                DistScale = 0.5f
            });
            while (GameManager.TutorialManager.IsTutorialVisible)
            {
                yield return new WaitForEndOfFrame();
            }

            GameManager.TutorialManager.ShowTutorial(new TutorDesc()
            {
                Obj = GameManager.GameModeSwitcher.GamePanel.CastleButton,
                Message = GameEngine.Localization.GetTextForce("tutorial_castle_button")
            });
        }
    }

    /// <summary>
    /// Does nothing without a contour prefab; the outline follows the zone's first polygon, the one
    /// DrawPolygon keeps.
    /// </summary>
    private void BuildContour(Color color)
    {
        if (ZoneManager.ContourPrefab != null)
        {
            var go = UnityEngine.Object.Instantiate(ZoneManager.ContourPrefab);
            go.transform.SetParent(transform, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            _contourRenderer = go.GetComponent<MapZoneContour>();
            // Expects at least one polygon in the zone data.
            _contourRenderer.Create(_zoneData.Value.Polygons[0]);
            _contourRenderer.Color = color;
            // Starts with the default texture; Select swaps in the selected one and Deselect
            // restores it.
            _contourRenderer.Texture = ZoneManager._contourDefaultTexture;
        }
    }

    private void BuildClouds()
    {
    }

    private void BuildPolygon(bool visible, bool clickable, Color color)
    {
        if (ZoneManager.PolygonPrefab != null)
        {
            var go = UnityEngine.Object.Instantiate(ZoneManager.PolygonPrefab);
            go.transform.SetParent(transform, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            _polygonRenderer = go.GetComponent<DrawPolygon>();
            // When the prefab has no DrawPolygon, no object is left behind and _polygonRenderer
            // stays null.
            if (_polygonRenderer == null)
            {
                Utils.DestroyImmediate(go);
                return;
            }
            _polygonRenderer.Create(_zoneData.Value.Polygons);
            _polygonRenderer.Color = color;
            // Colliders and buttons are added only in play mode; the MeshCollider reuses the drawn
            // mesh, so the clickable area matches the polygon.
            if (clickable && Application.isPlaying)
            {
                MeshCollider collider = _polygonRenderer.gameObject.AddComponent<MeshCollider>();
                collider.sharedMesh = _polygonRenderer.Mesh;
                Button button = _polygonRenderer.gameObject.AddComponent<Button>();

                Utils.ApplyClickAction(_polygonRenderer.gameObject, () =>
                {
                    GetComponent<MapObject>().Map.GetComponent<ObjectSelector>().Select(this);
                });
            }

            // Removing the MeshRenderer hides the fill, while a collider added above still
            // receives clicks.
            if (!visible)
            {
                var polyRender = _polygonRenderer.GetComponent<MeshRenderer>();
                if (polyRender != null)
                {
                    Utils.DestroyImmediate(polyRender);
                }
            }
        }
    }

    public void DestroyRender()
    {
        // Unity's null check treats a destroyed or never-built renderer as null, so each teardown
        // runs only for a live object.
        if (_polygonRenderer)
        {
            Utils.DestroyImmediate(_polygonRenderer.gameObject);
        }

        if (_contourRenderer)
        {
            Utils.DestroyImmediate(_contourRenderer.gameObject);
        }
    }

    void Start()
    {
    }

    /// <summary>
    /// Each frame in game, tints the cloud ColorAnimator unless an animation is playing: 0.8 grey
    /// for unavailable zones, white when selected, 0.95 grey otherwise. Multiplying Color.white
    /// also scales alpha, so alpha is reset; white×0.8 gives (0.8, 0.8, 0.8, 0.8) before alpha
    /// becomes 1.
    /// </summary>
    void Update()
    {
        if (!GameManager.IsInGameState)
        {
            return;
        }

        if (NetZoneComponent == null)
        {
            return;
        }

        var anim = GraphicsParent.transform.FindRec("AnimParent");
        if (anim == null)
        {
            return;
        }

        if (Utils.IsAnimationPlaying(anim.gameObject, string.Empty))
        {
            return;
        }

        ColorAnimator image = anim.GetComponent<ColorAnimator>();
        if (image == null)
        {
            return;
        }

        if (!NetZoneComponent.IsZoneAvailable())
        {
            var a = 0.8f;
            Color c = Color.white * a;
            c.a = _defaultAlpha;
            image.Color = c;
        }
        else if (_selected)
        {
            Color c = Color.white;
            c.a = _defaultAlpha;
            image.Color = c;
        }
        else
        {
            var a = 0.95f;
            Color c = Color.white * a;
            c.a = _defaultAlpha;
            image.Color = c;
        }
    }

    void LateUpdate()
    {
    }

    void OnDestroy()
    {
        DestroyRender();
    }

    /// <summary>
    /// From here on, owner changes drive rebuilds through OnOwnerChanged.
    /// </summary>
    public override void OnMapObjectInitialized()
    {
        MapObject mapObject = GetComponent<MapObject>();
        _netZoneComponent = mapObject.RequireNetComponent<Zone>();

        OwnerComponent ownerComponent = mapObject.RequireNetComponent<OwnerComponent>();
        ownerComponent.OwnerChanged += OnOwnerChanged;
    }

    /// <summary>
    /// Returns false and changes nothing when the zone is unavailable. Otherwise it marks the zone
    /// selected, sets the polygon alpha to 0.5, switches the contour texture, and asks the map for
    /// a selection panel that the callback fills.
    /// </summary>
    public bool Select()
    {
        if (!NetZoneComponent.IsZoneAvailable()) return false;
        _selected = true;
        if (_polygonRenderer != null)
        {
            _polygonRenderer.Color = new Color(
                _polygonRenderer.Color.r,
                _polygonRenderer.Color.g,
                _polygonRenderer.Color.b,
                _selectedAlpha);
        }
        if (_contourRenderer != null)
        {
            _contourRenderer.Texture = ZoneManager._contourSelectedTexture;
        }

        var netObject = _netZoneComponent.NetObject;
        var map = GetComponent<MapObject>().Map;
        map.CreateSelectionGamePanel((selectionGamePanel) =>
        {
            var info = selectionGamePanel.gameObject.SetVisible("InfoPanel", true);
            info.HideSiblings();
            info.SetTextId("HeaderText", "pve_map_zone");
            info.SetVisible("SubheaderText", false);

            if (map.MapData.UserProfile.MapManager.Mode == MapMode.Global) // for the global map only
            {
                // A GlobalOwnerComponent on the zone offers take-back; failing that, a zone the
                // player does not own gets an attack button named AttackButton.
                var takenMapProperty = netObject.GetComponent<GlobalOwnerComponent>();
                if (takenMapProperty != null)
                {
                    var takeButton = selectionGamePanel.AddButton("TextButtonPrefab", OnTakeBack);
                    takeButton.SetTextId("Text", "map_selection_panel/zone_take_back");
                }
                else if (!netObject.GetComponent<OwnerComponent>().IsMine)
                {
                    //add "attack" button
                    var attackButton = selectionGamePanel.AddButton("TextButtonPrefab", OnAttackClicked);
                    attackButton.name = "AttackButton";
                    attackButton.SetTextId("Text", "map_selection_panel/zone_attack");
                }
            }
            else
            {
                // On other maps, only an owned zone gets an attack button, wired to
                // OnAttackAtEnemyMap.
                if (netObject.GetComponent<OwnerComponent>().IsMine)
                {
                    var attackButton = selectionGamePanel.AddButton("TextButtonPrefab", OnAttackAtEnemyMap);
                    attackButton.SetTextId("Text", "map_selection_panel/zone_attack");
                }
            }
            // Runs the panel only after all buttons have been added.
            selectionGamePanel.Run();
        });

        return true;
    }

    public void Deselect()
    {
        // Restores the default alpha and texture and resets the map's panel, whether or not an
        // earlier Select succeeded.
        _selected = false;
        if (_polygonRenderer != null)
        {
            _polygonRenderer.Color = new Color(
                _polygonRenderer.Color.r,
                _polygonRenderer.Color.g,
                _polygonRenderer.Color.b,
                _defaultAlpha);
        }
        if (_contourRenderer != null)
        {
            _contourRenderer.Texture = ZoneManager._contourDefaultTexture;
        }

        var map = GetComponent<MapObject>().Map;
        map.ResetSelectionGamePanel();
    }

    public Vector3 GetPosition()
    {
        // A zone reports no point position: x and y are NaN and z is zero.
        return new Vector3(float.NaN, float.NaN);
    }

    private void OnOwnerChanged(bool isMine)
    {
        // Clears the map selection first so no panel stays open for the old owner.
        GetComponent<MapObject>().Map.GetComponent<ObjectSelector>().Select(null);

        // Gaining the zone plays the cloud animation through the coroutine before rebuilding;
        // losing it rebuilds at once. In both cases the sibling zones are rebuilt too.
        if (isMine)
        {
            GameManager.Instance.StartCoroutine(HideGraphicsParent());
        }
        else
        {
            Rebuild(false);
            UpdateSiblings();
        }
    }

    private void UpdateSiblings()
    {
        // Compares each sibling id with every zone's network ObjId, so the cost grows with
        // siblings times zones. Each match is rebuilt and gets its GUI refreshed once more.
        foreach (var id in _netZoneComponent.SiblingZones)
        {
            foreach (var z in ZoneManager.Zones)
            {
                if (z.NetZoneComponent.NetObject.ObjId == id)
                {
                    z.Rebuild(false);
                    z.UpdateGui();
                }
            }
        }
    }

    private void OnTakeBack()
    {
        var response = new TakeMapObjectRequest();
        // Sends this zone's NetId and uses the returned result directly. On ErrorCode.Ok it clears
        // the selection and removes the renderers; any other code changes nothing.
        response.Id = _netZoneComponent.NetObject.NetId;
        var resultResponse = GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(response);

        if (resultResponse.Code == ErrorCode.Ok)
        {
            GetComponent<MapObject>().Map.GetComponent<ObjectSelector>().Select(null);

            DestroyRender();
        }
    }

    private void OnAttackAtEnemyMap()
    {
    }

    private void OnAttackClicked()
    {
        // The id includes the MapId, so MapId 7 gives tutorial_zone_first_battle_7 and each map's
        // story is shown once. After the story, it is marked as shown and the window opens.
        string tutorialId = "tutorial_zone_first_battle_" + NetZoneComponent.BalanceData.MapId.ToString();
        if (GameManager.TutorialManager.ShouldShowQuestTutorial(tutorialId))
        {
            GameUtils.ShowStoryTutorial(tutorialId, () =>
                {
                    GameManager.TutorialManager.SetQuestTutorialShowed(tutorialId);
                    ShowPveMapWindow();
                });
        }
        else
        {
            ShowPveMapWindow();
        }
    }

    private void ShowPveMapWindow()
    {
        // The window is modal and deleted when stopped, hides the selection panel while open, and
        // reports state changes back to this zone.
        GameManager.WindowManager.Create<PveMapWindow>("Windows/PveMapWindow", wnd =>
        {
            wnd.IsDeleteOnStop = true;
            wnd.IsModal = true;
            GetComponent<MapObject>().Map.AutoHideSelectionGamePanel(wnd);
            wnd.InitAndRun(NetZoneComponent, GameManager.NetworkConnection.PrivateProfile.PveMapsStates.GetPveMapState(NetZoneComponent.BalanceData.MapId));
            wnd.StateChangedEvent += Wnd_StateChangedEvent;
        });
    }

    private void Wnd_StateChangedEvent(WindowState oldState, WindowState newState)
    {
        // Returns early when Utils.IsAlive rejects this component. When the window reaches Idle,
        // the reward display is refreshed, and the map selection is cleared if the zone is now
        // owned.
        if (!Utils.IsAlive(this))
        {
            return;
        }

        if (newState == WindowState.Idle)
        {
            UpdateGui();
            if (NetOwnerComponent.IsMine)
            {
                GetComponent<MapObject>().Map.Select(null);
            }
        }
    }
}
