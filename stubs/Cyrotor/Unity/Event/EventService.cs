// Stand-in for the Cyrotor framework: raises each notified event to the listeners, in order; an event
// notified while listeners run waits until the current one has reached them all.
using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.Event
{
	public class EventService : IEventService
	{
		private readonly Queue<GameEvent> pending = new Queue<GameEvent>();
		private bool raising;

		public event EventHandler<EventRaisedEventArgs> EventRaised;

		public int RaisedCount { get; private set; }

		public void Notify(GameEvent gameEvent)
		{
			if (gameEvent == null)
			{
				throw new ArgumentNullException("gameEvent");
			}

			this.pending.Enqueue(gameEvent);
			if (this.raising)
			{
				return;
			}

			this.raising = true;
			try
			{
				while (this.pending.Count > 0)
				{
					GameEvent next = this.pending.Dequeue();
					this.RaisedCount++;
					EventHandler<EventRaisedEventArgs> handler = this.EventRaised;
					if (handler != null)
					{
						handler(this, new EventRaisedEventArgs(next));
					}
				}
			}
			finally
			{
				this.raising = false;
				this.pending.Clear();
			}
		}
	}
}
