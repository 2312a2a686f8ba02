/// <summary>
/// A hero, by the name of its definition.
/// </summary>
public class DroppableReferenceHero : DroppableReference
{
}
