// Stand-in for the AI module's states of the running AI.
namespace Cyrotor.Unity.AI
{
	public enum AIState
	{
		None,
		Running,
		WaitingForEndTurn,
		Releasing
	}
}
