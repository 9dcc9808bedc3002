using System;
using System.Collections.Generic;
using Priority_Queue;

namespace Heroes.Common.Tools
{
	/// <summary>
	/// Smallest item first; items that compare equal come out in the order they went in.
	/// </summary>
	public class PriorityQueue<T> where T : IComparable<T>
	{
		private readonly SimplePriorityQueue<T, T> _queue = new SimplePriorityQueue<T, T>();

		public int Count
		{
			get { return _queue.Count; }
		}

		public void Enqueue(T item)
		{
			_queue.Enqueue(item, item);
		}

		public T Peek()
		{
			return _queue.First;
		}

		public T Dequeue()
		{
			return _queue.Dequeue();
		}

		public int RemoveAll(Predicate<T> match)
		{
			var found = new List<T>();
			foreach (T item in _queue)
			{
				if (match(item))
					found.Add(item);
			}
			foreach (T item in found)
				_queue.Remove(item);
			return found.Count;
		}
	}
}
