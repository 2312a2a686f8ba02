using Cyrotor;

/// <summary>
/// The trait that sets a faction's affinity (its gameplay family) and the ship designs that come
/// with it.
/// </summary>
public class FactionAffinity : FactionTrait
{
	public StaticString DefaultColonizerShipDesignName { get; set; }

	public StaticString AutomatedShipShipDesignName { get; set; }
}
