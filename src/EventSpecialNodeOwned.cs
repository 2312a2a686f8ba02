/// <summary>
/// The empire gained the influence over a special node; the instigator is the previous owner (or null).
/// </summary>
public class EventSpecialNodeOwned : EventOnSpecialNode
{
	public EventSpecialNodeOwned(Empire newOwner, Empire previousOwner, SpecialNode specialNode) : base(newOwner, previousOwner, specialNode)
	{
	}
}
