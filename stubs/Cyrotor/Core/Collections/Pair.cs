// Stand-in for the framework's Pair: two values kept together, serializable where a KeyValuePair is not.
using System.Collections.Generic;

namespace Cyrotor.Collections
{
	public class Pair<TFirst, TSecond>
	{
		public Pair()
		{
		}

		public Pair(TFirst first, TSecond second)
		{
			this.First = first;
			this.Second = second;
		}

		public TFirst First { get; set; }

		public TSecond Second { get; set; }

		public static void FromKeyValuePairList(List<KeyValuePair<TFirst, TSecond>> source, List<Pair<TFirst, TSecond>> destination)
		{
			if (source == null || destination == null)
			{
				return;
			}

			destination.Clear();
			for (int index = 0; index < source.Count; index++)
			{
				destination.Add(new Pair<TFirst, TSecond>(source[index].Key, source[index].Value));
			}
		}

		public override string ToString()
		{
			return string.Format("[{0}, {1}]", this.First, this.Second);
		}
	}
}
