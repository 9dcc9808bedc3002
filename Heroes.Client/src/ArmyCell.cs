/*
 * ArmyCell draws one cell of an army container: unit icon, count, name, price, size and hire time,
 * or an empty look when there is no unit. Init binds the owning panel, the container and the cell
 * index, then draws once. Update redraws every frame. UpdateGraphics keeps the last drawn cell
 * data and returns early while the container reports equal data, so the widgets are only rewritten
 * when the cell changes. The owning panel decides how counts are printed and whether squad slot
 * data is passed to the icon.
 */
using System.Linq;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using UnityEngine;

public class ArmyCell : MonoBehaviour
{
    IArmyContainer _armyContainer;
    ArmyPanel _parentArmyPanel;
    int _cellId;
    bool _locked = false;
    string _emptyCellIcon;
    /// <summary>
    /// Null until the first draw, so the first UpdateGraphics call after Init always draws.
    /// </summary>
    BuildQueueElem? _cachedCellData = null;

    public ArmyPanel ParentArmyPanel { get { return _parentArmyPanel; } }
    public IArmyContainer ArmyContainer { get { return _armyContainer; } }
    public int CellId { get { return _cellId; } }
    /// <summary>
    /// This reads live from the container rather than from the cache, and needs Init to have set
    /// the container first.
    /// </summary>
    public BuildQueueElem CellData { get { return _armyContainer.GetCellData(_cellId); } }
    
    public string EmptyCellIcon { get { return _emptyCellIcon; } set { _emptyCellIcon = value; UpdateGraphics(); } }
    public bool IsLocked { get { return _locked; } set { _locked = value; } }

    public void Init(ArmyPanel parentArmyPanel, IArmyContainer armyContainer, int cell)
    {
        _parentArmyPanel = parentArmyPanel;
        _armyContainer = armyContainer;
        _cellId = cell;

        UpdateGraphics();
    }

    /// <summary>
    /// Order of choice: a panel translator wins first. A squad panel without one prints nothing.
    /// Any other case prints the plain number, so a count of 5 on an ordinary panel gives "5". The
    /// first test uses Unity's object truth test, so a destroyed panel counts as absent.
    /// </summary>
    public string CountToText(int count)
    {
        if(_parentArmyPanel && _parentArmyPanel.TextTranslater != null)
        {
            return _parentArmyPanel.TextTranslater.ToText(count);
        }
        else if(_parentArmyPanel is ArmySquadPanel)
        {
            return string.Empty;
        }
        return count.ToString();
    }

    public void UpdateGraphics()
    {
        // Before Init the container is null and nothing is drawn.
        if(_armyContainer != null)
        {
            var cell = _armyContainer.GetCellData(_cellId);
            if(_cachedCellData != null)
            {
                // Equality here is BuildQueueElem's own Equals, so a cell whose item or count
                // changes compares unequal and is redrawn.
                if(_cachedCellData.Value.Equals(cell))
                {
                    return;
                }
            }
            _cachedCellData = cell;

            // A cell is drawn as filled only when it holds a Unit with a positive count. A Unit
            // with count 0 or any other item type falls to the empty branch below.
            if(cell.Item is Unit && cell.Count > 0)
            {
                // Only Unit items reach this branch, so the as cast below never yields null.
                var unit = cell.Item as Unit;
                gameObject.SetText("UnitIconText", CountToText(cell.Count));
                gameObject.SetTextId("Name", cell.Item.GetName());
                gameObject.SetItemStorage("Price", unit.BalanceData.BuildPrice);
                // Both lines fill the %value% placeholder of a localised template, one with the
                // unit size and one with the formatted build time.
                gameObject.SetText("SizeText", GameEngine.Localization.GetTextForce("unit_size").Replace("%value%", unit.BalanceData.Size.ToString()));
                gameObject.SetText("TimeText", GameEngine.Localization.GetTextForce("unit_hire_time").Replace("%value%", unit.BalanceData.BuildTime.FormatTime()));
                var isEnemy = ParentArmyPanel != null && ParentArmyPanel.IsEnemy;
                gameObject.SetVisible("Icon", true);
                // Only squad panels pass the slot balance data for this cell index to the icon.
                // All other panels get the plain small icon.
                if(ParentArmyPanel != null && ParentArmyPanel is ArmySquadPanel)
                {
                    var data = Balance.ArmySlotsBalance.GetData(_cellId);
                    gameObject.SetUnitIcon(unit, GameUtils.UnitIconType.Small, slotData: data, isEnemy: isEnemy);
                }
                else
                {
                    gameObject.SetUnitIcon(unit, GameUtils.UnitIconType.Small, isEnemy: isEnemy);
                }
            }
            else
            {
                // The empty look hides the unit icon and level icon, shows "0" as the count and
                // clears the name.
                gameObject.SetVisible("Icon", false);
                gameObject.SetText("UnitIconText", "0");
                gameObject.SetTextId("Name", string.Empty);
                gameObject.SetVisible("LevelIcon", false);
            }
        }
    }

    /// <summary>
    /// UpdateGraphics is polled every frame, and the cache check above keeps this cheap while
    /// nothing changes.
    /// </summary>
    void Update()
    {
        UpdateGraphics();
    }
}
