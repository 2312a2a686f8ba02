// Stand-in for the Cyrotor framework: something that has meta prerequisites (groups of prerequisites).
namespace Cyrotor.Unity.Framework
{
	public interface IMetaPrerequisiteProvider
	{
		MetaPrerequisite[] MetaPrerequisites { get; }
	}
}
