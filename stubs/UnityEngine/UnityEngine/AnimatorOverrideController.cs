// Stand-in for the Unity engine: AnimatorOverrideController, an animation controller with clips swapped; plain.
namespace UnityEngine
{
	public class AnimatorOverrideController : RuntimeAnimatorController
	{
	}
}
