// Stand-in for the Cyrotor framework: how a game session is played.
namespace Cyrotor.Unity.Session
{
	public enum SessionMode
	{
		Default,
		Single,
		Multi,
		Host,
		Client,
		Load,
		ReconnectSave,
		Standalone,
		Private,
		Protected,
		Public
	}
}
