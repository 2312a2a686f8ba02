// Stand-in for the AI module's states of the AI client.
namespace Cyrotor.Unity.AI
{
	public enum AIClientState
	{
		None,
		Running,
		Sleeping
	}
}
