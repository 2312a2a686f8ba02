// Stand-in for the framework's BinaryHeap: a min-heap, the smallest item comes out first.
using System;
using System.Collections.Generic;

namespace Cyrotor.Collections
{
	public class BinaryHeap<T> where T : IComparable<T>
	{
		private readonly List<T> items = new List<T>();

		public int Count
		{
			get
			{
				return this.items.Count;
			}
		}

		public void Clear()
		{
			this.items.Clear();
		}

		public void Add(T item)
		{
			this.items.Add(item);
			this.SiftUp(this.items.Count - 1);
		}

		public void AddOnce(T item)
		{
			int index = this.items.IndexOf(item);
			if (index < 0)
			{
				this.Add(item);
				return;
			}

			this.SiftUp(index);
			this.SiftDown(index);
		}

		public T Remove()
		{
			T first = this.items[0];
			int last = this.items.Count - 1;
			this.items[0] = this.items[last];
			this.items.RemoveAt(last);
			if (this.items.Count > 0)
			{
				this.SiftDown(0);
			}

			return first;
		}

		private void SiftUp(int index)
		{
			while (index > 0)
			{
				int parent = (index - 1) / 2;
				if (this.items[index].CompareTo(this.items[parent]) >= 0)
				{
					break;
				}

				this.Swap(index, parent);
				index = parent;
			}
		}

		private void SiftDown(int index)
		{
			int count = this.items.Count;
			while (true)
			{
				int left = (2 * index) + 1;
				if (left >= count)
				{
					break;
				}

				int smallest = left;
				int right = left + 1;
				if (right < count && this.items[right].CompareTo(this.items[left]) < 0)
				{
					smallest = right;
				}

				if (this.items[smallest].CompareTo(this.items[index]) >= 0)
				{
					break;
				}

				this.Swap(index, smallest);
				index = smallest;
			}
		}

		private void Swap(int first, int second)
		{
			T item = this.items[first];
			this.items[first] = this.items[second];
			this.items[second] = item;
		}
	}
}
