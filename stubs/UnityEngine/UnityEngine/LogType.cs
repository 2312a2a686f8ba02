// Stand-in for the Unity engine: LogType, the kind of a logged message.
namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}
}
