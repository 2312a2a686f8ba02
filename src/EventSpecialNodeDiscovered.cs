/// <summary>
/// The empire's exploration of a special node went up.
/// </summary>
public class EventSpecialNodeDiscovered : EventOnSpecialNode
{
	public EventSpecialNodeDiscovered(Empire empire, SpecialNode specialNode, EntityExploration.State previousState) : base(empire, null, specialNode)
	{
		this.PreviousState = previousState;
	}

	public EntityExploration.State PreviousState { get; private set; }
}
