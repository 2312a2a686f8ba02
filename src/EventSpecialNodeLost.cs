/// <summary>
/// The empire lost the influence over a special node; the instigator is the new owner (or null).
/// </summary>
public class EventSpecialNodeLost : EventOnSpecialNode
{
	public EventSpecialNodeLost(Empire previousOwner, Empire newOwner, SpecialNode specialNode) : base(previousOwner, newOwner, specialNode)
	{
	}
}
