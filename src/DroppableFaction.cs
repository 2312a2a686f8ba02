/// <summary>
/// A faction, by name.
/// </summary>
public class DroppableFaction : DroppableReference
{
}
