// Stand-in for the Unity engine: WaitForEndOfFrame, a coroutine wait until the frame is drawn.
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
