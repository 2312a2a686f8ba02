// Stand-in for the Cyrotor framework: the kinds of runtime module.
namespace Cyrotor.Unity.Runtime
{
	public enum RuntimeModuleType
	{
		Standalone,
		Core,
		Extension,
		Conversion
	}
}
