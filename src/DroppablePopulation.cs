/// <summary>
/// A population, by the name of its affinity.
/// </summary>
public class DroppablePopulation : DroppableReference
{
}
