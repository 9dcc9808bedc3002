/*
 * Base class for everything stored or traded as an item.
 */
using System;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Game
{
    public class Item
    {
        /// <summary>
        /// Routes through object.Equals, which handles nulls and then calls the virtual Equals, so
        /// subclasses define item equality by overriding Equals.
        /// </summary>
        public static bool operator ==(Item left, Item right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(Item left, Item right)
        {
            return !object.Equals(left, right);
        }

        public virtual String GetIcon()
        {
            return ToString();
        }

        public virtual String GetName()
        {
            return ToString();
        }

        /// <summary>
        /// By default an item has no price (null) and takes zero time to buy.
        /// </summary>
        public virtual ItemStorage GetBuyPrice()
        {
            return null;
        }

        public virtual Time GetBuyTime()
        {
            return NetworkFramework.Time.FromSeconds(0);
        }
    }
}
