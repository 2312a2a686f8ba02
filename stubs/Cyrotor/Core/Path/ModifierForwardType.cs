// Stand-in for the framework's ModifierForwardType: how a simulation modifier is forwarded along a path.
namespace Cyrotor.Path
{
	public enum ModifierForwardType
	{
		Default,
		Self,
		AreaOfForward,
	}
}
