/// <summary>
/// A play card, by name.
/// </summary>
public class DroppableReferencePlay : DroppableReference
{
}
