// Stand-in for the Cyrotor framework: what happened to a session.
namespace Cyrotor.Unity.Session
{
	public enum SessionChangeAction
	{
		Create,
		CreateSucceeded,
		CreateFailed,
		Join,
		Joined,
		JoinFailed,
		Leave,
		Leaved,
		OwnerChange,
		End
	}
}
