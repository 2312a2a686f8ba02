/// <summary>
/// A droppable that may refuse to be picked for an empire.
/// </summary>
public interface IDroppableWithConstraint
{
	bool Constrained { get; }

	bool CanBePicked(Empire empire, params object[] parameters);
}
