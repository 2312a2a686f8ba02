/*
 * A link stores its two extremity positions at construction. Load resolves those positions to
 * galaxy nodes, creates the link's per-empire exploration record when it is missing, and
 * subscribes to changes in its own exploration and in both extremities' exploration. A change at
 * either extremity recomputes the link's state for that empire, and a change of the link's own
 * state is raised again as ExplorationStateChanged. Until Load has run, RefreshExplorationState
 * returns without doing anything. For the interpreter, a link resolves to its mapping name and to
 * a context holding its GUID.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// A route between two nodes of the galaxy, with its own per-empire exploration state.
/// </summary>
public class Link : IExplorableEntity
{
	public static readonly StaticString LinkMappingName = new StaticString("Link");

	public Link(GameEntityGUID guid, NodePosition extremityPosition1, NodePosition extremityPosition2)
	{
		this.GUID = guid;
		this.ExtremityPosition1 = extremityPosition1;
		this.ExtremityPosition2 = extremityPosition2;
	}

	/// <summary>
	/// Takes the positions from the nodes, so neither node may be null; Load later replaces both
	/// nodes with the galaxy's nodes at those positions.
	/// </summary>
	public Link(GameEntityGUID guid, GameNode extremityNode1, GameNode extremityNode2) : this(guid, extremityNode1.NodePosition, extremityNode2.NodePosition)
	{
		this.ExtremityNode1 = extremityNode1;
		this.ExtremityNode2 = extremityNode2;
	}

	protected Link()
	{
	}

	public event EventHandler<EntityExplorationStateChangedEventArgs> ExplorationStateChanged;

	public GameEntityGUID GUID { get; protected set; }

	public NodePosition ExtremityPosition1 { get; protected set; }

	public NodePosition ExtremityPosition2 { get; protected set; }

	public GameNode ExtremityNode1 { get; private set; }

	public GameNode ExtremityNode2 { get; private set; }

	public EntityExploration Exploration { get; private set; }

	public StaticString Name
	{
		get
		{
			return this.MappingName;
		}
	}

	/// <summary>
	/// Virtual, so a subclass can change Name and the name TryResolve gives in one place.
	/// </summary>
	protected virtual StaticString MappingName
	{
		get
		{
			return Link.LinkMappingName;
		}
	}

	public bool TryResolve(out string mappingName)
	{
		mappingName = this.MappingName;
		return true;
	}

	public bool TryResolve(out InterpreterContext context)
	{
		context = new InterpreterContext();
		context.Register("GUID", this.GUID);
		return true;
	}

	public void Load(Galaxy galaxy)
	{
		this.ExtremityNode1 = galaxy.GetGameNode(this.ExtremityPosition1);
		this.ExtremityNode2 = galaxy.GetGameNode(this.ExtremityPosition2);
		if (this.Exploration == null)
		{
			// Sized to the galaxy's empire count and created only once; a second Load keeps the
			// existing record.
			this.Exploration = new EntityExploration(galaxy.EmpireCount);
		}

		this.Exploration.Load(this);
		// Removing each handler before adding it keeps a repeated Load from subscribing the same
		// handler twice.
		this.Exploration.OnStateChanged -= this.Exploration_OnStateChanged;
		this.Exploration.OnStateChanged += this.Exploration_OnStateChanged;
		this.ExtremityNode1.Exploration.OnStateChanged -= this.ExtremityExploration_OnStateChanged;
		this.ExtremityNode1.Exploration.OnStateChanged += this.ExtremityExploration_OnStateChanged;
		this.ExtremityNode2.Exploration.OnStateChanged -= this.ExtremityExploration_OnStateChanged;
		this.ExtremityNode2.Exploration.OnStateChanged += this.ExtremityExploration_OnStateChanged;
		// The extremities of a loaded game were read before the link heard them.
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService != null) ? (gameService.Game as Game) : null;
		// Stops at the shorter of the game's empire array and the galaxy's empire count; with no
		// game service or game, nothing is refreshed.
		for (int index = 0; game != null && index < game.Empires.Length && index < galaxy.EmpireCount; index++)
		{
			this.RefreshExplorationState(game.Empires[index]);
		}
	}

	public void Release()
	{
		if (this.Exploration != null)
		{
			this.Exploration.OnStateChanged -= this.Exploration_OnStateChanged;
			// Only the link's own handler is removed; the handlers added to the extremity nodes'
			// exploration are not removed here.
			this.Exploration.Release();
		}
	}

	public bool Connects(NodePosition position1, NodePosition position2)
	{
		// The order of the positions doesn't matter: a link from A to B also connects B to A.
		return (this.ExtremityPosition1 == position1 && this.ExtremityPosition2 == position2) || (this.ExtremityPosition1 == position2 && this.ExtremityPosition2 == position1);
	}

	/// <summary>
	/// The link is as explored as its less explored extremity, but partially revealed when only one
	/// extremity is revealed.
	/// </summary>
	public void RefreshExplorationState(Empire empire)
	{
		if (this.ExtremityNode1 == null || this.ExtremityNode2 == null || this.Exploration == null)
		{
			return;
		}

		EntityExploration.State state1 = this.ExtremityNode1.Exploration.GetState(empire);
		EntityExploration.State state2 = this.ExtremityNode2.Exploration.GetState(empire);
		EntityExploration.State lower = (state1 < state2) ? state1 : state2;
		EntityExploration.State higher = (state1 < state2) ? state2 : state1;
		// If one extremity is at least Revealed and the other is below PartiallyRevealed, the link
		// is PartiallyRevealed. Two Revealed extremities give Revealed. PartiallyRevealed with
		// Revealed gives PartiallyRevealed, the lower state. This relies on the enum's numeric
		// order.
		this.SetExplorationState(empire, (higher >= EntityExploration.State.Revealed && lower < EntityExploration.State.PartiallyRevealed) ? EntityExploration.State.PartiallyRevealed : lower);
	}

	/// <summary>
	/// Virtual, so a subclass can change or react to the state written for each empire.
	/// </summary>
	protected virtual void SetExplorationState(Empire empire, EntityExploration.State state)
	{
		this.Exploration.SetState(empire, state);
	}

	private void ExtremityExploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
	{
		// A change whose empire is not an Empire is ignored.
		Empire empire = e.Empire as Empire;
		if (empire != null)
		{
			this.RefreshExplorationState(empire);
		}
	}

	private void Exploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
	{
		// Raised again with the link as sender in place of the exploration record; the event
		// arguments pass through unchanged.
		if (this.ExplorationStateChanged != null)
		{
			this.ExplorationStateChanged(this, e);
		}
	}
}
