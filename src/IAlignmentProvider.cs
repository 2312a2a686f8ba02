/// <summary>
/// Something that leans one way in diplomacy (a term, an effect) and can say which.
/// </summary>
public interface IAlignmentProvider
{
	DiplomaticTermAlignment Alignment { get; }
}
