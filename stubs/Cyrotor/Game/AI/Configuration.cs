// Stand-in for the AI module's build configurations: which set of AI assemblies is loaded.
namespace Cyrotor.Unity.AI
{
	public enum Configuration
	{
		Debug,
		Release
	}
}
