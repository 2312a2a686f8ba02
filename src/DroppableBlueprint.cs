/// <summary>
/// A ship blueprint, by name.
/// </summary>
public class DroppableBlueprint : DroppableReference
{
}
