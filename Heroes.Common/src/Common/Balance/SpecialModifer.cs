/*
 * Lists special ability modifiers, numbered from Nothing = 0 in declaration order because no
 * values are given.
 */
namespace Heroes.Common.Balance
{
    /// <summary>
	/// special ability modifier
    /// </summary>
    public enum SpecialModifer {Nothing, DamageToMax, DamageToMin, FireShield, Antimagic, Dispel, Heal, Resurrection, MagicDamage, Blind, Shield,
        /// <summary>
        /// The sequence continues, so ChangeHp is 11.
        /// </summary>
        ChangeHp, DamageBoost, Rage, MagicShield, PeasantAttack, SpringaldAttack, BlockKnightSplash, PikemanPreventiveStrike, DragonslayerPreventiveStrike,
        /// <summary>
        /// The last member, CounterstrikeProtection, is 23.
        /// </summary>
        DragonslayerSplashAttack, Invisibility, IgnoreDamageAbsorber, CounterstrikeProtection }
}
