using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The garrison a star system or another entity keeps its docked ships in.
/// </summary>
public class Hangar : Garrison, ILocalManpowerHolder
{
	private float localManpowerStock;

	private GameEntityGUID ownerEntityGUID;

	// For the serializer, which reads the GUID.
	private Hangar() : this(GameEntityGUID.Zero)
	{
	}

	public Hangar(GameEntityGUID guid) : base(guid, new StaticString("Hangar#" + guid), ModifierForwardType.Default)
	{
	}

	public SimulationObjectWrapper OwnerEntity { get; set; }

	// A hangar stands where its owner stands.
	public override NodePosition NodePosition
	{
		get
		{
			INodePositionProvider owner = this.OwnerEntity as INodePositionProvider;
			return (owner != null) ? owner.NodePosition : base.NodePosition;
		}
		set
		{
			base.NodePosition = value;
		}
	}

	// A saved hangar keeps its owner's GUID; once loaded, it finds its owner (a colonized star system) by it.
	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		IGameEntity owner = this.OwnerEntity as IGameEntity;
		this.ownerEntityGUID = serializer.SerializeAttribute<GameEntityGUID>("OwnerEntityGUID", (owner != null) ? owner.GUID : GameEntityGUID.Zero);
	}

	public override void Load()
	{
		IGameEntity owner;
		if (this.OwnerEntity == null && Services.GetService<IGameEntityRepositoryService>().TryGetValue(this.ownerEntityGUID, out owner))
		{
			this.OwnerEntity = owner as SimulationObjectWrapper;
		}
		base.Load();
	}

	public float GetLocalManpowerStock()
	{
		return this.localManpowerStock;
	}

	// As in a fleet, the ships' manpower bounds the stock.
	public float GetMaximumLocalManpower()
	{
		return this.GetPropertyValue(SimulationProperties.Fleet.ShipManpowerStock);
	}

	public void SetLocalManpowerStock(float localManpower)
	{
		this.localManpowerStock = System.Math.Max(0f, System.Math.Min(localManpower, this.GetMaximumLocalManpower()));
	}
}
