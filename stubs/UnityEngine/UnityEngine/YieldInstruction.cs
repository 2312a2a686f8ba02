// Stand-in for the Unity engine: YieldInstruction, the base of what a coroutine yields to wait.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}
