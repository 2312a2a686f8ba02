// Stand-in for the framework's answers to a posted order.
namespace Cyrotor.Unity.Game
{
	public enum PostOrderResponse
	{
		Processed,
		Rejected,
		Refused,
		NoEffect,
		NetworkIssue,
		BadOrder,
		AssertError,
		AlreadyProcessed,
		PreprocessError,
		InvalidState
	}
}
