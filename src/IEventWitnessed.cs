/// <summary>
/// An event seen by one of the empire's entities.
/// </summary>
public interface IEventWitnessed
{
	IGameEntityWithVision Witness { get; }
}
