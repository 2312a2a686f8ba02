/// <summary>
/// The view side of a node where fleets dock.
/// </summary>
public interface IFleetDockingController : IDockingController<Fleet, GalaxyFleet>
{
}
