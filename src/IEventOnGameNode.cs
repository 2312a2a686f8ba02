/// <summary>
/// An event or notification tied to one game node.
/// </summary>
public interface IEventOnGameNode
{
	GameNode GameNode { get; }
}
