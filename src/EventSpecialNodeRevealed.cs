/// <summary>
/// A special node became revealed to the empire.
/// </summary>
public class EventSpecialNodeRevealed : EventOnSpecialNode
{
	public EventSpecialNodeRevealed(Empire empire, SpecialNode specialNode) : base(empire, null, specialNode)
	{
	}
}
