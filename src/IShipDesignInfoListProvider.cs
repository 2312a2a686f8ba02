/// <summary>
/// Exposes an array of ship design definitions for a consumer to list.
/// </summary>
public interface IShipDesignInfoListProvider
{
	ShipDesignDefinition[] ShipDesignDefinitions { get; }
}
