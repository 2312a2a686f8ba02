// Stand-in for the framework's state machine transitions.
namespace Cyrotor.Unity.Framework
{
	public enum FiniteStateChangeAction
	{
		EnterState,
		LeaveState
	}
}
