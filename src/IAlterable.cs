/// <summary>
/// A battle view entity that alterations (arrival, damage, destruction...) act upon.
/// </summary>
public interface IAlterable
{
	EncounterEntity EncounterEntity { get; }
}
