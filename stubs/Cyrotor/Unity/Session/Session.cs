// Stand-in for the Cyrotor framework: a game session (mode, hosting, lobby data, the local server and client).
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;

namespace Cyrotor.Unity.Session
{
	public class Session : ILobbySlotController
	{
		private readonly Dictionary<string, string> lobbyData = new Dictionary<string, string>();
		private readonly List<LobbySlot> slots = new List<LobbySlot>();

		public Session(SessionMode sessionMode, bool isHosting)
		{
			this.SessionMode = sessionMode;
			this.IsHosting = isHosting;
		}

		public event EventHandler<LobbyDataChangeEventArgs> LobbyDataChange;

		public static SteamID IgnoreP2PSessionConnectFail { get; set; }

		public SessionMode SessionMode { get; set; }

		public bool IsHosting { get; set; }

		// The local player is the only member that sits in a lobby here: its readiness is the lobby's,
		// and a hosting session's game is launched once the lobby is ready.
		public bool LocalPlayerReady
		{
			get { return this.GetLobbyData<bool>(LobbyData.Ready, false); }
			set { this.SetLobbyData(LobbyData.Ready, value); }
		}

		public IGameServer GameServer { get; set; }

		public IGameClient GameClient { get; set; }

		public SteamID SteamIDServer { get; set; }

		public SteamID SteamIDLobby { get; set; }

		public SteamID SteamIDUser { get; set; }

		public IEnumerable<KeyValuePair<string, string>> LobbyDataItems
		{
			get { return this.lobbyData; }
		}

		public int Count
		{
			get { return this.slots.Count; }
		}

		public LobbySlot this[int index]
		{
			get { return this.slots[index]; }
		}

		public LobbySlot AddSlot()
		{
			LobbySlot slot = new LobbySlot(this.slots.Count);
			this.slots.Add(slot);
			return slot;
		}

		public void RemoveSlot(LobbySlot slot)
		{
			this.slots.Remove(slot);
		}

		public LobbySlot GetBySteamID(SteamID steamID)
		{
			foreach (LobbySlot slot in this.slots)
			{
				if (object.Equals(slot.SteamIDMember, steamID))
				{
					return slot;
				}
			}

			return null;
		}

		public IEnumerator<LobbySlot> GetEnumerator()
		{
			return this.slots.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public bool HasLobbyData(StaticString key)
		{
			return (object)key != null && this.lobbyData.ContainsKey(key.ToString());
		}

		public string GetLobbyData(StaticString key)
		{
			string value;
			this.lobbyData.TryGetValue(key.ToString(), out value);
			return value;
		}

		public T GetLobbyData<T>(StaticString key, T defaultValue)
		{
			string text;
			if (!this.lobbyData.TryGetValue(key.ToString(), out text) || text == null)
			{
				return defaultValue;
			}

			try
			{
				return (T)Registry.ConvertValue(text, typeof(T));
			}
			catch (FormatException)
			{
				return defaultValue;
			}
			catch (ArgumentException)
			{
				return defaultValue;
			}
		}

		public void SetLobbyData(StaticString key, object value)
		{
			string text = Registry.FormatValue(value);
			string previous;
			if (this.lobbyData.TryGetValue(key.ToString(), out previous) && previous == text)
			{
				return;
			}

			if (text == null)
			{
				this.lobbyData.Remove(key.ToString());
			}
			else
			{
				this.lobbyData[key.ToString()] = text;
			}

			if (this.LobbyDataChange != null)
			{
				this.LobbyDataChange(this, new LobbyDataChangeEventArgs(key, text));
			}
		}
	}
}
