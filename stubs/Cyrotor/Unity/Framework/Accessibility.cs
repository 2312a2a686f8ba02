// Stand-in for the Cyrotor framework: who a build of the application is for, from the least to the most open.
namespace Cyrotor.Unity.Framework
{
	public enum Accessibility
	{
		Internal,
		Private,
		Alpha,
		Beta,
		Release,
		Public
	}
}
