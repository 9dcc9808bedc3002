/*
 * Draws one battle row in the level window and starts that battle. Init shows the battle's enemy
 * army in ReservePanel, subscribes to BattleSequenceChanged and draws the row once. Each redraw
 * sets an "n/total" title, the net reward and a single star lit when the battle is completed. It
 * then compares the row's id with CurrentBattleId: earlier battles show the completed text, the
 * current one an enabled Attack button, and later ones a visible but disabled Attack. Attack
 * checks the army and then sends StartBattleRequest for the level.
 */
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.Operations;
using UnityEngine;
using UnityEngine.UI;

public class BattleSequenceWindowElement : MonoBehaviour
{
    public void Init(BattleSequenceComponent netComponent, int level, int battleId)
    {
        this._netComponent = netComponent;
        this._level = level;
        this._battleId = battleId;

        // The battle's army is wrapped in an ArmySquad so the shared overview filler can display
        // it.
        ArmySquad squad = new ArmySquad(_netComponent.GetBattle(_level,_battleId).Army);
        MobAttackWindow.FillArmyOverview(this.transform.FindRec("ReservePanel").gameObject, squad);


        _netComponent.BattleSequenceChanged += _netComponent_BattleSequenceChanged;
        // The handler ignores its argument, so every change redraws every row, whatever its level.
        _netComponent_BattleSequenceChanged(level);
    }

    private void _netComponent_BattleSequenceChanged(int arg)
    {
        var battle = _netComponent.GetBattle(_level, _battleId);
        var state = _netComponent.GetBattleState(_level, _battleId);

        // For battle id 2 of 5, %value% becomes "3/5".
        Utils.SetText(this.gameObject, "Title", GameEngine.Localization.GetTextForce("battle_number").Replace("%value%", (this._battleId + 1).ToString() + "/" + this._netComponent.GetTotalBattles(this._level).ToString()));

        ItemStorage loot = new ItemStorage();
        loot.Add(battle.Reward);
        loot.Subtract(state.RewardStolen);

        Utils.InstantiateFromPrefab(this.gameObject, "Reward", "RewardPrefab", loot);

        // Each row shows exactly one star, lit when this battle's state is completed.
        Utils.InstantiateFromPrefab(this.gameObject, "Stars", "StarPrefab", 1, (i, obj) =>
        {
            Utils.SetVisible(obj, "Active", state.IsCompleted);
        });


        // With CurrentBattleId 2, rows 0 and 1 show completed, row 2 can attack, and rows 3 and up
        // show a disabled Attack.
        if (_battleId < _netComponent.CurrentBattleId)
        {
            Utils.SetVisible(this.gameObject, "CompletedText", true);
            Utils.SetVisible(this.gameObject, "Attack", false);
        }
        else
        if(_battleId == _netComponent.CurrentBattleId)
        {
            Utils.SetVisible(this.gameObject, "CompletedText", false);
            Utils.SetVisible(this.gameObject, "Attack", true);
            Utils.SetInteractable(this.gameObject, "Attack", true);
        }
        else
        {
            Utils.SetVisible(this.gameObject, "CompletedText", false);
            Utils.SetVisible(this.gameObject, "Attack", true);
            Utils.SetInteractable(this.gameObject, "Attack", false);
        }

        Utils.ApplyClickAction(this.gameObject, "Attack", () =>
        {
          // The player's raid army is used by default. When the sequence holds a stored army,
          // ReplacedArmyInterface keeps the raid army's limits but reports the stored squad as its
          // units.
          IArmy army = GameManager.NetworkConnection.PrivateProfile.GetArmyComponent<RaidArmyComponent>();
          if (this._netComponent.StoredArmy != null)
          {
            army = new ReplacedArmyInterface(GameManager.NetworkConnection.PrivateProfile.GetArmyComponent<RaidArmyComponent>(), this._netComponent.StoredArmy);
          }


          // The request is sent only from EnsureArmyNotEmpty's callback, and it carries the level
          // but no battle id.
          SquadWindow.EnsureArmyNotEmpty(army, () =>
          {
            var req = new StartBattleRequest()
            {
              Id = this._netComponent.NetObject.NetId,
              Level = this._level,
            };
            GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(req);
          });



        });
    }

    private BattleSequenceComponent _netComponent;
    private int _level;
    private int _battleId;
    private void Update()
    {
    }
}
