// Stand-in for the Unity engine: SendMessageOptions, whether a message needs a receiver.
namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}
}
