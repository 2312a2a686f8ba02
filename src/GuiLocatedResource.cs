using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A resource as seen from one location (an empire or a star system): its stock and net gain
/// there, read from the treasury and cached until the next refresh.
/// </summary>
public class GuiLocatedResource : GuiWrapper
{
	private readonly DepartmentOfTheTreasury departmentOfTheTreasury;

	private float stockValue;

	private float netValue;

	public GuiLocatedResource(StaticString resourceName, SimulationObject location, DepartmentOfTheTreasury departmentOfTheTreasury) : base((string)resourceName)
	{
		this.Location = location;
		this.departmentOfTheTreasury = departmentOfTheTreasury;
	}

	public SimulationObject Location { get; private set; }

	public void RefreshValuesCache()
	{
		float stock;
		float net;
		if (this.departmentOfTheTreasury != null && this.departmentOfTheTreasury.TryGetResourceStockAndNet(this.Location, this.Name, out stock, out net))
		{
			this.stockValue = stock;
			this.netValue = net;
		}
		else
		{
			this.stockValue = 0f;
			this.netValue = 0f;
		}
	}

	public float GetStockValueFromCache()
	{
		return this.stockValue;
	}

	public float GetNetValueFromCache()
	{
		return this.netValue;
	}
}
