/// <summary>
/// A ship module, by the name of its definition.
/// </summary>
public class DroppableModule : DroppableReference
{
}
