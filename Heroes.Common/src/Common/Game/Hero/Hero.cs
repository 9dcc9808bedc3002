/*
 * Holds a hero's level, experience, unspent skill points per skill type and skill levels by skill
 * id, all serialized with Json.NET. Experience and levels are looked up in the "default" hero
 * level table; gaining levels grants skill points, and ResetSkills refunds points spent above the
 * default levels. Changes raise WeakEvent-based events that are created only when the first
 * handler subscribes. Clone copies the data but not any event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using Heroes.Common;
using Heroes.Common.Balance.Skills;
using Newtonsoft.Json;
using Heroes.Common.Balance;



namespace Heroes.Common.Game.Hero
{
    public class Hero
    {
        [JsonProperty("level")]
        private int _level;

        [JsonProperty("exp")]
        private int _exp;

        /// <summary>
        /// Indexed by the integer value of SkillType, so it relies on SkillType values running from
        /// 0 up to its count minus one.
        /// </summary>
        [JsonProperty("skillPoints")]
        private int[] _skillPoints; // (SkillType, Points)

        /// <summary>
        /// Marked JsonArray so Json.NET writes the skill dictionary as an array of key/value
        /// entries instead of a JSON object.
        /// </summary>
        [JsonArray]
        private class MyDict : Dictionary<int, int> { }

        /// <summary>
        /// Skill id to level; a skill missing from the map has level 0.
        /// </summary>
        [JsonProperty("skills")]
        private MyDict _skills;

        public Hero()
        {
            Reset();
        }

        /// <summary>
        /// Puts the hero back to level 1 with that level's exp, empty skill points and no skills;
        /// this also runs in the constructor.
        /// </summary>
        public void Reset()
        {
            _level = 1;
            // Exp starts at the level 1 value from the table, not at zero, so GetByExp maps a
            // fresh hero back to level 1.
            _exp = Balance.Balance.HeroLevels.GetData("default").GetByLevel(_level).Exp; // set exp of level 1
            _skillPoints = new int[Enum.GetValues(typeof(SkillType)).Length];
            _skills = new MyDict();
        }

        public void SetupDefaultSkills()
        {
            foreach (var info in Balance.Balance.CommonBalance.DefaultHeroSkills)
            {
                SetSkillLevel(Balance.Balance.SkillBalance.GetData(info.Key), info.Value);
            }
        }

        /// <summary>
        /// The array and dictionary are copied into new objects so changes to the clone don't
        /// affect this hero; event fields stay null on the clone.
        /// </summary>
        public Hero Clone()
        {
            var clone = new Hero();
            clone._level = _level;
            clone._exp = _exp;
            clone._skillPoints = (int[])_skillPoints.Clone();
            clone._skills = new MyDict();
            foreach (var skillLevel in _skills)
            {
                clone._skills.Add(skillLevel.Key, skillLevel.Value);
            }
            return clone;
        }

        public int Level { get { return _level; } }

        public int Exp { get { return _exp; } }

        public int GetSkillPoints(SkillType skillType)
        {
            return _skillPoints[(int)skillType];
        }

        #region New level event
        /// <summary>
        /// Created on first subscribe, so raising code checks for null first.
        /// </summary>
        private WeakEvent<Hero> _newLevelEvent;
        public event WeakEvent<Hero>.EventDelegate NewLevelEvent
        {
            add
            {
                if (_newLevelEvent == null)
                {
                    _newLevelEvent = new WeakEvent<Hero>();
                }
                _newLevelEvent.Add(value);
            }
            remove
            {
                _newLevelEvent.Remove(value);
            }
        }
        #endregion

        #region Exp changed event
        private WeakEvent<Hero> _expChangedEvent;
        public event WeakEvent<Hero>.EventDelegate ExpChangedEvent
        {
            add
            {
                if (_expChangedEvent == null)
                {
                    _expChangedEvent = new WeakEvent<Hero>();
                }
                _expChangedEvent.Add(value);
            }
            remove
            {
                _expChangedEvent.Remove(value);
            }
        }

        /// <summary>
        /// Adds exp, which may be negative, and recomputes the level from the table. The level only
        /// ever rises here: if the new exp maps to the same or a lower level, only the exp-changed
        /// event fires.
        /// </summary>
        public void AddExp(int exp)
        {
            if (exp == 0)
            {
                return;
            }
            _exp += exp;
            var newLevel = Balance.Balance.HeroLevels.GetData("default").GetByExp(_exp);
            if (_level < newLevel.Level)
            {
                // Each level gained gives one point to the SkillType at index 0 and one to
                // Passive: going from level 2 to 4 adds 2 to each.
                _skillPoints[0] += newLevel.Level - _level;
                _skillPoints[(int)SkillType.Passive] += newLevel.Level - _level;
                _level = newLevel.Level;
                // The exp event fires before the new-level event, so new-level handlers see the
                // updated exp and level.
                if(_expChangedEvent != null)
                    _expChangedEvent.Raise(this);
                if (_newLevelEvent != null)
                    _newLevelEvent.Raise(this);
            }
            else
            {
                if (_expChangedEvent != null)
                    _expChangedEvent.Raise(this);
            }
        }

        /// <summary>
        /// Sets exp and level directly with no table lookup and no skill points, then raises both
        /// events whether or not anything changed.
        /// </summary>
        public void AnalyzerSetExpAndLevel(int exp, int level)
        {
            _exp = exp;
            _level = level;
            if (_expChangedEvent != null)
                _expChangedEvent.Raise(this);
            if (_newLevelEvent != null)
                _newLevelEvent.Raise(this);
        }

        #endregion

        #region Skills Points
        /// <summary>
        /// No lower bound is checked, so a negative value can take the count below zero.
        /// </summary>
        public void AddSkillPoints(SkillType skillType, int value)
        {
            _skillPoints[(int)skillType] += value;
        }
        #endregion

        #region Skills management & collection

        #region Event
        public event WeakEvent<Balance.Skills.Skill>.EventDelegate BeforeSkillLevelChangedEvent
        {
            add
            {
                if (_beforeSkillLevelChangedEvent == null)
                {
                    _beforeSkillLevelChangedEvent = new WeakEvent<Balance.Skills.Skill>();
                }
                _beforeSkillLevelChangedEvent.Add(value);
            }
            remove
            {
                _beforeSkillLevelChangedEvent.Remove(value);
            }
        }
        private WeakEvent<Balance.Skills.Skill> _beforeSkillLevelChangedEvent;

        public event WeakEvent<Balance.Skills.Skill>.EventDelegate AfterSkillLevelChangedEvent
        {
            add
            {
                if (_afterSkillLevelChangedEvent == null)
                {
                    _afterSkillLevelChangedEvent = new WeakEvent<Balance.Skills.Skill>();
                }
                _afterSkillLevelChangedEvent.Add(value);
            }
            remove
            {
                _afterSkillLevelChangedEvent.Remove(value);
            }
        }
        private WeakEvent<Balance.Skills.Skill> _afterSkillLevelChangedEvent;
        #endregion

        /// <summary>
        /// Looks up by the skill's id; unknown skills read as level 0.
        /// </summary>
        public int GetSkillLevel(Balance.Skills.Skill skill)
        {
            int state;
            if (_skills.TryGetValue(skill.GetId(), out state))
            {
                return state;
            }
            return 0;
        }

        public int GetSkillLevel(string skillName)
        {
            var skill = Balance.Balance.SkillBalance.GetData(skillName);
            return GetSkillLevel(skill);
        }

        /// <summary>
        /// The before event fires while the old level is still stored, and the after event once the
        /// new one is written; no range check is made on state.
        /// </summary>
        public void SetSkillLevel(Balance.Skills.Skill skill, int state)
        {
            if (_beforeSkillLevelChangedEvent != null)
            {
                _beforeSkillLevelChangedEvent.Raise(skill);
            }
            _skills[skill.GetId()] = state;
            if (_afterSkillLevelChangedEvent != null)
            {
                _afterSkillLevelChangedEvent.Raise(skill);
            }
        }

        /// <summary>
        /// Sets every skill in the balance to its default level, or 0 if it has none, and refunds
        /// the cost of each level above that into the skill's own SkillType pool.
        /// </summary>
        public void ResetSkills()
        {
            foreach (var skill in Balance.Balance.SkillBalance.Data)
            {
                int defaultSkillLevel;
                if (!Balance.Balance.CommonBalance.DefaultHeroSkills.TryGetValue(skill.Edid, out defaultSkillLevel))
                {
                    defaultSkillLevel = 0;
                }
                // Refunds the price of each level from the default up to the current level minus
                // one: default 1 and current 3 refund GetLevelUpPrice(1) + GetLevelUpPrice(2); a
                // level at or below the default refunds nothing.
                for (int i = defaultSkillLevel; i < GetSkillLevel(skill); i++)
                {
                    _skillPoints[(int)skill.SkillType] += skill.GetLevelUpPrice(i);
                }
                _skills[skill.GetId()] = defaultSkillLevel;
            }
        }
        #endregion

        #region Serialization
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
        }
        #endregion
    }
}
