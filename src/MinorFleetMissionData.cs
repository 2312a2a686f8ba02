/// <summary>
/// A mission a minor empire gives its fleets: the ship designs it needs.
/// </summary>
public class MinorFleetMissionData
{
	public MinorFleetMissionData(ShipDesignDefinition[] neededShips)
	{
		this.NeededShips = neededShips ?? new ShipDesignDefinition[0];
	}

	public ShipDesignDefinition[] NeededShips { get; private set; }
}
