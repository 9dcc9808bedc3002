/*
 * Draws one level entry of the root window's list and keeps it current. Init subscribes the entry
 * to BattleSequenceChanged and draws it once at once. A change reported for level n redraws the
 * entries for levels n and n+1; for example, a change for level 2 redraws entries 2 and 3. Each
 * redraw sums the net reward of the level's battles, lights one star per completed battle, and
 * enables Open only for levels at or below CurrentLevel.
 */
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using UnityEngine;

public class BattleSequenceRootWindowElement : MonoBehaviour
{
    public void Init(BattleSequenceRootWindow wnd, int level)
    {

        this._wnd = wnd;
        this._level = level;

        this._wnd.NetComponent.BattleSequenceChanged += NetComponent_BattleSequenceChanged;
        // Passing its own level gets past the filter below, so this draws the starting state.
        NetComponent_BattleSequenceChanged(_level);
    }

    private void NetComponent_BattleSequenceChanged(int lvl)
    {
        if (this._level == lvl || this._level == lvl + 1)
        {

            int completed = 0;
            ItemStorage loot = new ItemStorage();
            int total = this._wnd.NetComponent.GetTotalBattles(this._level);
            for (int i = 0; i < total; i++)
            {
              var b = this._wnd.NetComponent.GetBattle(this._level, i);
              BattleSequenceState state = this._wnd.NetComponent.GetBattleState(this._level, i);

              if (state.IsCompleted) completed++;

              // For each battle the reward is added and the stolen part subtracted, so loot holds
              // the net reward still on offer across the level.
              loot.Add(b.Reward);
              loot.Subtract(state.RewardStolen);
            }
            Utils.InstantiateFromPrefab(this.gameObject, "Reward", "RewardPrefab", loot);
            // There is one star per battle; with 5 battles and 2 completed, only stars 0 and 1
            // show Active.
            Utils.InstantiateFromPrefab(this.gameObject, "Stars", "StarPrefab", total, (i, obj) =>
            {
                Utils.SetVisible(obj, "Active", i < completed);
            });

            // The title key uses the one-based level, so level 0 reads the key ending "_battle_1".
            Utils.SetText(this.gameObject, "Title", GameEngine.Localization.GetTextForce(this._wnd.NetComponent.NetObject.GetComponent<TypeLevelComponent>().BalanceData.Type + "_battle_" + (_level + 1).ToString()));

            if (this._level > this._wnd.NetComponent.CurrentLevel)
            {
                Utils.SetInteractable(this.gameObject, "Open", false);
            }
            else
            {
                Utils.SetInteractable(this.gameObject, "Open", true);
            }


            // The click action is applied again on every redraw; the Open button is disabled for
            // levels above CurrentLevel.
            Utils.ApplyClickAction(this.gameObject, "Open", () =>
            {
                this._wnd.OpenLevelWindow(this._level);
            });
        }

    }
    private BattleSequenceRootWindow _wnd;
    private int _level;


    private void Update()
    {
    }
}
