/*
 * Abstract base for hacking status events on a game node, which can also record the operation's
 * start node, target node and GUID.
 */
using Cyrotor.Unity.Game;

public abstract class EventHackingStatusChanged : EventOnGameNode
{
	public GameNode StartNode { get; private set; }

	public GameNode TargetNode { get; private set; }

	public GameEntityGUID HackingOperationGUID { get; private set; }

	/// <summary>
	/// Events are shown by default, and subclasses override this to hide themselves, as the
	/// node-step event does when no progress is needed.
	/// </summary>
	public virtual bool Hidden
	{
		get
		{
			return false;
		}
	}

	public EventHackingStatusChanged(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, GameNode gameNode, GameNode startNode, GameNode targetNode, GameEntityGUID hackingOperationGUID)
		: base(empire, instigator, gameNode)
	{
		this.StartNode = startNode;
		this.TargetNode = targetNode;
		this.HackingOperationGUID = hackingOperationGUID;
	}

	/// <summary>
	/// Works like the first constructor without an instigator, so the base is built from the empire
	/// and node only.
	/// </summary>
	public EventHackingStatusChanged(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, GameNode startNode, GameNode targetNode, GameEntityGUID hackingOperationGUID)
		: base(empire, gameNode)
	{
		this.StartNode = startNode;
		this.TargetNode = targetNode;
		this.HackingOperationGUID = hackingOperationGUID;
	}

	/// <summary>
	/// This constructor and the next one leave StartNode, TargetNode and HackingOperationGUID at
	/// their default values.
	/// </summary>
	public EventHackingStatusChanged(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, GameNode gameNode) : base(empire, instigator, gameNode) { }

	public EventHackingStatusChanged(Cyrotor.Unity.Game.Empire empire, GameNode gameNode) : base(empire, gameNode) { }
}
