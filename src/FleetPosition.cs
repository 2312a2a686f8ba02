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
		GameNode orbit = this.GetOrbit();
		if (orbit != null)
		{
			this.GalaxyPosition = orbit.GalaxyPosition;
		}
	}

	/// <summary>
	/// Places the fleet along its movement's lane: progress 0 at the start node, 1 at the goal.
	/// </summary>
	public void SetMovementProgress(float progress)
	{
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService != null) ? (gameService.Game as Game) : null;
		if (!this.Movement.IsValid || game == null || game.Galaxy == null)
		{
			return;
		}
		this.Movement.Progress = progress;
		GalaxyPosition start = game.Galaxy.GetGameNode(this.Movement.Start).GalaxyPosition;
		GalaxyPosition goal = game.Galaxy.GetGameNode(this.Movement.Goal).GalaxyPosition;
		this.GalaxyPosition = new GalaxyPosition(start.X + (goal.X - start.X) * progress, start.Y + (goal.Y - start.Y) * progress);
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
