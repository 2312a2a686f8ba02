// Stand-in for the framework's MultiMap: a dictionary whose keys each hold a list of values.
using System.Collections.Generic;

namespace Cyrotor
{
	public class MultiMap<TKey, TValue> : Dictionary<TKey, List<TValue>>
	{
		public void Add(TKey key, TValue value)
		{
			List<TValue> values;
			if (!this.TryGetValue(key, out values))
			{
				values = new List<TValue>();
				base.Add(key, values);
			}

			values.Add(value);
		}

		public bool Remove(TKey key, TValue value)
		{
			List<TValue> values;
			if (!this.TryGetValue(key, out values) || !values.Remove(value))
			{
				return false;
			}

			if (values.Count == 0)
			{
				this.Remove(key);
			}

			return true;
		}
	}
}
