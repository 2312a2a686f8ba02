// Stand-in for the Cyrotor framework: something that has prerequisites.
namespace Cyrotor.Unity.Framework
{
	public interface IPrerequisiteProvider
	{
		Prerequisite[] Prerequisites { get; }
	}
}
