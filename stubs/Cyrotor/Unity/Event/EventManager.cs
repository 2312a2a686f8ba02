// Stand-in for the Cyrotor framework: the component that provides the event service once it starts.
using System;
using System.Collections;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Event
{
	public class EventManager : Manager, IEventService
	{
		private readonly EventService eventService = new EventService();

		public event EventHandler<EventRaisedEventArgs> EventRaised
		{
			add { this.eventService.EventRaised += value; }
			remove { this.eventService.EventRaised -= value; }
		}

		public void Notify(GameEvent gameEvent)
		{
			this.eventService.Notify(gameEvent);
		}

		public override IEnumerator BindServices()
		{
			Services.AddService<IEventService>(this);
			yield break;
		}

		protected override void Releasing()
		{
			if (Services.GetService<IEventService>() == this)
			{
				Services.RemoveService<IEventService>();
			}

			base.Releasing();
		}
	}
}
