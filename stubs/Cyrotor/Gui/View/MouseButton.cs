// Stand-in for the framework's view: the mouse buttons a cursor reacts to.
namespace Cyrotor.Unity.View
{
	public enum MouseButton
	{
		Left,
		Right,
		Middle,
	}
}
