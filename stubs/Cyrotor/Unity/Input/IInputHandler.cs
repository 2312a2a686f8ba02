// Stand-in for the Cyrotor framework: something that answers input actions; true when it used the action.
namespace Cyrotor.Unity.Input
{
	public interface IInputHandler
	{
		bool HandleInput(StaticString inputAction);
	}
}
