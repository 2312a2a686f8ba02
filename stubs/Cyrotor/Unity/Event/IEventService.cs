// Stand-in for the Cyrotor framework: the event service (Notify reaches every EventRaised listener).
using System;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Event
{
	public interface IEventService : IService
	{
		event EventHandler<EventRaisedEventArgs> EventRaised;

		void Notify(GameEvent gameEvent);
	}
}
