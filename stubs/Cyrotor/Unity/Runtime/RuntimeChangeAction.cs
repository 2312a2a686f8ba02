// Stand-in for the Cyrotor framework: the steps of a runtime's life.
namespace Cyrotor.Unity.Runtime
{
	public enum RuntimeChangeAction
	{
		Load,
		LoadStarted,
		Loaded,
		Start,
		Stop,
		Unload,
		Destroy,
		Runtime,
		Runtime_Mods
	}
}
