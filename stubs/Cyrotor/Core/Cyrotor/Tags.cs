// Stand-in for the framework's Tags: an ordered set of interned tag names.
using System.Collections;
using System.Collections.Generic;

namespace Cyrotor
{
	public class Tags : IEnumerable<StaticString>
	{
		private readonly List<StaticString> tags = new List<StaticString>();

		public Tags()
		{
		}

		public Tags(params object[] tags)
		{
			if (tags == null)
			{
				return;
			}

			for (int index = 0; index < tags.Length; index++)
			{
				if (tags[index] != null)
				{
					this.AddTag(tags[index].ToString());
				}
			}
		}

		public int Length
		{
			get
			{
				return this.tags.Count;
			}
		}

		public bool IsNullOrEmpty
		{
			get
			{
				return this.tags.Count == 0;
			}
		}

		public StaticString this[int index]
		{
			get
			{
				return this.tags[index];
			}
		}

		public void AddTag(StaticString tag)
		{
			if (!StaticString.IsNullOrEmpty(tag) && !this.tags.Contains(tag))
			{
				this.tags.Add(tag);
			}
		}

		public void AddTag(Tags tags)
		{
			if (tags == null)
			{
				return;
			}

			for (int index = 0; index < tags.Length; index++)
			{
				this.AddTag(tags[index]);
			}
		}

		public bool RemoveTag(StaticString tag)
		{
			return this.tags.Remove(tag);
		}

		public void Clear()
		{
			this.tags.Clear();
		}

		public bool Contains(StaticString tag)
		{
			return this.tags.Contains(tag);
		}

		public bool Contains(Tags tags)
		{
			if (tags == null)
			{
				return true;
			}

			for (int index = 0; index < tags.Length; index++)
			{
				if (!this.tags.Contains(tags[index]))
				{
					return false;
				}
			}

			return true;
		}

		public StaticString[] ToArray()
		{
			return this.tags.ToArray();
		}

		public IEnumerator<StaticString> GetEnumerator()
		{
			return this.tags.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public override string ToString()
		{
			return string.Join(",", this.tags);
		}
	}
}
