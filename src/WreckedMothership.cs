using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The wreck a destroyed mothership leaves on a game node, until a fleet reclaims it. A reclaim
/// in progress marks it so no second one starts; a completed reclaim marks it done.
/// </summary>
public class WreckedMothership : IGameEntity, ISerializable
{
	private GameEntityGUID mothershipGUID;
	private GameEntityGUID gameNodeGUID;

	public WreckedMothership(GameEntityGUID guid, Mothership mothership, GameNode gameNode)
	{
		this.GUID = guid;
		this.Mothership = mothership;
		this.GameNode = gameNode;
		this.mothershipGUID = (mothership != null) ? mothership.GUID : GameEntityGUID.Zero;
		this.gameNodeGUID = (gameNode != null) ? gameNode.GUID : GameEntityGUID.Zero;
	}

	// For serialization
	public WreckedMothership()
	{
	}

	public GameEntityGUID GUID { get; private set; }

	public Mothership Mothership { get; private set; }

	public GameNode GameNode { get; private set; }

	public bool IsInProgress { get; private set; }

	public bool IsCompleted { get; private set; }

	public void MarkAsInProgress()
	{
		this.IsInProgress = true;
	}

	public void MarkAsNoLongerInProgress()
	{
		this.IsInProgress = false;
	}

	public void MarkAsCompleted()
	{
		this.IsInProgress = false;
		this.IsCompleted = true;
	}

	/// <summary>
	/// After a saved game is read: the mothership and the node are found again by GUID.
	/// </summary>
	public void Load()
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service == null)
		{
			return;
		}

		Mothership mothership;
		if (this.Mothership == null && service.TryGetValue<Mothership>(this.mothershipGUID, out mothership))
		{
			this.Mothership = mothership;
		}

		GameNode gameNode;
		if (this.GameNode == null && service.TryGetValue<GameNode>(this.gameNodeGUID, out gameNode))
		{
			this.GameNode = gameNode;
		}

		if (this.Mothership == null)
		{
			Diagnostics.LogWarning("Wrecked mothership #{0} could not find its mothership #{1}.", new object[]
			{
				this.GUID,
				this.mothershipGUID
			});
		}
	}

	public void Release()
	{
		this.Mothership = null;
		this.GameNode = null;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.mothershipGUID = serializer.SerializeAttribute<GameEntityGUID>("MothershipGUID", this.mothershipGUID);
		this.gameNodeGUID = serializer.SerializeAttribute<GameEntityGUID>("GameNodeGUID", this.gameNodeGUID);
		this.IsCompleted = serializer.SerializeAttribute<bool>("IsCompleted", this.IsCompleted);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
