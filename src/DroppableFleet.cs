/// <summary>
/// A fleet, by the name of its definition.
/// </summary>
public class DroppableFleet : DroppableReference
{
}
