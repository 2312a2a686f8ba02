// Stand-in for the Unity engine: RuntimeAnimatorController, an animation state machine asset; plain.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}
}
