// Stand-in for the Cyrotor framework: an event that belongs to one empire.
namespace Cyrotor.Unity.Event
{
	public interface IEmpireEvent
	{
		Cyrotor.Unity.Game.Empire Empire { get; }
	}
}
