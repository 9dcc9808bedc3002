/*
 * A skill definition loaded from JSON: its type, per-level prices and effects, maximum level and
 * the edids of the skills it unlocks. The hero keeps the level and the skill points, and these
 * methods read them to price, check and apply level changes. After loading, Link turns the edid
 * links into parent and child references. A skill with parents can only be leveled once some
 * parent has a level above 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Heroes.Common.Game;
using Heroes.Common.Game.Hero;
using Newtonsoft.Json;

namespace Heroes.Common.Balance.Skills
{
    public class Skill : IGenericBalanceData
    {
        /// <summary>
        /// Filled by Link, not from JSON: children are the skills named in this skill's Links, and
        /// parents are the skills that name this one.
        /// </summary>
        private List<Skill> _children = new List<Skill>();
        private List<Skill> _parents = new List<Skill>();

        [JsonProperty("id")]
        private int _id;

        [JsonProperty("edid")]
        public string Edid { get; set; }

        [JsonProperty("disabled")]
        public bool Disabled{ get; set; }

        [JsonProperty("skillType")]
        public SkillType SkillType { get; set; }

        [JsonProperty("links")]
        public List<string> Links { get; set; }

        [JsonProperty("prices")]
        public List<int> Prices { get; set; }

        [JsonProperty("effects")]
        public List<object> Effects { get; set; }

        [JsonProperty("maxLevel")]
        public int MaxLevel { get; set; }

        public int GetSkillLevel(Heroes.Common.Game.Hero.Hero hero)
        {
            return hero.GetSkillLevel(this);
        }

        public int GetLevelUpPrice(Heroes.Common.Game.Hero.Hero hero)
        {
            if (this.SkillType != SkillType.Secondary)
            {
                return 1;
            }

            int currentLevel = hero.GetSkillLevel(this);
            return this.GetLevelUpPrice(currentLevel);
        }

        public int GetLevelUpPrice(int currentLevel)
        {
            if (this.SkillType != SkillType.Secondary)
            {
                return 1;
            }

            // Prices is indexed by the target level, e.g. with Prices [0, 5, 10] level 0 costs 5,
            // level 1 costs 10 and level 2 returns int.MaxValue, which no smaller point balance
            // can meet. Non-secondary skills always cost 1.
            if (currentLevel + 1 < Prices.Count)
            {
                return Prices[currentLevel + 1];
            }

            return int.MaxValue;
        }

        /// <summary>
        /// Effects are indexed directly by skill level, so level 0 reads Effects[0]; a level past
        /// the end of the list or a null entry gives default(T).
        /// </summary>
        public T GetEffect<T>(int skillLevel)
        {
            if (skillLevel >= this.Effects.Count)
            {
                return default(T);
            }

            var effect = Effects[skillLevel];
            if (effect != null)
            {
                // in json effects are always double (we don't expect anything smarter than double in json) so we need to handle situation when we expect int, short, etc
                return (T)Convert.ChangeType(effect, typeof(T));
            }

            return default(T);
        }

        public T GetEffect<T>(Heroes.Common.Game.Hero.Hero hero)
        {
            return this.GetEffect<T>(hero.GetSkillLevel(this));
        }

        public bool IsEnoughSkillPointsToLevelUp(Heroes.Common.Game.Hero.Hero hero)
        {
            if (this.GetLevelUpPrice(hero) > hero.GetSkillPoints(this.SkillType))
            {
                return false;
            }

            return true;
        }

        public bool CanBeLeveledUp(Heroes.Common.Game.Hero.Hero hero)
        {
            // Checks only the level cap and the parents; whether the hero has enough points is
            // checked by IsEnoughSkillPointsToLevelUp.
            if (this.GetSkillLevel(hero) >= this.MaxLevel)
            {
                return false;
            }

            if (_parents.Count > 0)
            {
                bool foundParent = false;
                foreach (var parent in _parents)
                {
                    if (parent.GetSkillLevel(hero) > 0)
                    {
                        foundParent = true;
                        break;
                    }
                }

                if (foundParent == false)
                {
                    return false;
                }
            }

            return true;
        }

        public void DoLevelUp(Heroes.Common.Game.Hero.Hero hero)
        {
            // The price is read before the level rises, so it is the cost at the current level.
            hero.AddSkillPoints(this.SkillType, -this.GetLevelUpPrice(hero));
            hero.SetSkillLevel(this, hero.GetSkillLevel(this) + 1);
        }

        public void DoLevelDown(Heroes.Common.Game.Hero.Hero hero)
        {
            // Lowering the level first makes the refund equal to the cost of the last level-up,
            // e.g. going from level 2 to 1 refunds the price at level 1, which is Prices[2] for a
            // secondary skill.
            hero.SetSkillLevel(this, hero.GetSkillLevel(this) - 1);
            hero.AddSkillPoints(this.SkillType, this.GetLevelUpPrice(hero));
        }

        /// <summary>
        /// Each skill named in Links gains this skill as a parent. A skill named by several skills
        /// has several parents and needs only one of them leveled.
        /// </summary>
        public void Link(SkillManager skills)
        {
            foreach (var link in this.Links)
            {
                var skill = skills.GetData(link);
                {
                    skill._parents.Add(this);
                    this._children.Add(skill);
                }
            }
        }

        public string GetEdid()
        {
            return Edid;
        }

        public int GetId()
        {
            return _id;
        }

        public void SetId(int id)
        {
            _id = id;
        }

        public void SetEdid(string edid)
        {
            this.Edid = edid;
        }

        public void FillSampleData()
        {
            Edid = "test";

            Links = new List<string>();
        }
    }
}
