/*
 * Holds the balance values for one unit type, read from JSON: build and upgrade costs, combat
 * stats, energy, targeting rules and skills. SkillEffect and UnitSkill read it through a unit's
 * BalanceData. After Newtonsoft deserialization, OnDeserialized gives each UnitSkill a back
 * reference to this object. Each UnitSkill in turn links its own effects, so once loading finishes
 * every skill and effect can reach its owner.
 */
using System;
using System.Linq;
using Heroes.Common.Game;
using Heroes.Common.Balance.Skills;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
    public class UnitBalanceData : IGenericBalanceDataWithLevel
    {
        [JsonProperty("edid")]
        public string Edid { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("disabled")]
        public bool Disabled { get; set;}
        
        /// <summary>
        /// Type and Level are not read from JSON, so they stay null and zero unless set after
        /// loading.
        /// </summary>
        [JsonIgnore]
        public string Type { get; set; }

        [JsonIgnore]
        public int Level { get; set; }

        [JsonProperty("damageAnim")]
        public string DamageAnim { get; set; }

        [JsonProperty("damageSound")]
        public string DamageSound { get; set; }

        [JsonProperty("buildTime")]
        public Time BuildTime { get; set; }

        [JsonProperty("buildPrice")]
        public ItemStorage BuildPrice { get; set; }

        [JsonProperty("upgradeTime")]
        public Time UpgradeTime { get; set; }

        [JsonProperty("upgradePrice")]
        public ItemStorage UpgradePrice { get; set; }

        [JsonProperty("upgradeExp")]
        public int UpgradeExp { get; set; }

        /// <summary>
        /// Derived from UnitType: units take small slots, weapons big ones, and spells and
        /// fortifications their own kinds; any other value maps to Unknown.
        /// </summary>
        public ArmySlotType SlotType
        {
            get
            {
                switch (UnitType)
                {
                    case UnitType.Unit: return ArmySlotType.Small;
                    case UnitType.Weapon: return ArmySlotType.Big;
                    case UnitType.Spell: return ArmySlotType.Spell;
                    case UnitType.Fortification: return ArmySlotType.Fortification;
                    default: return ArmySlotType.Unknown;
                }
            }
        }

        [JsonProperty("unitType")]
        public UnitType UnitType { get; set; }

        [JsonProperty("magicSchool")]
        public MagicSchool MagicSchool { get; set; }

        /// <summary>
        /// Not read from JSON; SkillEffect and UnitSkill read it only when MagicSchool is not None
        /// and a hero is present.
        /// </summary>
        [JsonIgnore]
        public Skill MagicSchoolHeroSkill { get; set; }

        [JsonProperty("magicSchoolLevel")]
        public int MagicSchoolLevel { get; set; }

        [JsonProperty("attackType")]
        public AttackType AttackType { get; set; }

        /// <summary>
        /// An empty AllowedTargets list lets the unit target anything; see IsTargetAllowed.
        /// </summary>
        [JsonProperty("allowedTargets")]
        public UnitPriorityGroup[] AllowedTargets { get; set; }

        [JsonProperty("priorityTargets")]
        public UnitPriorityGroup[] PriorityTargets { get; set; }

        [JsonProperty("stats")]
        public UnitStats Stats { get; set; }

        [JsonProperty("hp")]
        public int Hp { get; set; }

        [JsonProperty("cooldownAtStart")]
        public int CooldownAtStart { get; set; }

        [JsonProperty("size")]
        public int Size { get; set; }

        [JsonProperty("loot")]
        public int Loot { get; set; }

        [JsonProperty("energyAtStart")]
        public int EnergyAtStart { get; set; }

        [JsonProperty("energyCapacity")]
        public int EnergyCapacity { get; set; }

        [JsonProperty("energyRestorePerTurn")]
        public int EnergyRestorePerTurn { get; set; }

        [JsonProperty("skills")]
        public UnitSkill[] Skills { get; set; }

        [JsonProperty("doubleStrike")]
        public bool DoubleStrike { get; set; }

        [JsonProperty("targetsCount")]
        public int TargetsCount { get; set; }

        [JsonProperty("damageAbsorberAuraPercent")]
        public decimal DamageAbsorberAuraPercent { get; set; }

        [JsonProperty("damageAbsorberAuraMaxDamage")]
        public int DamageAbsorberAuraMaxDamage { get; set; }

        [JsonProperty("splashDamageAmount")]
        public decimal SplashDamageAmount { get; set; }

        [JsonProperty("splashDamageType")]
        public SplashDamageType SplashDamageType { get; set; }

        [JsonProperty("ranging")]
        public bool Ranging { get; set; }

        [JsonProperty("hero_defence_skill")]
        public string HeroDefenceSkill { get; set; }

        [JsonProperty("hero_attack_skill")]
        public string HeroAttackSkill { get; set; }

        [JsonProperty("estimatedPower")]
        public int EstimatedPower { get; set; }

        [JsonProperty("battleExp")]
        public int BattleExp { get; set; }

        /// <summary>
        /// These defaults keep the arrays non-null, so loops over skills and targets work when the
        /// JSON leaves them out, and a unit hits one target unless TargetsCount says otherwise.
        /// </summary>
        public UnitBalanceData()
        {
            TargetsCount = 1;
            Stats = new UnitStats();
            Skills = new UnitSkill[0];
            AllowedTargets = new UnitPriorityGroup[0];
            PriorityTargets = new UnitPriorityGroup[0];
        }

        /// <summary>
        /// Spells have no primary attack; every other unit type does.
        /// </summary>
        [JsonIgnore]
        public bool PrimaryAttackEnabled
        {
            get
            {
                return (UnitType != UnitType.Spell);
            }
        }

        /// <summary>
        /// When the list has entries, a target passes if any entry matches its UnitType or any
        /// entry matches its Type string; an entry with UnitType Weapon allows every weapon.
        /// </summary>
        public bool IsTargetAllowed(UnitBalanceData target)
        {
            if (AllowedTargets.Length == 0)
            {
                return true;
            }

            return AllowedTargets.Where(x => x.UnitType == target.UnitType).Count() > 0 ||
                AllowedTargets.Where(x => x.Type == target.Type).Count() > 0;
        }

        public string GetEdid()
        {
            return Edid;
        }

        public int GetId()
        {
            return Id;
        }

        public void SetId(int id)
        {
            Id = id;
        }

        public void SetEdid(string edid)
        {
            Edid = edid;
        }

        /// <summary>
        /// Sample values only: an edid, a build price of 5 gold and a 10 second build time.
        /// </summary>
        public void FillSampleData()
        {
            Edid = "unit_1";

            BuildPrice = new ItemStorage();
            BuildPrice.Add(CurrencyItem.Gold, 5);
            BuildTime = Time.FromSeconds(10);
        }

        /// <summary>
        /// Runs after Newtonsoft fills the object and gives each skill a back reference to this
        /// unit; without it UnitSkill.Unit stays null.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        public void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            foreach (var x in this.Skills)
            {
                x.Initialize(this);
            }
        }
    }
}
