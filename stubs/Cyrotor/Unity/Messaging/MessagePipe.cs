// Stand-in for the Cyrotor framework: the in-memory inbox of a message box, in arrival order.
using System.Collections.Generic;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Messaging
{
	public class MessagePipe
	{
		private readonly Queue<KeyValuePair<IMessage, SteamID>> messages = new Queue<KeyValuePair<IMessage, SteamID>>();

		public int Count
		{
			get { return this.messages.Count; }
		}

		public void Enqueue(IMessage message, SteamID sender)
		{
			this.messages.Enqueue(new KeyValuePair<IMessage, SteamID>(message, sender));
		}

		public bool TryDequeue(out IMessage message, out SteamID sender)
		{
			if (this.messages.Count == 0)
			{
				message = null;
				sender = default(SteamID);
				return false;
			}

			KeyValuePair<IMessage, SteamID> entry = this.messages.Dequeue();
			message = entry.Key;
			sender = entry.Value;
			return true;
		}

		public void Clear()
		{
			this.messages.Clear();
		}
	}
}
