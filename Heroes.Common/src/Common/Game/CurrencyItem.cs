/*
 * Currency items distinguished only by their Type value. Gold, Premium and Rating are shared
 * instances, and Equals compares the type, so a deserialized currency matches them. The static
 * helpers convert resources and time into premium currency through balance economics.
 */
using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Game
{
    public class CurrencyItem : Item
    {
        public enum Type
        {
            Invalid,
            Premium,
            Gold,
            Rating,
        }

        [JsonProperty("type")]
        private Type _type;
		
        public static CurrencyItem Gold = new CurrencyItem(Type.Gold);
        public static CurrencyItem Premium = new CurrencyItem(Type.Premium);
        public static CurrencyItem Rating = new CurrencyItem(Type.Rating);

        public CurrencyItem()
        {
        }

        private CurrencyItem(Type type)
        {
            _type = type;
        }

        public override string ToString()
        {
            return _type.ToString();
        }

        public override int GetHashCode()
        {
            return (int)_type ^ GetType().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as CurrencyItem;
            return other != null && other._type == _type;
        }

        /// <summary>
        /// Only gold converts, so any other item, including the other currencies, is worth 0
        /// premium.
        /// </summary>
        public static int ResourcesToPremium(Item itemType, int count)
        {
            if (itemType.Equals(Gold))
                return Balance.Balance.CommonBalance.Economics.ConvertResourcesToPremium(count);
            return 0;
        }

        /// <summary>
        /// Sums the premium value of every stack in the storage, with non-gold entries adding
        /// nothing.
        /// </summary>
        public static int ResourcesToPremium(ItemStorage storage)
        {
            int result = 0;
            foreach (var item in storage.Items)
            {
                result += ResourcesToPremium(item.Key, item.Value);
            }
            return result;
        }

        public static int TimeToPremium(Time time)
        {
            return Balance.Balance.CommonBalance.Economics.ConvertTimeToPremium(time);
        }
    }
}
