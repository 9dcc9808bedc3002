// Stand-in for Poly2Tri: FixedArray3, three items (a triangle's corners).
using System.Collections;
using System.Collections.Generic;

namespace Poly2Tri
{
    public struct FixedArray3<T> : IEnumerable<T>
    {
        private readonly T[] _items;

        internal FixedArray3(T item0, T item1, T item2)
        {
            _items = new[] { item0, item1, item2 };
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
