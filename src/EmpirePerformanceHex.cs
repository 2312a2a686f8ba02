// The game's hexagon showing an empire's performance in a victory condition sector.
public class EmpirePerformanceHex : GuiBehaviour
{
	public EmpirePerformanceTracker EmpirePerformance { get; private set; }

	public void Bind(EmpirePerformanceTracker empirePerformance)
	{
		this.EmpirePerformance = empirePerformance;
	}

	public void Refresh(EmpirePerformanceTracker empirePerformance)
	{
		this.EmpirePerformance = empirePerformance;
	}
}
