using Cyrotor.Unity.Event;

/// <summary>
/// The empire's blockade cut trading routes and structures of another empire for one more turn.
/// </summary>
public class EventTradingRouteBlockadeTick : EmpireEvent
{
	public EventTradingRouteBlockadeTick(Empire empire, Empire blockadedEmpire, int routesBlockadeCount, int structuresBlockadeCount) : base(empire)
	{
		this.BlockadedEmpire = blockadedEmpire;
		this.RoutesBlockadeCount = routesBlockadeCount;
		this.StructuresBlockadeCount = structuresBlockadeCount;
	}

	public Empire BlockadedEmpire { get; private set; }

	public int RoutesBlockadeCount { get; private set; }

	public int StructuresBlockadeCount { get; private set; }
}
