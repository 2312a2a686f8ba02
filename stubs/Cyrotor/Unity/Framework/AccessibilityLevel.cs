// Stand-in for the Cyrotor framework: who a build of the application is for, from the least to the most open.
namespace Cyrotor.Unity.Framework
{
	public enum AccessibilityLevel
	{
		Internal,
		Private,
		Alpha,
		BetaProgram,
		Release,
		Public,
		Disabled,
		Versus
	}
}
