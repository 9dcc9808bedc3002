/*
 * Shows a sprite model for a mob on the map and lets it be selected to open an attack panel. The
 * model is an instantiated prefab child named "__model", which Awake finds again and OnDestroy
 * removes. UpdateModel rebuilds it when the model name, the owner or the run state changes. It
 * uses the explicit name or, if that is empty, the unit with the most total damage in the army.
 * Objects owned locally get no model at all.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

using Heroes.Common.NetworkFramework;
using Heroes.Common.Game;
using Heroes.Common.Balance;
using Heroes.Common.Game.Map;

[ExecuteInEditMode] 
public class MobVisualizer : MapObjectComponent, ISelectable
{
    //---------------------------------------------------------------------------------
    [SerializeField][HideInInspector]
    string _modelName;
    GameObject _model;
    //---------------------------------------------------------------------------------
    public string ModelName
    {
        get { return _modelName; }
        set
        { 
            // Only a real change rebuilds the model, so assigning the same name leaves the
            // instance alone.
            bool nameChanged = _modelName != value;
            _modelName = value;
            if (nameChanged)
                UpdateModel();
        }
    }

    #region Impl
    public void OnOwnerChanged(bool isMine)
    {
        ObjectSelector _objectSelector = GetComponent<MapObject>().Map.GetComponent<ObjectSelector>();
        // The selection is dropped first, so the panel does not stay open for an object whose
        // ownership changed.
        if (_objectSelector.Selection == this)
            _objectSelector.Select(null, false);
        UpdateModel();
    }
    #endregion

    #region UnityMethods
    void Awake()
    {
        // Finds a model left from an earlier UpdateModel, for example after an editor reload, so
        // it can be replaced or destroyed rather than duplicated.
        Transform child = transform.FindRec("__model");
        if (child != null)
            _model = child.gameObject;
    }

    void Start()
    {
    }

    void Update()
    {
    }

    void OnDestroy()
    {
        Utils.DestroyImmediate(_model);
    }
    #endregion

    #region Methods
    public override void OnMapObjectInitialized()
    {
        MapObject mapObject = GetComponent<MapObject>();
        OwnerComponent ownerComponent = mapObject.RequireNetComponent<OwnerComponent>();
        // Subscribing here makes later ownership changes rebuild the model.
        ownerComponent.OwnerChanged += OnOwnerChanged;
    }

    public override void OnMapObjectRun()
    {
        UpdateModel();
    }

    string GenerateModelName()
    {
        if (GetComponent<PredefinedArmy>().ArmyNetComponent.Army == null)
            return string.Empty;

        ArmySquad squad = GetComponent<PredefinedArmy>().ArmyNetComponent.Army.GenerateSquad();
        // Total damage per unit type: count times DamageMax, summed over cells holding the same
        // item.
        Dictionary<Item, int> damageByUnit = new Dictionary<Item, int>();
        for (int i = 0; i < squad.CellsCount; ++i)
        {
            BuildQueueElem cell = squad.GetCellData(i);
            if (cell.Item != null && cell.Count > 0)
            {
                Unit unit = (Unit)cell.Item;
                int damage = 0;
                damageByUnit.TryGetValue(cell.Item, out damage);
                damageByUnit[cell.Item] = damage + cell.Count * unit.BalanceData.Stats.DamageMax;
            }
        }
        // Starts at a null key with value 0, so a unit wins only with a strictly positive total,
        // and ties keep the earlier entry; for example, 3 units of DamageMax 4 (12) beat 5 units
        // of DamageMax 2 (10).
        KeyValuePair<Item, int> r = new KeyValuePair<Item, int>();
        foreach (KeyValuePair<Item, int> p in damageByUnit)
        {
            if (p.Value > r.Value)
                r = p;
        }
        // An empty name is returned when no unit has a positive total damage.
        if (r.Key == null)
            return string.Empty;
        return r.Key.ToString();
    }

    public void UpdateModel()
    {
        bool isOwner = false;
        try
        {
            OwnerComponent owner = GetComponent<MapObject>().NetObject.GetComponent<OwnerComponent>();
            // Any failure to reach the owner is logged, and the mob is treated as not owned.
            isOwner = owner.IsMine;
        }
        catch (System.Exception e)
        {
            Debug.Log(e.ToString());
        };

        var name = _modelName;

        if (name.Length == 0)
            name = GenerateModelName();
        // The old model is removed before the ownership check, so owned objects end with no model.
        Utils.DestroyImmediate(_model);

        if (isOwner)
            return;
        Object prefab = AssetLoader.LoadAsset(name, typeof (GameObject));
        if ((prefab == null) || !(prefab is GameObject))
            prefab = AssetLoader.LoadAsset<GameObject>("DefaultMobSprite");
        if (prefab != null)
        {
            _model = Utils.InstantiatePrefab(prefab) as GameObject;
            // This fixed name is what Awake looks for.
            _model.name = "__model";
            _model.transform.SetParent(transform, false);
            _model.transform.localPosition = Vector3.zero;

            // Click handling is attached only while playing in my-map mode; the proxy points back
            // at this component, and the click selects it with the flag set to true.
            if (Application.isPlaying && GameManager.NetworkConnection.IsMyMapMode)
            {
                SelectorProxy proxy = _model.AddComponent<SelectorProxy>();
                proxy.Target = this;
                Button button = _model.AddComponent<Button>();
                Utils.ApplyClickAction(_model, 
                    () => GetComponent<MapObject>().Map.GetComponent<ObjectSelector>().Select(this, true));
            }

            // An empty name keeps the prefab's own sprite.
            if (name.Length > 0)
                Utils.SetSprite(_model, name);
        }
    }
    #endregion

    #region ISelectable implementation
    public bool Select()
    {
        MapObject mapObject = GetComponent<MapObject>();
        // The panel is filled in a callback; AddAttackButton adds its button only when the object
        // is not owned locally.
        mapObject.Map.CreateSelectionGamePanel(
            (MapSelectionGamePanel selectionGamePanel) =>
            {
                PredefinedArmy.AddAttackButton(selectionGamePanel, mapObject);
                selectionGamePanel.Run();
            });
        return true;
    }

    public void Deselect()
    {
        MapObject mapObject = GetComponent<MapObject>();
        mapObject.Map.ResetSelectionGamePanel();
    }

    public Vector3 GetPosition()
    {
        return this.transform.position;
    }
    #endregion
}
