// Stand-in for the Cyrotor framework: the answer of an option's constraint method.
namespace Cyrotor.Unity.Options
{
	public enum OptionTypeConstrainedResult
	{
		Success,
		Failure,
		FailureDownloadableContentNotAccessible
	}
}
