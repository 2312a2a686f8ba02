// Stand-in for the framework's ways of walking a simulation path: stop at the first object found, or collect them all.
namespace Cyrotor.Unity.Simulation
{
	public enum PathNavigatorSemantic
	{
		All,
		First
	}
}
