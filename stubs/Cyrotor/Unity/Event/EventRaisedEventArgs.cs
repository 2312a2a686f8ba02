// Stand-in for the Cyrotor framework: carries the event the event service just raised.
using System;

namespace Cyrotor.Unity.Event
{
	public class EventRaisedEventArgs : EventArgs
	{
		public EventRaisedEventArgs(GameEvent raisedEvent)
		{
			this.RaisedEvent = raisedEvent;
		}

		public GameEvent RaisedEvent { get; private set; }
	}
}
