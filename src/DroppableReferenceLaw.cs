/// <summary>
/// A law, by the name of its definition.
/// </summary>
public class DroppableReferenceLaw : DroppableReference
{
}
