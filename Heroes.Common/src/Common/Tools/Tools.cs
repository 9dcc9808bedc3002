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

		/// <summary>
		/// True when the client version is at least the minimum, compared number by number
		/// ("1.10.2" is above "1.9"; a missing number counts as 0). An empty minimum accepts any
		/// client; a part that is not a number compares as 0.
		/// </summary>
		public static bool IsClientVersionAcceptable(string clientVersion, string minVersion)
		{
			if (string.IsNullOrEmpty(minVersion))
			{
				return true;
			}
			string[] client = (clientVersion ?? string.Empty).Split('.');
			string[] min = minVersion.Split('.');
			for (int i = 0; i < Math.Max(client.Length, min.Length); i++)
			{
				int c = 0, m = 0;
				if (i < client.Length)
				{
					int.TryParse(client[i], out c);
				}
				if (i < min.Length)
				{
					int.TryParse(min[i], out m);
				}
				if (c != m)
				{
					return c > m;
				}
			}
			return true;
		}
	}
}
