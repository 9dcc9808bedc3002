/*
 * Decides whether an action on the battle board is legal, and throws when placing a unit breaks
 * the rules. Each Can… method runs a fixed series of early-exit tests on the source and
 * destination cells and returns false at the first one that fails. Attacks and skills share
 * ValidateBaseConditions, and melee attacks and empty-enemy skills share the column-blocking test
 * in CheckAttackType. Skill targeting sides are judged against the active player of the controller
 * given to the constructor. The Validate… methods throw BattleLogicException with a reason instead
 * of returning false.
 */
using System;
using MathLib;
using Heroes.Common.Balance;
using Heroes.Common.Operations;
using Heroes.Common.Game.QuestConditions.QuestMessages;
using Heroes.Common.Game.Battle;

namespace Heroes.Common.Game.Battle
{
  public class BattleGrid
  {
    /// <summary>
    /// Supplies the active player and player list that skill targeting and hold-turn checks rely
    /// on.
    /// </summary>
    private BattleController _controller;
    public BattleGrid (BattleController controller)
    {
      _controller = controller;
    }

    public void LoadFrom (BattleGrid grid)
    {

    }


    #region Validation logic

    /// <summary>
    /// An invisible destination can only be targeted by a cell of its own side; a visible one
    /// always passes.
    /// </summary>
    private bool ValidateBaseConditions (IBattleCell srcCell, IBattleCell destCell)
    {
      if (destCell.Invisible && (srcCell.PlayerLogic != destCell.PlayerLogic))
        return false;
      return true;
    }

    /// <summary>
    /// Needs a concrete BattleCell as the attacker and a living enemy unit as the target. The
    /// target must not be a spell, must be allowed by the attacker's balance data, and must pass
    /// the visibility rule. The attacker needs zero cooldown and a non-zero attack amount. A weapon
    /// cannot attack once its side has used weapons this turn.
    /// </summary>
    public bool CanAttack (IBattleCell srcCell, BattleCell destCell)
    {
      BattleCell sourceBattleCell = srcCell as BattleCell;
      if (sourceBattleCell == null)
        return false;

      if (destCell.PlayerLogic == sourceBattleCell.PlayerLogic)
        return false;

      if (destCell.Unit == null || destCell.Hp == 0)
        return false;

      if (sourceBattleCell.Unit == null || sourceBattleCell.Hp == 0)
        return false;

      if (destCell.Unit == null)
        return false;
      if (srcCell.Unit == null)
        return false;
      if (srcCell.Cooldown != 0)
        return false;
      if (destCell.Unit != null && destCell.Unit.BalanceData.UnitType == UnitType.Spell)
        return false;
      if (!srcCell.Unit.BalanceData.IsTargetAllowed (destCell.Unit.BalanceData))
        return false;
      if (srcCell.Unit.BalanceData.UnitType == UnitType.Weapon && srcCell.PlayerLogic.IsWeaponsUsedThisTurn)
        return false;
      if (!ValidateBaseConditions (srcCell, destCell))
        return false;

      if (sourceBattleCell.AttackAmount == 0)
        return false;

      // Any buff on the attacker whose skill carries the Blind modifier stops the attack.
      for (int i = 0; i < sourceBattleCell.Buffs.Count; i++)
      {
        if (sourceBattleCell.Buffs [i].Skill.HasSpecialModifier (SpecialModifer.Blind))
          return false;
      }

      return CheckAttackType (sourceBattleCell, destCell);
    }

    /// <summary>
    /// Ranged and flying attackers always pass. A melee attack is blocked by any living, visible
    /// cell in front of the target, that is, in the same column with a smaller y.
    /// </summary>
    private bool CheckAttackType (BattleCell srcCell, BattleCell destCell)
    {
      if (srcCell.Unit.BalanceData.AttackType == AttackType.Ranged || srcCell.Unit.BalanceData.AttackType == AttackType.Flying)
        return true;
      var destCell_coord = ArmySquad.GetCellCoord (destCell.CellId);
      // Walks from the cell just in front of the target toward y = 0, in the target's own army.
      // For a target at (2,3) it checks (2,2), (2,1) and (2,0), and stops at the first coordinate
      // with no cell.
      for (int i = destCell_coord.y - 1; i >= 0; i--)
      {
        var checkCell_coord = new Vector2di (destCell_coord.x, i);
        var checkCell = destCell.PlayerLogic.GetCell (ArmySquad.GetCellId (checkCell_coord));
        if (checkCell == null)
          break;
        if (checkCell.Hp > 0 && !checkCell.Invisible)
          return false;
      }
      return true;
    }

    /// <summary>
    /// Only spell units can cast. Their side must still have spells available and enough spell
    /// points to cover the spell's Size. A null skill always gives false.
    /// </summary>
    public bool CanCastSpell (IBattleCell srcCell, BattleCell destCell, UnitSkill skill)
    {
      if (srcCell.Unit.BalanceData.UnitType != UnitType.Spell)
        return false;
      if (srcCell.PlayerLogic.SpellsAvailable == 0)
        return false;

      if (srcCell.Unit.BalanceData.Size > srcCell.PlayerLogic.SpellPoints)
        return false;
      // Living fortifications cannot be targeted by spells; a dead fortification cell falls
      // through to the later checks.
      if (destCell.Hp > 0 && destCell.Unit.BalanceData.UnitType == UnitType.Fortification)
        return false;

      if (skill != null)
      {
        for (int i = 0; i < destCell.Buffs.Count; ++i)
        {
          var b = destCell.Buffs [i];
          // An Antimagic buff on the target blocks spells whose magic school level is at or below
          // the buff's filter. For example, a filter of 2 blocks spells of level 1 and 2 but not
          // 3.
          var s = b.Skill.GetSpecialModifier (SpecialModifer.Antimagic);
          if (s != null && s.MagicSchoolLevelFilter >= srcCell.Unit.BalanceData.MagicSchoolLevel)
            return false;
        }
        return CanUseSkillBase (srcCell, destCell, skill);
      }
      return false;
    }

    /// <summary>
    /// Refused once the controller's AbilityUsed flag is set, and always for spell units.
    /// Everything else is left to CanUseSkillBase.
    /// </summary>
    public bool CanUseUnitSkill (IBattleCell srcCell, BattleCell destCell, UnitSkill skill)
    {
      if (srcCell.PlayerLogic.BattleController.AbilityUsed)
        return false;
      if (srcCell.Unit.BalanceData.UnitType == UnitType.Spell)
        return false;
      return CanUseSkillBase (srcCell, destCell, skill);
    }

    /// <summary>
    /// Same as CanUseSkillBase except that automatic mode also accepts skills targeted
    /// NearMeBeforeWeapons.
    /// </summary>
    public bool CanUseAutomaticSkil (IBattleCell srcCell, BattleCell destCell, UnitSkill skill)
    {
      return CanUseSkillBase (srcCell, destCell, skill, true);
    }

    /// <summary>
    /// Shared skill rule set. It checks cost, then works out whether any effect gives a reason to
    /// target the destination, then checks which side the skill may be cast on. The flags hasSpawn,
    /// hasResurrect and dieable mark targets that may be dead or empty and so skip the usual
    /// living-unit checks.
    /// </summary>
    public bool CanUseSkillBase (IBattleCell srcCell, BattleCell destCell, UnitSkill skill, bool automatic = false)
    {
      if (!ValidateBaseConditions (srcCell, destCell))
        return false;
      if (srcCell.Unit == null)
        return false;
      if (srcCell.Cooldown != 0)
        return false;
      // The base energy price must be fully covered. An impact-multiplier price only needs some
      // energy left.
      if (skill.EnergyPriceBase > 0 && srcCell.Energy < skill.EnergyPriceBase)
        return false;
      if (skill.EnergyPriceFromImpactMultiplier > 0 && srcCell.Energy == 0)
        return false;
      if (destCell.Hp > 0 && destCell.Unit.BalanceData.UnitType == UnitType.Fortification)
        return false;
      bool hasSpawn = false;
      bool hasResurrect = false;
      bool dieable = false;
      bool canTarget;
      // Dead cells that still hold a unit qualify for resurrection only while the caster's
      // ResurrectUsedCount is zero.
      if (destCell.Hp == 0 && destCell.Unit != null)
      {
        for (int i = 0; i < skill.Effects.Length; i++)
        {
          var e = skill.Effects [i];
          if (e.SpecialModifer == SpecialModifer.Resurrection)
          {
            if (srcCell.ResurrectUsedCount > 0) 
              break;
            hasResurrect = true;
            break;
          }
        }
      }
      canTarget = false;
      // An empty or dead cell is a valid CastOnEmptyEnemies target when a BattleCell caster has a
      // clear melee path to it, or when the caster is some other IBattleCell. Such a target is
      // marked dieable and skips the cast filters.
      if (destCell.Hp == 0 && skill.Targets == Targets.CastOnEmptyEnemies)
      {
        if (!(srcCell is BattleCell) || CheckAttackType ((BattleCell)srcCell, destCell))
        {
          dieable = true;
          canTarget = true;
        }
      }
      if (destCell.Unit != null && !canTarget)
      {
        // Both cast filters are bit masks: the target's unit type and its attack type must each
        // share a bit with the skill's filter.
        if ((skill.UnitTypeCastFilter & destCell.Unit.BalanceData.UnitType) == 0 || (skill.AttackTypeCastFilter & destCell.Unit.BalanceData.AttackType) == 0)
          return false;
      }

      // canTarget is never reset inside this loop, so any single effect that applies is enough. An
      // effect that is not one of the special cases below always applies.
      for (int i = 0; i < skill.Effects.Length; i++)
      {
        var e = skill.Effects [i];
        if (e.SpecialModifer == SpecialModifer.Resurrection)
        {
          if (srcCell.ResurrectUsedCount == 0 && destCell.Hp == 0 && destCell.Unit != null)
          {
            hasResurrect = true;
            canTarget = true;
          }
        }
        else if (e.SpecialModifer == SpecialModifer.Heal)
        {
          if (destCell.Hp < destCell.OriginalHp)
            canTarget = true;
        }
        else if (e.SpecialModifer == SpecialModifer.Dispel)
        {
          for (int j = 0; j < destCell.Buffs.Count; ++j)
          {
            // Dispel applies when at least one buff on the target was cast by a unit of magic
            // school level at or below the effect's filter.
            if (destCell.Buffs [j].Caster.Unit.BalanceData.MagicSchoolLevel <= e.MagicSchoolLevelFilter)
            {
              canTarget = true;
              break;
            }
          }
        }
        else if (e.StatsModifier.Cooldown < 0)
        {
          // A cooldown-reducing effect needs a living target that currently has a cooldown, or
          // whose stats give it one.
          if (destCell.Hp > 0 && (destCell.Cooldown > 0 || destCell.CurrentStats.Cooldown > 0))
            canTarget = true;
        }
        else if (!string.IsNullOrEmpty (e.SpawnUnit))
        {
          // Spawning needs an empty or dead cell whose slot type matches the slot type in the
          // spawned unit's balance data.
          if (destCell.Hp == 0 && Balance.Balance.UnitsBalance.GetData (e.SpawnUnit).SlotType == destCell.SlotBalance.Type)
          {
            hasSpawn = true;
            canTarget = true;
          }
        }
        else
          canTarget = true;
      }
      if (!canTarget)
        return false;
      // Unless the target is a spawn, resurrect or dieable case, it must be a living, non-spell
      // unit that the caster's balance data allows.
      if (!hasSpawn && !hasResurrect && !dieable)
      {
        if (destCell.Unit == null)
          return false;
        if (destCell.Hp == 0)
          return false;
        if (destCell.Unit != null && destCell.Unit.BalanceData.UnitType == UnitType.Spell)
          return false;
        if (!srcCell.Unit.BalanceData.IsTargetAllowed (destCell.Unit.BalanceData))
          return false;
      }
      if (srcCell == destCell)
        return false;
      if (skill.Targets == Targets.CastOnAny)
        return true;
      // Allies and enemies are judged against the controller's active player, not against the
      // caster's own side. A dieable target is accepted on the enemy side whatever the Targets
      // value.
      if (_controller.ActivePlayer == destCell.PlayerLogic && skill.Targets == Targets.CastOnAllies)
        return true;
      if (_controller.ActivePlayer != destCell.PlayerLogic && (skill.Targets == Targets.CastOnEnemies || dieable))
        return true;
      if (automatic && skill.Targets == Targets.NearMeBeforeWeapons)
        return true;
      return false;
    }
    #endregion

    #region Battle logic
    /// <summary>
    /// Shorthand for CanHoldTurn(null), which works out on its own whether any moves are available.
    /// </summary>
    public bool CanHoldTurn()
    {
      return CanHoldTurn (null);
    }

    /// <summary>
    /// Holding is always allowed while no player has a positive TurnsToActivateHoldTurn. Otherwise
    /// it is forbidden when moves exist. A non-null argument says whether they exist. With null,
    /// the active player's living cells of type Unit are asked for available moves, and any one
    /// with at least one move forbids holding.
    /// </summary>
    public bool CanHoldTurn(bool? hasAvailableMoves)
    {
      if (_controller.Players.Find (x => x.TurnsToActivateHoldTurn > 0) != null)
      {
        if (hasAvailableMoves != null)
        {
          if (hasAvailableMoves.Value == true)
            return false;
        }
        else
        {
          foreach (var c in _controller.ActivePlayer.Cells)
          {
            if (c.Unit != null && c.Hp > 0 && c.Unit.BalanceData.UnitType == UnitType.Unit &&
              AvailableMovesHelper.GetAvailableMoves (AvailableMovesHelper.AiState.Create (_controller, null), c).Count > 0)
              return false;
          }
        }
      }
      return true;
    }
    #endregion

    /// <summary>
    /// Throws unless the slot types match and the side's free size covers the unit. For example,
    /// with max 10 and current 7, a unit of size 4 fails because 3 &lt; 4.
    /// </summary>
    public void ValidateSetUnitInCell (BattleCell destCell, Unit unit)
    {
      if (destCell.SlotBalance.Type != unit.BalanceData.SlotType)
        throw new BattleLogicException ("can't set unit with slot type mismatch");
      if (destCell.PlayerLogic.GetMaxArmySize () - destCell.PlayerLogic.GetCurArmySize () < unit.BalanceData.Size)
        throw new BattleLogicException ("not enough space to set unit");
    }

    /// <summary>
    /// Checks a support unit before it is placed: the cell must be empty, the slot type must match,
    /// and the side's donation wait must be zero. Both a total size limit and a per-unit count
    /// limit apply.
    /// </summary>
    public void ValidateUseDonatedUnit (BattleCell destCell, Unit unit)
    {
      if (destCell.Hp != 0)
        throw new BattleLogicException ("can't add unit to occupied cell");
      if (destCell.SlotBalance.Type != unit.BalanceData.SlotType)
        throw new BattleLogicException ("can't add unit with slot type mismatch");
      if (destCell.PlayerLogic.TurnsToAllowDonateUse > 0)
        throw new BattleLogicException ("already used donation");
      int maxSupportUnitsSize = destCell.PlayerLogic.BattleController.BattleType.GetAvailableSupportUnitsSize (destCell.PlayerLogic);
      // A limit of -1 means no size cap. With a limit of 6, 4 already used and a unit of size 3,
      // the total of 7 is over the limit and the call throws.
      if (maxSupportUnitsSize != -1 && destCell.PlayerLogic.ComputeDonateUsedSize () + unit.BalanceData.Size > maxSupportUnitsSize)
        throw new BattleLogicException ("not enough support space to use unit");
      int donatedUnitsCount;
      // A unit missing from AvailableSupportUnits leaves the count at 0, so any use of it throws.
      // A count of -1 means unlimited.
      destCell.PlayerLogic.Player.AvailableSupportUnits.TryGetValue (unit, out donatedUnitsCount);
      if (donatedUnitsCount != -1)
      {
        int donatedUsedUnitsCount;
        destCell.PlayerLogic.DonateUsed.TryGetValue (unit.BalanceData.Id, out donatedUsedUnitsCount);
        if (donatedUsedUnitsCount >= donatedUnitsCount)
          throw new BattleLogicException ("not enough support units");
      }
    }

  }
}
