/*
 * Holds an objective's node position and winner name, and both are saved as attributes. Load sets
 * the owning minigame and the game node, and Release clears them. GameNode, Minigame and the
 * values taken from them are therefore only set between those two calls. Subclasses override the
 * virtual hooks.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// One objective of a minigame, placed on a galaxy node; the name of the team that secures it is
/// kept as the winner.
/// </summary>
public abstract class MinigameObjective : ISerializable
{
	protected MinigameObjective(NodePosition nodePosition, MinigameDefinition.Team[] teams)
	{
		this.NodePosition = nodePosition;
		this.Winner = StaticString.Empty;
	}

	/// <summary>
	/// Used when reading from a save: NodePosition stays invalid until SerializeAttributes reads
	/// it.
	/// </summary>
	protected MinigameObjective()
	{
		this.NodePosition = NodePosition.Invalid;
		this.Winner = StaticString.Empty;
	}

	public NodePosition NodePosition { get; private set; }

	public StaticString Winner { get; protected set; }

	public Minigame Minigame { get; private set; }

	public GameEntityGUID MinigameGUID
	{
		get
		{
			// A zero GUID and a null Definition stand for an objective not yet loaded into a
			// minigame.
			return (this.Minigame != null) ? this.Minigame.GUID : GameEntityGUID.Zero;
		}
	}

	public GameNode GameNode { get; private set; }

	public MinigameDefinition Definition
	{
		get
		{
			return (this.Minigame != null) ? this.Minigame.MinigameDefinition : null;
		}
	}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// The position is saved in its int form and rebuilt from it, so the same call serves both
		// writing and reading.
		this.NodePosition = new NodePosition(serializer.SerializeAttribute<int>("NodePosition", (int)this.NodePosition));
		this.Winner = serializer.SerializeAttribute<string>("Winner", this.Winner);
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public virtual void Load(Minigame minigame)
	{
		this.Minigame = minigame;
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		this.GameNode = (positioningService != null) ? positioningService.GetGameNode(this.NodePosition) : null;
	}

	public virtual void Release()
	{
		this.GameNode = null;
		this.Minigame = null;
	}

	public virtual void ClientEndTurn()
	{
	}

	public override string ToString()
	{
		return string.Format("{0} at {1} (winner: {2})", this.GetType().Name, this.NodePosition, this.Winner);
	}
}
