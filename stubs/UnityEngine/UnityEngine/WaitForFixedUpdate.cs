// Stand-in for the Unity engine: WaitForFixedUpdate, a coroutine wait until the next physics step.
namespace UnityEngine
{
	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}
}
