// Stand-in for Corale.Colore, the keyboard-lighting SDK: Keyboard, the lit keyboard; it keeps the colour each key was last set to.
namespace Corale.Colore.Core
{
	using System.Collections.Generic;
	using Corale.Colore.Razer.Keyboard;

	public sealed class Keyboard
	{
		private readonly Dictionary<Key, Color> keys = new Dictionary<Key, Color>();

		public Color this[Key key]
		{
			get
			{
				Color color;
				this.keys.TryGetValue(key, out color);
				return color;
			}
		}

		public bool IsSet(Key key)
		{
			return this.keys.ContainsKey(key);
		}

		public void SetKey(Key key, Color color)
		{
			this.keys[key] = color;
		}

		public void Clear()
		{
			this.keys.Clear();
		}
	}
}
