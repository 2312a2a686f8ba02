/// <summary>
/// Docking controller of a node that lays its docking slots out by the empires' diplomatic state,
/// one slot every 36 degrees around the node.
/// </summary>
public class FleetDockingController_DiplomaticState : FleetDockingController
{
	public const float FirstAlliedSlotAngle = 36f;

	public const float SlotForwardDelta = -4f;

	public const float AutomatedFleetSlotForwardDelta = -2f;
}
