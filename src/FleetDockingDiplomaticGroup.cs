/// <summary>
/// Which side, seen from the player, the fleets gathered at a docking slot belong to.
/// </summary>
public enum FleetDockingDiplomaticGroup
{
	Player,
	Ally,
	Neutral,
	Enemy
}
