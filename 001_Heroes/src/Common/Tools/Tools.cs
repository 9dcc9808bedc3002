using System;
using System.Collections.Generic;

namespace Heroes.Common.Tools
{
	public static class Tools
	{
		/// <summary>
		/// Makes dest a copy of src item by item: dest is created or resized to src's count, new
		/// items come from create, surplus items are dropped, and load copies each src item into the
		/// dest item at the same index. Items already in dest are reused.
		/// </summary>
		public static void Sync<T>(ref List<T> dest, List<T> src, Func<T> create, Action<T, T> load)
		{
			if (dest == null)
			{
				dest = new List<T>(src.Count);
			}
			if (dest.Count > src.Count)
			{
				dest.RemoveRange(src.Count, dest.Count - src.Count);
			}
			while (dest.Count < src.Count)
			{
				dest.Add(create());
			}
			for (int i = 0; i < src.Count; i++)
			{
				load(dest[i], src[i]);
			}
		}
	}
}
