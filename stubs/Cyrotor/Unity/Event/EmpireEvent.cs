// Stand-in for the Cyrotor framework: an event raised for one empire, with the empire that caused it.
namespace Cyrotor.Unity.Event
{
	public abstract class EmpireEvent : GameEvent, IEmpireEvent
	{
		protected EmpireEvent(Cyrotor.Unity.Game.Empire empire)
			: this(empire, null, new object[0])
		{
		}

		protected EmpireEvent(Cyrotor.Unity.Game.Empire empire, params object[] eventArgs)
			: this(empire, null, eventArgs)
		{
		}

		protected EmpireEvent(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, object[] eventArgs)
		{
			this.Empire = empire;
			this.Instigator = instigator;
			this.EventArgs = eventArgs ?? new object[0];
		}

		public Cyrotor.Unity.Game.Empire Empire { get; private set; }

		public Cyrotor.Unity.Game.Empire Instigator { get; private set; }

		public object[] EventArgs { get; private set; }
	}
}
