using Cyrotor;

/// <summary>
/// One entry of a droplist, drawn by weight.
/// </summary>
public interface IDroppable
{
	bool CanHaveDuplicate { get; }

	int Weight { get; }

	// 0 or less: no turn limit.
	int MaxTurn { get; }

	void PostDeserialization(StaticString parent);
}
