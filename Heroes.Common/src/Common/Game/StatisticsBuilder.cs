/*
 * Builds a statistics event from named parameters, starting with the event name under the key "e",
 * and renders it as key=value pairs separated by spaces.
 */
using System.Collections.Generic;
using System.Text;

namespace Heroes.Common.Game
{
	public class StatisticsBuilder
	{
		private Dictionary<string, object> _data = new Dictionary<string, object>();

		public StatisticsBuilder(string eventName)
		{
			Append("e", eventName);
		}

		public StatisticsBuilder Append(string paramName, object value)
		{
			// Dictionary.Add throws on a repeated name, including a second "e".
			_data.Add(paramName, value);
			return this;
		}

		public object Get(string key)
		{
			object result = null;
			// A missing key gives null.
			_data.TryGetValue(key, out result);
			return result;
		}

		public override string ToString()
		{
			var builder = new StringBuilder(_data.Count * 100);
			foreach (var pair in _data)
			{
				builder.AppendFormat("{0}={1} ", pair.Key, pair.Value);
			}
			return builder.ToString();
		}
	}
}
