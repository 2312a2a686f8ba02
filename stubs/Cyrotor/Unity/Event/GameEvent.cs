// Stand-in for the Cyrotor framework: base of the events sent through the event service.
namespace Cyrotor.Unity.Event
{
	public abstract class GameEvent
	{
		protected GameEvent()
		{
		}

		public override string ToString()
		{
			return this.GetType().Name;
		}
	}
}
