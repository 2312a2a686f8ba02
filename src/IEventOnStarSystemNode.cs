/// <summary>
/// An event or notification tied to one star system node.
/// </summary>
public interface IEventOnStarSystemNode
{
	StarSystemNode StarSystemNode { get; }
}
