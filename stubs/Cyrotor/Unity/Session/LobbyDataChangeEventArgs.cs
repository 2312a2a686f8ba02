// Stand-in for the Cyrotor framework: tells which lobby data changed, and to what.
using System;

namespace Cyrotor.Unity.Session
{
	public class LobbyDataChangeEventArgs : EventArgs
	{
		public LobbyDataChangeEventArgs(StaticString key, string value)
		{
			this.Key = key;
			this.Value = value;
		}

		public StaticString Key { get; private set; }

		public string Value { get; private set; }

		public bool Unset
		{
			get { return this.Value == null; }
		}
	}
}
