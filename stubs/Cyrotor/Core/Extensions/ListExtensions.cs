// Stand-in for the framework's list extensions: add-once, shuffle and reorder helpers.
using System.Collections.Generic;
using System.Linq;

namespace Cyrotor.Extensions
{
	public static class ListExtensions
	{
		// Binary search of a sorted list with a comparison of each item to the sought one (negative when
		// the item comes before it): the index found, or the complement of the insertion index.
		public static int BinarySearch<T>(this List<T> list, System.Func<T, int> compare)
		{
			int low = 0;
			int high = list.Count - 1;
			while (low <= high)
			{
				int middle = low + ((high - low) / 2);
				int comparison = compare(list[middle]);
				if (comparison == 0)
				{
					return middle;
				}

				if (comparison < 0)
				{
					low = middle + 1;
				}
				else
				{
					high = middle - 1;
				}
			}

			return ~low;
		}

		public static bool AddOnce<T>(this List<T> list, T item)
		{
			if (list.Contains(item))
			{
				return false;
			}

			list.Add(item);
			return true;
		}

		public static void Shuffle<T>(this IList<T> list, Cyrotor.Utilities.Random random = null)
		{
			Cyrotor.Utilities.Random generator = random ?? new Cyrotor.Utilities.Random();
			for (int index = list.Count - 1; index > 0; index--)
			{
				int other = generator.Next(index + 1);
				T item = list[index];
				list[index] = list[other];
				list[other] = item;
			}
		}

		public static void Shuffle<T>(this IList<T> list, System.Random random)
		{
			for (int index = list.Count - 1; index > 0; index--)
			{
				int other = random.Next(index + 1);
				T item = list[index];
				list[index] = list[other];
				list[other] = item;
			}
		}

		public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, Cyrotor.Utilities.Random random = null)
		{
			List<T> list = source.ToList();
			list.Shuffle(random);
			return list;
		}

		public static void MoveItemAtIndexToFront<T>(this List<T> list, int index)
		{
			if (index <= 0 || index >= list.Count)
			{
				return;
			}

			T item = list[index];
			list.RemoveAt(index);
			list.Insert(0, item);
		}
	}
}
