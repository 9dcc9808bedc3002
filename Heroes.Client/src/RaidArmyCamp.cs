/*
 * A Fort whose army lives in a RaidArmyComponent, with "hire" as its boost text.
 */
using UnityEngine;

using Heroes.Common.NetworkFramework;
using Heroes.Common.Game.Map;
using Heroes.Common.Game;
using Heroes.Common.Operations;

[ExecuteInEditMode] 
public class RaidArmyCamp : Fort
{
    protected override IArmy InitArmyNetComponent()
    {
        return _mapObject.RequireNetComponent<RaidArmyComponent>();
    }

    protected override string GetBoostText()
    {
        return "hire";
    }
}
