/// <summary>
/// An unlock, by name.
/// </summary>
public class DroppableReferenceUnlock : DroppableReference
{
}
