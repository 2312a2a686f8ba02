// Stand-in for the Unity engine: ScriptableObject, a data asset object; plain.
namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}
}
