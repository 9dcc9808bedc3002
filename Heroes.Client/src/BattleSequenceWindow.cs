/*
 * Modal list of the battles in one level, together with the army state for the sequence. After
 * Run, Init clones one element per battle, subscribes to BattleSequenceChanged, updates the army
 * bar and scrolls to the current battle. On each change the window stops once CurrentBattleId is
 * zero; otherwise it refreshes the bar and the scroll position. OnInitialize wires two buttons.
 * One sends ExitFromBattleRequest and stops the window. The other sends RestoreArmyRequest after
 * the money check for the restore price.
 */
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using UnityEngine;
using UnityEngine.UI;

public class BattleSequenceWindow : Window
{
  public void Init(BattleSequenceComponent netComponent, int level)
  {
    this._netComponent = netComponent;

    for (int i = 0; i < this._netComponent.GetTotalBattles(level); i++)
      this.CreatePanel(level, i);
    // The handler reads _elements, so it is subscribed only after all panels exist.
    this._netComponent.BattleSequenceChanged += this._netComponent_BattleSequenceChanged;
    this.UdpateArmyCounter();
    this.SetScrollToCurrent();
  }
  void _netComponent_BattleSequenceChanged(int arg)
  {
    // As in the root window's check, zero means no battle is in progress, so the window stops.
    if (this._netComponent.CurrentBattleId == 0)
      this.Stop();
    else
    {
      this.UdpateArmyCounter();
      this.SetScrollToCurrent();
    }
  }

  private void SetScrollToCurrent()
  {
    var scrollRect = Utils.FindComponent<MyScrollRect>(this.gameObject, "ScrollRect");
    if (scrollRect != null)
    {
      // _elements is indexed by CurrentBattleId, so the id must be below the number of panels that
      // Init created for this level.
      var cur = this._elements[this._netComponent.CurrentBattleId];
      scrollRect.CustomSetPosition(cur.gameObject);
    }
  }

  private List<BattleSequenceWindowElement> _elements = new List<BattleSequenceWindowElement>(); 
  private BattleSequenceWindowElement CreatePanel(int level, int id)
  {
    var element = GameObject.Instantiate(this._queueElementPrefab);
    element.SetActive(true);
    element.transform.SetParent(this._queueParent, false);
    element.transform.localPosition = Vector3.zero;

    var elementBehaviour = element.AddComponent<BattleSequenceWindowElement>();
    elementBehaviour.Init(this._netComponent, level, id);
    // Panels are added for ids 0, 1, 2 and so on, so each panel's list index equals its battle id.
    this._elements.Add(elementBehaviour); 
    return elementBehaviour;
  }

  //@window
  protected override void OnInitialize()
  {
    base.OnInitialize();

    this._queueParent = this.transform.FindRec("Queue");
    this._queueElementPrefab = this._queueParent.FindRec("Prefab").gameObject;
    this._queueElementPrefab.SetActive(false);

    // The exit request is sent and the window stops at once, without waiting for a reply.
    Utils.ApplyClickAction(this.gameObject, "RetrieveArmyButton", () =>
    {
      var req = new ExitFromBattleRequest()
      {
        Id = this._netComponent.NetObject.NetId,
      };
      GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(req);
      this.Stop();
    });
    var restoreArmy = Utils.ApplyClickAction(this.gameObject, "RestoreArmyButton", () =>
    {
      // The restore goes ahead only through the money check for RestoreArmyPrice, and the bar is
      // refreshed right after the request is sent.
      NotEnoughMoneyWindow.ShowIfNeed(Balance.CommonBalance.RestoreArmyPrice, () =>
      {
        var req = new RestoreArmyRequest()
        {
          Id = this._netComponent.NetObject.NetId,
        };
        GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(req);
        this.UdpateArmyCounter();
      });
    });
  }

  private void UdpateArmyCounter()
  {
    int initialArmyCount = 0;
    int storedArmyCount = 0;
    if (this._netComponent.InitialArmy != null)
    {
      initialArmyCount = ArmyHelper.GetAvailableUnitsForBattle(this._netComponent.InitialArmy);
    }
    else
    {
      // With no initial army the count is set to 1, which keeps the divisor below nonzero.
      initialArmyCount = 1;
    }

    if (this._netComponent.StoredArmy != null)
    {
      storedArmyCount = ArmyHelper.GetAvailableUnitsForBattle(this._netComponent.StoredArmy);
        Utils.SetInteractable(this.gameObject, "RetrieveArmyButton", true);
    }
    else
    {
      // With no stored army, the stored count equals the initial count: the bar is full, Retrieve
      // is disabled and, below, Restore is disabled too.
      storedArmyCount = initialArmyCount;
      Utils.SetInteractable(this.gameObject, "RetrieveArmyButton", false);
    }
    // For example, 10 initial units and 4 stored units give 0.4; an initial count of 0 gives 0
    // instead of dividing.
    Utils.SetProgress(this.gameObject, "Progress", initialArmyCount > 0 ? (float)storedArmyCount / (float)initialArmyCount : 0f);

    // Restore is enabled whenever the stored count differs from the initial count.
    Utils.SetInteractable(this.gameObject, "RestoreArmyButton", storedArmyCount != initialArmyCount);
  }

  private Transform _queueParent;
  private GameObject _queueElementPrefab;
  private BattleSequenceComponent _netComponent;
}
