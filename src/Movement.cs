using Cyrotor.Unity.Game;

/// <summary>
/// A fleet's move along one lane, from Start to Goal; Progress runs from 0 (at Start) to 1. An
/// invalid movement (no start or goal) means the fleet is not moving.
/// </summary>
public class Movement
{
	public static readonly Movement None = new Movement(NodePosition.Invalid, NodePosition.Invalid, 0f);

	// The descriptor that grants moves off the lanes; failures name it as what is missing.
	public static readonly Cyrotor.StaticString FreeMovementDescriptorName = new Cyrotor.StaticString("FreeMovement");

	public Movement(NodePosition start, NodePosition goal, float progress)
	{
		this.Start = start;
		this.Goal = goal;
		this.Progress = progress;
	}

	public NodePosition Start { get; private set; }

	public NodePosition Goal { get; private set; }

	public float Progress { get; set; }

	/// <summary>
	/// The pathfinding settings the move was found with.
	/// </summary>
	public PathfindingRequestSettings Settings { get; set; }

	public bool IsValid
	{
		get
		{
			return this.Start.IsValid && this.Goal.IsValid;
		}
	}
}
