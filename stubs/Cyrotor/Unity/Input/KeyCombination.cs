// Stand-in for the Cyrotor framework: the keys of a shortcut, written "Ctrl+S"; None has no key.
using System;

namespace Cyrotor.Unity.Input
{
	public class KeyCombination : IEquatable<KeyCombination>
	{
		public static readonly KeyCombination None = new KeyCombination(string.Empty);

		public KeyCombination(string keys)
		{
			this.Keys = keys ?? string.Empty;
		}

		public string Keys { get; private set; }

		public string ToLocalizedString()
		{
			return this.Keys;
		}

		public bool Equals(KeyCombination other)
		{
			return other != null && this.Keys == other.Keys;
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as KeyCombination);
		}

		public override int GetHashCode()
		{
			return this.Keys.GetHashCode();
		}

		public override string ToString()
		{
			return this.Keys;
		}
	}
}
