/*
 * Holds an integer count per item and does inventory arithmetic on it: requirement checks,
 * in-place add, subtract and scaling, and clamping. All reads go through GetItemCount, which
 * treats a missing item as zero, and writes go through SetItemCount, which creates the entry if
 * needed. Mutating methods change this instance and return it so calls can be chained, so use
 * Clone first to keep the original. Subtraction does not clamp counts at zero; the limit methods
 * bound them separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Heroes.Common.Game
{
	public class ItemStorage : IEquatable<ItemStorage>
	{
		/// <summary>
		/// Serialized under "data"; MyDict's JsonArray attribute makes Json.NET write it as a JSON
		/// array rather than an object.
		/// </summary>
		[JsonProperty("data")]
		private MyDict _data;

		public ItemStorage()
		{
			_data = new MyDict();
		}

		public ItemStorage(Item item, Int32 count)
		{
			_data = new MyDict();
			Add(item, count);
		}

		private ItemStorage(MyDict dict)
		{
			_data = new MyDict(dict);
		}

		public ItemStorage Clone()
		{
			// The private constructor copies the entries into a new dictionary, so later changes
			// to the clone leave this storage untouched.
			var clone = new ItemStorage(_data);
			foreach (var kvp in _data)
			{
				clone.SetItemCount(kvp.Key, kvp.Value);
			}
			return clone;
		}

		public override Boolean Equals(object obj)
		{
			if (!(obj is ItemStorage)) return false;
			return Equals((ItemStorage)obj);
		}

		/// <summary>
		/// Equal when both hold the same number of entries and each of other's counts matches this
		/// one's; a key missing here reads as zero.
		/// </summary>
		public Boolean Equals(ItemStorage other)
		{
			if (Items.Count != other.Items.Count) return false;

			foreach (var kvp in other.Items)
			{
				if (kvp.Value != GetItemCount(kvp.Key))
					return false;
			}

			return true;
		}

        public Int32 GetItemCount(Item item)
        {
            // TryGetValue leaves value at 0 when the item is absent, so unknown items read as zero
            // without adding an entry.
            var value = 0;
            _data.TryGetValue(item, out value);
            return value;
        }

        public void SetItemCount(Item item, Int32 count)
        {
            _data[item] = count;
        }

        [JsonArray]
        class MyDict : Dictionary<Item, Int32>
        {
            public MyDict()
            {
            }

            public MyDict(MyDict dict) : base(dict)
            {
            }
        }

        public Boolean IsZero()
        {
            foreach (var kvp in _data)
            {
                if (kvp.Value != 0)
                    return false;
            }

            return true;
        }

        public Boolean IsEnough(ItemStorage items)
        {
            foreach (var kvp in items._data)
            {
                if (GetItemCount(kvp.Key) < kvp.Value)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Scales each requirement by nominator/denominator with integer division, which truncates:
        /// a requirement of 7 at 1/2 needs 3. A zero denominator throws DivideByZeroException.
        /// </summary>
        public Boolean IsEnough(ItemStorage items, Int32 nominator, Int32 denominator)
        {
            foreach (var kvp in items._data)
            {
                if (GetItemCount(kvp.Key) < kvp.Value * nominator / denominator)
                    return false;
            }

            return true;
        }

        public Boolean IsEnough(Item itemType, Int32 count)
        {
            if (GetItemCount(itemType) < count) return false;
            return true;
        }

        public ItemStorage Subtract(ItemStorage items)
        {
            foreach (var kvp in items._data)
            {
                Subtract(kvp.Key, kvp.Value);
            }

            return this;
        }

        public ItemStorage Subtract(ItemStorage items, Int32 nominator, Int32 denomitaor)
        {
            foreach (var kvp in items._data)
            {
                Subtract(kvp.Key, kvp.Value * nominator / denomitaor);
            }

            return this;
        }

        public ItemStorage Subtract(Item itemType, Int32 count)
        {
            // Subtraction adds the negated count, so results may go negative: 2 minus 5 leaves -3.
            Add(itemType, -count);
            return this;
        }

        public ItemStorage Add(ItemStorage items)
        {
            foreach (var kvp in items._data)
            {
                SetItemCount(kvp.Key, GetItemCount(kvp.Key) + kvp.Value);
            }
            return this;
        }

        public ItemStorage Add(Item itemType, Int32 count)
        {
            SetItemCount(itemType, GetItemCount(itemType) + count);
            return this;
        }

        public ItemStorage Add(ItemStorage items, Int32 nominator, Int32 denomitaor)
        {
            foreach (var kvp in items._data)
            {
                SetItemCount(kvp.Key, GetItemCount(kvp.Key) + kvp.Value * nominator / denomitaor);
            }
            return this;
        }

        public ItemStorage Multiply(Int32 value)
        {
            // ToList snapshots the entries so the dictionary is not written to while it is being
            // enumerated.
            foreach (var kvp in _data.ToList())
            {
                SetItemCount(kvp.Key, kvp.Value * value);
            }

            return this;
        }

        public ItemStorage Multiply(Decimal value)
        {
            foreach (var kvp in _data.ToList())
            {
                // The decimal product is truncated toward zero, so 5 × 0.5 gives 2; a product
                // outside the Int32 range throws OverflowException.
                SetItemCount(kvp.Key, (Int32)(kvp.Value*value));
            }

            return this;
        }

        /// <summary>
        /// Clamps only keys present in capacity; a capacity key missing here is added with min(0,
        /// capacity). Items without a capacity entry are left as they are.
        /// </summary>
        public void LimitToCapacity(ItemStorage capacity)
        {
            foreach (var kvp in capacity._data)
            {
                SetItemCount(kvp.Key, Math.Min(GetItemCount(kvp.Key), kvp.Value));
            }
        }

        /// <summary>
        /// Raises each existing count to at least value; items not yet stored are not added.
        /// </summary>
        public void LowerLimit(Int32 value)
        {
            // Keys are copied first because SetItemCount writes to the dictionary during the loop.
            var keys = new Item[_data.Keys.Count];
            _data.Keys.CopyTo(keys, 0);
            foreach (var key in keys)
            {
                SetItemCount(key, Math.Max(GetItemCount(key), value));
            }
        }

        public void UpperLimit(Int32 value)
        {
            var keys = new Item[_data.Keys.Count];
            _data.Keys.CopyTo(keys, 0);
            foreach (var key in keys)
            {
                SetItemCount(key, Math.Min(GetItemCount(key), value));
            }
        }

        public void UpperLimit(ItemStorage value)
        {
            foreach (var kvp in value.Items)
            {
                SetItemCount(kvp.Key, Math.Min(GetItemCount(kvp.Key), kvp.Value));
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so edits through it change this storage.
        /// </summary>
        public Dictionary<Item, Int32> Items { get { return _data; } }
    }
}
