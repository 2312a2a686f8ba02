// Stand-in for the framework's state of a finite state machine: begun, run every update, ended.
namespace Cyrotor.Unity.Framework
{
	public abstract class FiniteState
	{
		public FiniteStateMachine FiniteStateMachine { get; internal set; }

		public bool IsActive { get; private set; }

		public virtual void Begin(params object[] parameters)
		{
			this.IsActive = true;
		}

		public virtual void End(bool abort)
		{
			this.IsActive = false;
		}

		public virtual void Run()
		{
		}

		public override string ToString()
		{
			return this.GetType().Name;
		}
	}
}
