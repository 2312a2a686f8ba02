// Stand-in for the AI module's message life cycle.
namespace Cyrotor.AI.Common.IO
{
	public enum MessageState
	{
		Pending,
		Processing,
		Done
	}
}
