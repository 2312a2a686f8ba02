// Stand-in for the Cyrotor framework: the Steam networking manager; keeps the message classes by ID so a message can be rebuilt from its ID.
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;

namespace Cyrotor.Unity.Steam
{
	public class SteamNetworkingManager : Manager, ISteamNetworkingService
	{
		private readonly Dictionary<short, Func<Message>> factories = new Dictionary<short, Func<Message>>();

		public void RegisterMessageClass<T>() where T : Message, new()
		{
			T sample = new T();
			this.factories[sample.ID] = () => new T();
		}

		public Message CreateMessage(short id)
		{
			Func<Message> factory;
			return this.factories.TryGetValue(id, out factory) ? factory() : null;
		}

		public override IEnumerator BindServices()
		{
			Services.AddService<ISteamNetworkingService>(this);
			yield break;
		}

		protected override void Releasing()
		{
			Services.RemoveService<ISteamNetworkingService>();
			base.Releasing();
		}
	}
}
