/*
 * Shows a map object's model for its type and level, and builds the panel shown when the object is
 * selected. OnMapObjectInitialized links the network TypeLevelComponent and subscribes to level-up
 * and owner changes. UpdateModel then loads a prefab or sprite through LoadPrefab, and in the
 * player's own map mode the model becomes clickable. A click selects the object's SelectorProxy,
 * which forwards to this component's Select. AddButtons fills the panel with contract progress,
 * level info, upgrade, research and info buttons, and Reselect rebuilds the panel after upgrades
 * or new contracts. FinishNowPanelNotifier refreshes a finish-now price once per second.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.Operations;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Balance;
using Time = Heroes.Common.NetworkFramework.Time;
using static GameEngine;

[ExecuteInEditMode]
public class TypeLevelVisualizer : MapObjectComponent, ISelectable {
  [SerializeField]
  private string _modelName;
  /// <summary>
  /// Balance type used to create a level 1 TypeLevelComponent when the net object has none;
  /// otherwise it is overwritten with the type read from the existing component.
  /// </summary>
  public string CachedBuildingType;

  /// <summary>
  /// Raised at the end of every UpdateModel call, after the old model has been replaced.
  /// </summary>
  private WeakEvent<EventArgs> _modelChangedEvent = new WeakEvent<EventArgs>();

  private MapObject _mapObject;
  private TypeLevelComponent _typeLevelNetComponent;
  private GameObject _model;
  private MapObjectProgressIndicator _upgradeIndicator;

  public event WeakEvent<EventArgs>.EventDelegate ModelChangedEvent {
    add {
      _modelChangedEvent.Add( value );
    }
    remove {
      _modelChangedEvent.Remove( value );
    }
  }

  /// <summary>
  /// The real receiver behind this object's SelectorProxy. RequireComponent adds the proxy on first
  /// access. OnMapObjectInitialized sets the receiver to this component unless another one was
  /// already assigned.
  /// </summary>
  public ISelectable InternalSelectReceiver {
    get {
      var proxy = gameObject.RequireComponent<SelectorProxy>();
      return proxy.Target;
    }
    set {
      var proxy = gameObject.RequireComponent<SelectorProxy>();
      proxy.Target = value;
    }
  }

  /// <summary>
  /// This is what gets handed to ObjectSelector: the proxy, not this component, so selecting also
  /// drives the Backlight. Comparisons with ObjectSelector.Selection must use this value.
  /// </summary>
  public ISelectable SelectReciever {
    get {
      return gameObject.RequireComponent<SelectorProxy>();
    }
  }

  public bool IsInitialized {
    get { return _typeLevelNetComponent != null; }
  }

  public string ModelName {
    get {
      return _modelName;
    }
    set {
      // The model is rebuilt only when the name really changes and the component is initialized;
      // before initialization, OnMapObjectInitialized calls UpdateModel itself.
      bool isModelDifferent = _modelName != value;
      _modelName = value;
      if ( isModelDifferent && IsInitialized ) {
        UpdateModel();
      }
    }
  }

  public GameObject ModelObj {
    get {
      return _model;
    }
  }

  public TypeLevelComponent NetComponent {
    get { return _typeLevelNetComponent; }
  }

  public bool IsNotUpgrading() {
    // True when no building upgrade contract is attached and the balance level is above 0.
    return _typeLevelNetComponent.NetObject.GetComponent<UpgradeBuildingComponent>() == null && _typeLevelNetComponent.BalanceData.Level > 0;
  }

  public void OnOwnerChanged( bool isMine ) {
    // Drops the selection if this object holds it, so a panel built for the old owner does not
    // stay open. The model is then reloaded because the _work variant depends on ownership.
    ObjectSelector selector = GetComponent<MapObject>().Map.GetComponent<ObjectSelector>();
    if ( selector.Selection == SelectReciever ) {
      selector.Select( null );
    }
    UpdateModel();
  }

  public void AddBoostPanel( MapSelectionGamePanel gamePanel, string textPrefix ) {
    BoostComponent boostComp = _typeLevelNetComponent.NetObject.GetComponent<BoostComponent>();
    // The boost section is added only if the home town level reaches BoostMinThLevel and the
    // object has a BoostComponent with a nonzero multiplier.
    if (
      GameManager.NetworkConnection.PrivateProfile.MapManager.HomeTown.GetComponent<TypeLevelComponent>().BalanceData.Level < _typeLevelNetComponent.BalanceData.BoostMinThLevel ||
      boostComp == null ||
      boostComp.BoostMultiplier == 0
    ) {
      return;
    }
    var boostPanel = gamePanel.AddButton( "BoostPanelPrefab" );
    // A boost whose end time is before the current think time counts as inactive and shows the
    // activation button priced at BoostPrice.
    if ( boostComp.BoostEndTime < GameManager.NetworkConnection.CurrentThinkTime ) {
      boostPanel.SetVisible( "ActivePanel", false );
      var inactivePanel = boostPanel.SetVisible( "InactivePanel", true );
      // The spend callback opens a NotEnoughMoneyWindow used as a confirmation with boost texts.
      // Only its Action spend button sends ActivateBoostRequest and then rebuilds the panel
      // through UpdateSelection.
      var spendPanel = inactivePanel.ApplyItemSpendAction( "ActivateBoostButton", _typeLevelNetComponent.BalanceData.BoostPrice, () => {
        GameManager.WindowManager.Create<NotEnoughMoneyWindow>( "Windows/NotEnoughMoneyWindow", warnWnd => {
          warnWnd.IsDeleteOnStop = true;
          warnWnd.IsModal = true;
          warnWnd.Run();
          warnWnd.Title = Localization.GetTextForce( "map_selection_panel/boost_" + textPrefix + "_confirmation_title" );
          warnWnd.Message = Localization.GetTextForce( "map_selection_panel/boost_" + textPrefix + "_confirmation_text" );
          warnWnd.gameObject.ApplyItemSpendAction( "Action", _typeLevelNetComponent.BalanceData.BoostPrice, () => {
            warnWnd.Stop();
            GameManager.NetworkConnection.Protocol.ExecuteSharedOperation( new ActivateBoostRequest() {
              Id = _typeLevelNetComponent.NetObject.NetId
            } );
            _mapObject.Map.UpdateSelection( _mapObject );
          } );
        } );
      } );
      spendPanel.gameObject.SetText( "Text", Localization.GetTextForce( "map_selection_panel/boost_" + textPrefix + "_activate_button" ) );
    } else {
      var activePanel = boostPanel.SetVisible( "ActivePanel", true );
      boostPanel.SetVisible( "InactivePanel", false );
      activePanel.SetText( "HeaderText", Localization.GetTextForce( "map_selection_panel/boost_" + textPrefix + "_activated_title" ) );
      // Runs on every panel update. Once the boost has expired it rebuilds the panel so the
      // inactive state appears; until then it shows the elapsed fraction and the time left.
      Action action = () => {
        if ( boostComp.BoostEndTime < GameManager.NetworkConnection.CurrentThinkTime ) {
          _mapObject.Map.UpdateSelection( _mapObject );
          return;
        }
        var timeLeft = boostComp.BoostEndTime - GameManager.NetworkConnection.CurrentThinkTime;
        // Progress is the elapsed fraction: with Seconds giving 900 left out of a 3600 span,
        // progress is 1 - 900/3600 = 0.75.
        float progress = 1 - ((float)timeLeft.Seconds / (float)(boostComp.BoostEndTime - boostComp.BoostStartTime).Seconds);
        var progressFill = activePanel.SetProgress( "Progress", progress );
        progressFill.SetText( "Text",
          Localization.GetTextForce( "map_selection_panel/boost_" + textPrefix + "_activated_progress" )
          .Replace( "%time%", Utils.FormatTime( timeLeft ) )
        );
      };
      // The action is registered and also run once at once, so the panel shows current values
      // before the first update.
      gamePanel.UpdateEvent += action;
      action();
    }
  }

  public bool AddButtons( MapSelectionGamePanel gamePanel, Action onAddFunctionButtons ) {
    // Each contract component gets a progress panel that keeps refreshing through
    // gamePanel.UpdateEvent. The info header, upgrade button, caller's buttons, research button
    // and info button follow in that order, and the method always returns true.
    foreach ( var componentIComponent in _typeLevelNetComponent.NetObject.Components ) {
      var cc = componentIComponent as ContractBase;
      if ( cc != null ) {
        var contractProgressPanel = gamePanel.gameObject.Instantiate( "ProgressPanelPrefab" );
        GameUtils.SetContractIcon( contractProgressPanel, cc );
        contractProgressPanel.SetText( "HeaderText", GameUtils.GetTextForContract( "map_selection_panel/{0}_progress", cc ) );
        contractProgressPanel.SetVisible( "SubheaderText", true );
        if ( cc is UpgradeBuildingComponent ) {
          // The subheader names the building level being built, which is the current level + 1.
          contractProgressPanel.SetText( "SubheaderText",
            GameUtils.GetMapObjectTextFromTextId( "map_selection_panel/building_upgrade_name", Balance.MapObjectsCommonBalance.GetData( _typeLevelNetComponent.BalanceData.Type, _typeLevelNetComponent.BalanceData.Level + 1 ) )
          );
        } else if ( cc is UpgradeUnitComponent ) {
          contractProgressPanel.SetText( "SubheaderText",
            GameUtils.GetUnitText( "map_selection_panel/unit_upgrade_name", ( ( UpgradeUnitComponent )cc ).TargetUnitLevel.BalanceData )
          );
        } else if ( cc is HireArmyComponent ) {
          // The text id is army_type_ followed by the lowercased army type name.
          string armyTextId = "army_type_" + cc.NetObject.GetComponent<IArmy>().GetArmyType().ToString().ToLowerInvariant();
          contractProgressPanel.SetTextId( "SubheaderText", armyTextId );
        }
        var finishNowButton = contractProgressPanel.ApplyClickAction( "ForceFinishButton",
          () =>
            {
              // The finish-now cost is the premium currency equivalent of the contract's remaining
              // time. The ForceFinishContractRequest goes to ShowIfNeed as its callback and names
              // the contract by component type and slot.
              var spendStorage = new ItemStorage();
              spendStorage.SetItemCount( CurrencyItem.Premium, CurrencyItem.TimeToPremium( cc.GetTimeLeft() ) );
              NotEnoughMoneyWindow.ShowIfNeed(
                spendStorage,
                () =>
                  {
                    var req = new ForceFinishContractRequest() {
                      Id = GetComponent<MapObject>().NetId,
                      ComponentType = cc.GetType(),
                      SlotId = cc.SlotId
                    };
                    GameManager.NetworkConnection.Protocol.ExecuteSharedOperation( req );
                  }
                );
            }
          );
        // The displayed price has to shrink as time runs down, so FinishNowPanelNotifier keeps
        // resetting ToSpend. The notifier is not stored here; it schedules itself through the
        // contract's manager.
        var spendPanel = finishNowButton.AddComponent<ItemSpendPanel>();
        spendPanel.Available = GameManager.NetworkConnection.PrivateProfile.Items;
        new FinishNowPanelNotifier( cc, spendPanel );
        finishNowButton.SetTextId( "Text", "finish_now" );

        Action progress = () => {
          // When the contract's NetObject is null, the whole panel is rebuilt through
          // UpdateSelection instead of just updated.
          if ( cc.NetObject != null ) {
            var progressFill = contractProgressPanel.SetProgress( "Progress", cc.GetProgress() );
            progressFill.SetText( "Text", Utils.FormatTime( cc.GetTimeLeft() ) );
          } else {
            _mapObject.Map.UpdateSelection( _mapObject );
          }
        };

        gamePanel.UpdateEvent += progress;

        progress();
      }
    }

    // Level text, the upgrade icon and the info button appear only for types whose max level is
    // above 1.
    bool isInfo = Balance.MapObjectsCommonBalance.GetMaxLevel( _typeLevelNetComponent.BalanceData.Type ).Level > 1;
    var infoProgressPanel = gamePanel.gameObject.SetVisible( "InfoPanel", true );
    // InfoPanel is shown alone among its siblings.
    infoProgressPanel.HideSiblings();
    infoProgressPanel.SetText( "HeaderText", Localization.GetTextForce( "map_object_" + _typeLevelNetComponent.BalanceData.Type ) );
    if ( isInfo ) {
      infoProgressPanel.SetVisible( "SubheaderText", true );
      infoProgressPanel.SetText( "SubheaderText", Localization.GetTextForce( "level_text" ).Replace( "%level%", _typeLevelNetComponent.BalanceData.Level.ToString() ) );
      bool showUpgradeIcon = true;
      // The upgrade icon shows only if CheckBaseConditions passes, and any exception it throws
      // hides the icon. The request is built only for this check and is never sent.
      try {
        var req = new StartUpgradeRequest() {
          Id = _typeLevelNetComponent.NetObject.NetId
        };
        req.CheckBaseConditions( GameManager.NetworkConnection, _typeLevelNetComponent.NetObject );
      } catch ( Exception ) {
        showUpgradeIcon = false;
      }
      infoProgressPanel.SetVisible( "UpgradeIconPrefab", showUpgradeIcon );
    } else {
      infoProgressPanel.SetVisible( "SubheaderText", false );
    }
    // No upgrade button is added while a building upgrade contract is attached.
    if ( _typeLevelNetComponent.NetObject.GetComponent<UpgradeBuildingComponent>() == null ) {
      AddUpgradeButton( gamePanel, null, false );
    }
    // Caller-supplied buttons go after the upgrade button and before the research and info
    // buttons.
    onAddFunctionButtons();

    if ( _typeLevelNetComponent.BalanceData.Level > 0 ) {
      // Reads the type's level 1 balance data. The research button appears only if that data lists
      // unlocked units and none of their ids contains "_1".
      var maxLevelBalance = Balance.MapObjectsCommonBalance.GetData( _typeLevelNetComponent.BalanceData.Type, 1 );
      if ( maxLevelBalance.UnitsUnlock != null && maxLevelBalance.UnitsUnlock.Count > 0 && maxLevelBalance.UnitsUnlock.FindAll( x => x.Contains( "_1" ) ).Count == 0 ) {
        var infoButton = gamePanel.AddButton( "TextButtonPrefab", OnResearchUnitsClicked );
        // The label depends on whether the first unlocked unit is a spell.
        if ( Balance.UnitsBalance.GetData( maxLevelBalance.UnitsUnlock[ 0 ] ).UnitType == Heroes.Common.Balance.UnitType.Spell ) {
          infoButton.SetTextId( "Text", "map_selection_panel/upgrade_spell_button" );
        } else {
          infoButton.SetTextId( "Text", "map_selection_panel/upgrade_unit_button" );
        }
      }
    }

    if ( isInfo ) {
      var infoButton = gamePanel.AddButton( "TextButtonPrefab", OnInfoClicked );
      infoButton.SetTextId( "Text", "map_selection_panel/info_button" );
    }

    return true;
  }

  /// <summary>
  /// Adds a button only if level + 1 has balance data with an UpgradePrice and the current balance
  /// is not the max level. With asInfo it is a plain text button; otherwise it shows the price
  /// against the player's items.
  /// </summary>
  private void AddUpgradeButton( MapSelectionGamePanel gamePanel, ContractBase activeContract, bool asInfo ) {
    var data = Balance.MapObjectsCommonBalance.GetData( _typeLevelNetComponent.BalanceData.Type, _typeLevelNetComponent.BalanceData.Level + 1 );
    if ( data != null && data.UpgradePrice != null && Balance.MapObjectsCommonBalance.GetMaxLevel( _typeLevelNetComponent.BalanceData.Type ) != _typeLevelNetComponent.BalanceData ) {
      if ( asInfo ) {
        var infoButton = gamePanel.AddButton( "TextButtonPrefab", () => OnUpgrade( activeContract ) );
        infoButton.SetTextId( "Text", "map_selection_panel/upgrade_info_button" );
      } else {
        var upgradeButton = gamePanel.AddButton( "ItemCountButtonPrefab", () => OnUpgrade( activeContract ) );
        upgradeButton.SetTextId( "Text", "map_selection_panel/upgrade_building_button" );
        var spendPanel = upgradeButton.AddComponent<ItemSpendPanel>();
        spendPanel.ToSpend = data.UpgradePrice;
        spendPanel.Available = GameManager.NetworkConnection.PrivateProfile.Items;
      }
    }
  }

  private void OnInfoClicked() {
    MapObject mapObject = GetComponent<MapObject>();
    GameManager.WindowManager.Create<MapObjectInfoWindow>( "Windows/MapObjectInfoWindow", wnd => {
      wnd.IsDeleteOnStop = true;
      wnd.IsModal = true;
      GetComponent<MapObject>().Map.AutoHideSelectionGamePanel( wnd );
      wnd.Run();
      wnd.InitInfoPanel( _typeLevelNetComponent );
    } );
  }

  private void OnResearchUnitsClicked() {
    MapObject mapObject = GetComponent<MapObject>();
    GameManager.WindowManager.Create<UnitsUpgradeWindow>( "Windows/UnitsUpgradeWindow", wnd => {
      wnd.IsDeleteOnStop = true;
      wnd.IsModal = true;
      GetComponent<MapObject>().Map.AutoHideSelectionGamePanel( wnd );
      wnd.Run();
      wnd.Init( _typeLevelNetComponent, contract => { Reselect( contract ); } );
    } );
  }

  private void OnUpgrade( ContractBase activeContract ) {
    ShowUpgradeWindow( _typeLevelNetComponent, activeContract, wnd => { GetComponent<MapObject>().Map.AutoHideSelectionGamePanel( wnd ); }, contract => { Reselect( contract ); } );
  }

  private void Reselect( ContractBase contract ) {
    // Select skips the object already selected, so the selection is dropped first; selecting
    // again rebuilds the panel for the state the contract left.
    ObjectSelector selector = GetComponent<MapObject>().Map.GetComponent<ObjectSelector>();
    // Keeps whether the user made the original selection, so the reselect preserves that flag.
    bool selectedByUser = selector.IsSelectedByUser;
    selector.Select( null );
    selector.Select( SelectReciever, selectedByUser );
  }

  /// <summary>
  /// Opens the building upgrade window when there is no active contract or it is a building
  /// upgrade, and the unit info window for a unit upgrade; any other contract opens nothing.
  /// onWndShowed runs after Run and before the panel is initialized.
  /// </summary>
  public static void ShowUpgradeWindow( TypeLevelComponent typeLevelComponent, ContractBase activeContract, Action<Window> onWndShowed, Action<ContractBase> onUpgradeStarted ) {
    if ( activeContract == null || activeContract is UpgradeBuildingComponent ) {
      GameManager.WindowManager.Create<MapObjectInfoWindow>( "Windows/MapObjectInfoWindow", wnd => {
        wnd.IsDeleteOnStop = true;
        wnd.IsModal = true;
        wnd.Run();
        onWndShowed( wnd );
        wnd.InitUpgradePanel( typeLevelComponent, onUpgradeStarted );
      } );
    } else if ( activeContract is Heroes.Common.Game.Map.UpgradeUnitComponent ) {
      var upgUnit = activeContract as UpgradeUnitComponent;
      GameManager.WindowManager.Create<UnitInfoWindow>( "Windows/UnitInfoWindow", wnd => {
        wnd.IsDeleteOnStop = true;
        wnd.IsModal = true;
        wnd.Run();
        // The unit window gets the unit balance one level below the upgrade target.
        wnd.Init(
          Balance.UnitsBalance.GetData( upgUnit.TargetUnitLevel.BalanceData.Type, upgUnit.TargetUnitLevel.BalanceData.Level - 1 ),
          true,
          upgUnit.NetObject,
          onUpgradeStarted
        );
      } );
    }
  }

  /// <summary>
  /// On level-up, removes the progress indicator, reloads the model for the new level, and rebuilds
  /// the panel if this object is the current selection.
  /// </summary>
  private void OnUpgradeFinished( TypeLevelComponent typeLevel ) {
    if ( _upgradeIndicator != null ) {
      Destroy( _upgradeIndicator.gameObject );
      _upgradeIndicator = null;
    }
    UpdateModel();
    ObjectSelector selector = GetComponent<MapObject>().Map.GetComponent<ObjectSelector>();
    if ( selector.Selection == SelectReciever ) {
      Reselect( null );
    }
  }

  void Awake() {
    // Adopts a child named __model, the name LoadPrefab gives models, so UpdateModel can later
    // replace it.
    var model = transform.FindRec( "__model" );
    if ( model != null ) {
      _model = model.gameObject;
    }
  }

  // Use this for initialization
  void Start() {
  }

  // Update is called once per frame
  void Update() {
    if ( !Application.isPlaying ) {
      return;
    }
  }

  void OnDestroy() {
    // The model is destroyed together with this component.
    Utils.DestroyImmediate( _model );
  }

  /// <summary>
  /// Must run before Select or UpdateModel, which read _mapObject and _typeLevelNetComponent.
  /// </summary>
  public override void OnMapObjectInitialized() {
    _mapObject = GetComponent<MapObject>();
    if ( InternalSelectReceiver == null ) {
      InternalSelectReceiver = this;
    }
    _typeLevelNetComponent = _mapObject.NetObject.GetComponent<TypeLevelComponent>();
    // Without a net component, one is created at level 1 of CachedBuildingType; otherwise the
    // cache is refreshed from the existing component.
    if ( _typeLevelNetComponent == null ) {
      _typeLevelNetComponent = _mapObject.RequireNetComponent<TypeLevelComponent>();
      _typeLevelNetComponent.BalanceData = Balance.MapObjectsCommonBalance.GetData( CachedBuildingType, 1 );
    } else {
      CachedBuildingType = _typeLevelNetComponent.BalanceData.Type;
    }
    _typeLevelNetComponent.OnLevelUpEvent += OnUpgradeFinished;
    var ownerComponent = _mapObject.RequireNetComponent<OwnerComponent>();
    ownerComponent.OwnerChanged += OnOwnerChanged;
    UpdateModel();
    // The level plate is hidden here only in play mode; the proxy keeps it hidden on select and
    // deselect.
    if ( Application.isPlaying ) {
      gameObject.SetVisible( "LevelPlate", false );
    }
  }

  /// <summary>
  /// Always reports success, since the panel is built in the callback. That callback shows the
  /// attack button if PredefinedArmy adds one, and the regular buttons otherwise.
  /// </summary>
  public bool Select() {
    _mapObject.Map.CreateSelectionGamePanel( selectionGamePanel => {
      var cachedPrefabs = selectionGamePanel.GetComponent<CachedPrefabs>();
      if ( !PredefinedArmy.AddAttackButton( selectionGamePanel, _mapObject ) ) {
        GetComponent<TypeLevelVisualizer>().AddButtons( selectionGamePanel, () => { } );
      }
      selectionGamePanel.Run();
    } );
    return true; //we can manage selection on our own
  }

  public void Deselect() {
    // Deselecting only resets the selection panel.
    _mapObject.Map.ResetSelectionGamePanel();
  }

  public Vector3 GetPosition() {
    return transform.position;
  }

  public void UpdateModel() {
    // If reading the components throws, the defaults (level 1, not owned) are used and the error
    // is only logged.
    int level = 1;
    bool isMine = false;
    try {
      var typeLevel = GetComponent<MapObject>().NetObject.GetComponent<TypeLevelComponent>();
      var owner = GetComponent<MapObject>().NetObject.GetComponent<OwnerComponent>();
      level = typeLevel.BalanceData.Level;
      isMine = owner.IsMine;
    } catch ( Exception e ) {
      Debug.Log( e.ToString() );
    }

    Utils.DestroyImmediate( _model );
    _model = null;
    // Owned objects first try the _work variant. Other objects, and owned ones whose variant
    // fails, fall back to the plain model.
    if ( isMine ) {
      LoadPrefab( _modelName, level, "_work" );
    }
    if ( ( _model == null ) && !LoadPrefab( _modelName, level, string.Empty ) ) {
      // At level 0 the level 1 model is shown at 0.1 alpha, if it has a SpriteRenderer. At a level
      // L above 1 the loop tries L down to 1, so level 3 tries 3, 2, 1. At level 1 nothing more is
      // tried.
      if ( level == 0 ) {
        if ( LoadPrefab( _modelName, 1, string.Empty ) ) {
          if ( _model.GetComponent<SpriteRenderer>() ) {
            Color prevRenderColor = _model.GetComponent<SpriteRenderer>().color;
            _model.GetComponent<SpriteRenderer>().color = new Color( prevRenderColor.r, prevRenderColor.g, prevRenderColor.b, 0.1f );
          }
          
        }
      } else if ( level > 1 ) {
        for ( int index = level; index >= 1; --index ) {
          if ( LoadPrefab( _modelName, index, string.Empty ) ) {
            break;
          }
        }
      }
    }

    // The level text is set from the net component even when no model loaded.
    gameObject.SetText( "LevelText", _typeLevelNetComponent.BalanceData.Level.ToString() );
    _modelChangedEvent.Raise( null );
  }

  /// <summary>
  /// Tries prefabs in this order: name_level plus postfix, name plus postfix, name_level, then
  /// name; it then tries sprites in the same order. For example, model Tower at level 2 with _work
  /// tries MapObjects/Tower_2_work, Tower_work, Tower_2, then Tower. Names come from the _modelName
  /// field.
  /// </summary>
  private bool LoadPrefab( string modelName, int level, string animPostfix ) {
    var prefabName = _modelName + "_" + level;
    GameObject model = null;
    var prefab = AssetLoader.LoadAsset( "MapObjects/" + prefabName + animPostfix, typeof( GameObject ) );
    if ( prefab == null || !( prefab is GameObject ) ) {
      prefab = AssetLoader.LoadAsset( "MapObjects/" + _modelName + animPostfix, typeof( GameObject ) );
    }
    if ( prefab == null || !( prefab is GameObject ) ) {
      prefab = AssetLoader.LoadAsset( "MapObjects/" + prefabName, typeof( GameObject ) );
    }
    if ( prefab == null || !( prefab is GameObject ) ) {
      prefab = AssetLoader.LoadAsset( "MapObjects/" + _modelName, typeof( GameObject ) );
    }
    if ( prefab != null && prefab is GameObject ) {
      model = Utils.InstantiatePrefab( prefab ) as GameObject;
    }
    
    if ( model == null ) {
      model = LoadFromSprite( prefabName + animPostfix );
    }
    if ( model == null ) {
      model = LoadFromSprite( _modelName + animPostfix );
    }
    if ( model == null ) {
      model = LoadFromSprite( prefabName );
    }
    if ( model == null ) {
      model = LoadFromSprite( _modelName );
    }

    if ( model == null ) {
      return false;
    }
    // The model becomes the child named __model at the local origin, with unit scale, a
    // BoxCollider and its Backlight hidden.
    _model = model;
    _model.name = "__model";
    _model.transform.parent = transform;
    _model.transform.localPosition = Vector3.zero;
    _model.transform.localScale = Vector3.one;
    var collider = _model.RequireComponent<BoxCollider>();
    _model.SetVisible( "Backlight", false );

    // In play mode on the player's own map, clicking the model makes a user selection of the
    // proxy. This happens only when the owner's zone belongs to the player.
    if ( Application.isPlaying && GameManager.NetworkConnection.IsMyMapMode ) {
      var button = _model.AddComponent<Button>();
      _model.ApplyClickAction( () => {
        var ownerComponent = _typeLevelNetComponent.NetObject.GetComponent<OwnerComponent>();
        if ( ownerComponent != null && ownerComponent.Zone != null && ownerComponent.Zone.Owner.IsMine ) {
          GetComponent<MapObject>().Map.GetComponent<ObjectSelector>().Select( SelectReciever, true );
        }
      } );
    }
    return true;
  }

  /// <summary>
  /// Wraps a sprite in the DefaultMapSprite prefab, fits the BoxCollider to the sprite bounds, and
  /// loads the Backlight from the same name plus _backlight. Returns null if the sprite does not
  /// load.
  /// </summary>
  private GameObject LoadFromSprite( string spriteName ) {
    var sprite = AssetLoader.LoadAsset( "MapObjects/" + spriteName, typeof( Sprite ) ) as Sprite;
    if ( sprite == null ) {
      return null;
    }
    var prefab = AssetLoader.LoadAsset( "DefaultMapSprite", typeof( GameObject ) ) as GameObject;
    var model = Utils.InstantiatePrefab( prefab ) as GameObject;
    var collider = model.RequireComponent<BoxCollider>();
    model.GetComponent<SpriteRenderer>().sprite = sprite;
    collider.center = sprite.bounds.center;
    collider.size = sprite.bounds.size;
    model.SetSprite( "Backlight", "MapObjects/" + spriteName + "_backlight", false );

    return model;
  }
}

/// <summary>
/// Sets the panel's price to the premium cost of the contract's remaining time, then reschedules
/// itself one second later through the contract's manager. It stops once the contract's NetObject
/// is null or the panel has been destroyed, because a destroyed Unity object converts to false.
/// </summary>
class FinishNowPanelNotifier : IThinkable {
  private ContractBase _upgradeComponent;
  private ItemSpendPanel _panel;
  public FinishNowPanelNotifier( ContractBase component, ItemSpendPanel panel ) {
    _upgradeComponent = component;
    _panel = panel;
    // The first update runs in the constructor, so the price is set before any scheduled think.
    Think( component.CurrentThinkTime );
  }

  public void Think( Time time ) {
    if ( _upgradeComponent.NetObject != null && _panel ) {
      var spendStorage = new ItemStorage();
      spendStorage.SetItemCount( CurrencyItem.Premium, CurrencyItem.TimeToPremium( _upgradeComponent.GetTimeLeft() ) );
      _panel.ToSpend = spendStorage;
      _upgradeComponent.Manager.AddToThink( this, _upgradeComponent.CurrentThinkTime + Time.FromSeconds( 1 ) );
    }
  }
}
