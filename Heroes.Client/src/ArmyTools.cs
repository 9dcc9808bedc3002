/*
 * Declares ArmyTools, a class with no members.
 */
using UnityEngine;
using UnityEngine.UI;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.Game.Battle;
using Heroes.Common.Balance;
using Heroes.Common;


public class ArmyTools
{
}
