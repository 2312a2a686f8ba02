using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Where a fleet is: the node it stands on, or the movement along a lane it is making.
/// </summary>
public class FleetPosition
{
	public FleetPosition()
	{
		this.NodePosition = NodePosition.Invalid;
		this.NextValidNodePosition = NodePosition.Invalid;
		this.Movement = Movement.None;
	}

	public NodePosition NodePosition { get; set; }

	/// <summary>
	/// The node the fleet will be on when it stops: the movement's goal while moving.
	/// </summary>
	public NodePosition NextValidNodePosition { get; private set; }

	public Movement Movement { get; private set; }

	public GalaxyPosition GalaxyPosition { get; set; }

	public bool IsInMovement
	{
		get
		{
			return this.Movement.IsValid;
		}
	}

	public bool IsInOrbit
	{
		get
		{
			return !this.Movement.IsValid && this.NodePosition.IsValid;
		}
	}

	public GameNode GetOrbit()
	{
		if (!this.IsInOrbit)
		{
			return null;
		}
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService != null) ? (gameService.Game as Game) : null;
		if (game == null || game.Galaxy == null)
		{
			return null;
		}
		return game.Galaxy.GetGameNode(this.NodePosition);
	}

	public void SetNodePosition(NodePosition nodePosition)
	{
		this.NodePosition = nodePosition;
		this.NextValidNodePosition = nodePosition;
		this.Movement = Movement.None;
	}

	public void SetMovement(Movement movement, NodePosition goal)
	{
		this.Movement = movement ?? Movement.None;
		this.NextValidNodePosition = goal;
	}

	public void UnsetMovement()
	{
		this.Movement = Movement.None;
		this.NodePosition = this.NextValidNodePosition;
	}
}
