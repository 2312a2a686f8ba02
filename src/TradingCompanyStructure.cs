using System.Collections.Generic;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// A trading company building on a star system: the headquarters or a subsidiary. It is carried by
/// a supporting entity (the system, or the mothership exploiting it), earns an income from its
/// node, and anchors the trading routes that start or end on it. When its support is lost it
/// counts down to its destruction.
/// </summary>
public class TradingCompanyStructure : IGameEntity, ISerializable
{
	private List<TradingRoute> tradingRoutes = new List<TradingRoute>();
	private global::ResourceIncome resourceIncome = new global::ResourceIncome();

	public TradingCompanyStructure(TradingCompanyStructureType tradingCompanyStructureType, GameEntityGUID guid, NodePosition nodePosition, int turnBuilt, int empireOwnerIndex, GameEntityGUID improvementGUID)
	{
		this.TradingCompanyStructureType = tradingCompanyStructureType;
		this.GUID = guid;
		this.NodePosition = nodePosition;
		this.TurnBuilt = turnBuilt;
		this.EmpireOwnerIndex = empireOwnerIndex;
		this.ImprovementGUID = improvementGUID;
		this.IncomeDirty = true;
	}

	// For serialization
	public TradingCompanyStructure()
	{
	}

	public GameEntityGUID GUID { get; private set; }

	public TradingCompanyStructureType TradingCompanyStructureType { get; private set; }

	public NodePosition NodePosition { get; set; }

	public int TurnBuilt { get; private set; }

	public int EmpireOwnerIndex { get; private set; }

	/// <summary>
	/// The star system improvement that stands for this structure on its system.
	/// </summary>
	public GameEntityGUID ImprovementGUID { get; set; }

	/// <summary>
	/// The colonized star system, or the mothership, the structure stands on.
	/// </summary>
	public GameEntityGUID SupportingGameEntityGUID { get; set; }

	public bool IsLost { get; set; }

	public bool IsDisabled { get; set; }

	public int TurnsBeforeDestruction { get; set; }

	public bool IncomeDirty { get; set; }

	/// <summary>
	/// Set for the one update pass in which the income changed, so routes of other empires see it.
	/// </summary>
	public bool IncomeDirtyForExternals { get; set; }

	public global::ResourceIncome ResourceIncome
	{
		get
		{
			return this.resourceIncome;
		}
	}

	public List<TradingRoute> TradingRoutes
	{
		get
		{
			return this.tradingRoutes;
		}
	}

	public IGameEntity GetSupportingEntity()
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (service == null || !this.SupportingGameEntityGUID.IsValid || !service.TryGetValue(this.SupportingGameEntityGUID, out gameEntity))
		{
			return null;
		}

		return gameEntity;
	}

	public Empire GetOwnerEmpire()
	{
		IGameService service = Services.GetService<IGameService>();
		Game game = (service != null) ? (service.Game as Game) : null;
		if (game == null || this.EmpireOwnerIndex < 0 || this.EmpireOwnerIndex >= game.Empires.Length)
		{
			return null;
		}

		return game.Empires[this.EmpireOwnerIndex];
	}

	/// <summary>
	/// Every route on this structure is disabled and let go of both its ends.
	/// </summary>
	public void DestroyTradingRoutes()
	{
		TradingRoute[] routes = this.tradingRoutes.ToArray();
		for (int i = 0; i < routes.Length; i++)
		{
			routes[i].IsDisabled = true;
			routes[i].Release();
		}

		this.tradingRoutes.Clear();
	}

	public void Release()
	{
		this.DestroyTradingRoutes();
		this.resourceIncome.ClearItems();
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.TradingCompanyStructureType = serializer.SerializeAttribute<TradingCompanyStructureType>("Type", this.TradingCompanyStructureType);
		this.TurnBuilt = serializer.SerializeAttribute<int>("TurnBuilt", this.TurnBuilt);
		this.EmpireOwnerIndex = serializer.SerializeAttribute<int>("EmpireOwnerIndex", this.EmpireOwnerIndex);
		this.ImprovementGUID = serializer.SerializeAttribute<GameEntityGUID>("ImprovementGUID", this.ImprovementGUID);
		this.SupportingGameEntityGUID = serializer.SerializeAttribute<GameEntityGUID>("SupportingGameEntityGUID", this.SupportingGameEntityGUID);
		this.IsLost = serializer.SerializeAttribute<bool>("IsLost", this.IsLost);
		this.IsDisabled = serializer.SerializeAttribute<bool>("IsDisabled", this.IsDisabled);
		this.TurnsBeforeDestruction = serializer.SerializeAttribute<int>("TurnsBeforeDestruction", this.TurnsBeforeDestruction);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.NodePosition = serializer.SerializeElement<NodePosition>("NodePosition", this.NodePosition);
		this.resourceIncome = serializer.SerializeElement<global::ResourceIncome>("ResourceIncome", this.resourceIncome);
		if (this.resourceIncome == null)
		{
			this.resourceIncome = new global::ResourceIncome();
		}

		// Income is recomputed after loading rather than trusted from the save.
		this.IncomeDirty = true;
	}
}
