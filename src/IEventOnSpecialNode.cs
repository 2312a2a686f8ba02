/// <summary>
/// An event or notification tied to one special node.
/// </summary>
public interface IEventOnSpecialNode
{
	SpecialNode SpecialNode { get; }
}
