// Stand-in for the Cyrotor framework: sends messages to the boxes it is connected to, in memory, and keeps those it receives.
using System.Collections.Generic;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Steam;

namespace Cyrotor.Unity.Messaging
{
	public class MessageBox
	{
		private readonly List<KeyValuePair<SteamID, MessagePipe>> connections = new List<KeyValuePair<SteamID, MessagePipe>>();

		public MessageBox(SteamNetworkingProxy steamNetworkingProxy)
		{
			this.SteamNetworkingProxy = steamNetworkingProxy;
			this.MessagePipe = new MessagePipe();
		}

		public SteamNetworkingProxy SteamNetworkingProxy { get; private set; }

		public MessagePipe MessagePipe { get; private set; }

		/// <summary>
		/// Who the messages this box sends come from; when not set, a message sent through a connection
		/// comes from the ID that connection was made with (on one machine the host and its client share it).
		/// </summary>
		public SteamID LocalSteamID { get; set; }

		public int ConnectionCount
		{
			get { return this.connections.Count; }
		}

		public void Connect(SteamID remote, MessagePipe remotePipe)
		{
			this.Disconnect(remote);
			this.connections.Add(new KeyValuePair<SteamID, MessagePipe>(remote, remotePipe));
		}

		public void Disconnect(SteamID remote)
		{
			this.connections.RemoveAll(connection => object.Equals(connection.Key, remote));
		}

		/// <summary>
		/// Sends to the given recipients; with none given, to every connected box.
		/// </summary>
		public void SendMessage(ref Message message, SteamID[] recipients)
		{
			foreach (KeyValuePair<SteamID, MessagePipe> connection in this.connections)
			{
				if (recipients == null || recipients.Length == 0 || System.Array.IndexOf(recipients, connection.Key) >= 0)
				{
					connection.Value.Enqueue(message, this.LocalSteamID.IsValid ? this.LocalSteamID : connection.Key);
				}
			}
		}

		public void PushMessage(ref Message message, SteamID sender)
		{
			this.MessagePipe.Enqueue(message, sender);
		}

		public bool TryPopMessage(out IMessage message, out SteamID sender)
		{
			return this.MessagePipe.TryDequeue(out message, out sender);
		}
	}
}
