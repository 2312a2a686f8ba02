/*
 * Models one trade link between a headquarters structure and a subsidiary structure along a path
 * of nodes, and computes both the income the link yields and the share that blockading empires
 * take from it. A route is built from GUIDs or deserialized, and then Load resolves those GUIDs
 * into structures and registers the route with both; Release undoes that registration. On update,
 * UpdateBlockade refreshes the per-node state held in TradingRouteBlockade, UpdateLengthModifier
 * evaluates a scripted length factor, and ComputeIncome combines both with the structures'
 * incomes. Income containers are created once per instance and are cleared and refilled in place
 * by each computation.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;

public class TradingRoute : ISerializable
{
	/// <summary>
	/// Set to true by the path constructor so the first update pass recomputes the blockade, and
	/// kept through save and load.
	/// </summary>
	public bool BlockadeDirty { get; set; }

	/// <summary>
	/// UpdateBlockade raises this flag while any soft blockade is active, so income is recomputed
	/// as long as a leech may apply.
	/// </summary>
	public bool IncomeDirty { get; set; }

	/// <summary>
	/// The fraction of raw income the owner keeps, from 0 to 1 after ComputeIncome. A value of -1
	/// means income was cleared and not recomputed, which includes a disabled route.
	/// </summary>
	public float IncomeEfficiency { get; private set; }

	public TradingCompany TradingCompany
	{
		get
		{
			return this.tradingCompany;
		}
	}

	/// <summary>
	/// Only the path constructor or deserialization creates this object. The parameterless
	/// constructor leaves it null, so IsBlockaded and the update methods need one of those first.
	/// </summary>
	public TradingRouteBlockade Blockade { get; private set; }

	public bool IsDisabled { get; set; }

	/// <summary>
	/// True when the last UpdateBlockade found a hard or soft blockade anywhere on the path.
	/// </summary>
	public bool IsBlockaded
	{
		get
		{
			return this.Blockade.IsBlockaded;
		}
	}

	/// <summary>
	/// Scales the combined structure income in ComputeRawResourceIncome. UpdateLengthModifier
	/// writes it, and it keeps its previous value when no script is loaded or the script throws.
	/// </summary>
	public float LengthModifier { get; set; }

	/// <summary>
	/// Holds node positions from the headquarters at index 0 to the subsidiary at the last index.
	/// The blockade's NodeInfo array is sized and indexed to match.
	/// </summary>
	public NodePosition[] Path
	{
		get
		{
			return this.path;
		}
		set
		{
			this.path = value;
		}
	}

	/// <summary>
	/// The owner's net income: raw income reduced by IncomeEfficiency.
	/// </summary>
	public ResourceIncome ResourceIncome
	{
		get
		{
			return this.resourceIncome;
		}
	}

	/// <summary>
	/// Combined structure income after the length and per-resource multipliers, before any blockade
	/// loss.
	/// </summary>
	public ResourceIncome RawResourceIncome
	{
		get
		{
			return this.rawResourceIncome;
		}
	}

	/// <summary>
	/// The sum of every leech taken during the last ComputeIncome, across all blockading empires.
	/// </summary>
	public ResourceIncome LeechedResourceIncome
	{
		get
		{
			return this.privateLeechedResourceIncome;
		}
	}

	/// <summary>
	/// Leeched income keyed by the index of the blockading empire.
	/// </summary>
	public Dictionary<int, ResourceIncome> LeechedIncomeByEmpireIndex
	{
		get
		{
			return this.leechedIncomeByEmpireIndex;
		}
	}

	/// <summary>
	/// Looked up on every access from the resolved structure's position, so Load must have set the
	/// structure.
	/// </summary>
	public GameNode TradingCompanyHeadquarterGameNode
	{
		get
		{
			return this.PositioningService.GetGameNode(this.TradingCompanyHeadquartersNodePosition);
		}
	}

	public GameNode TradingCompanySubsidiaryGameNode
	{
		get
		{
			return this.PositioningService.GetGameNode(this.TradingCompanySubsidiaryNodePosition);
		}
	}

	public NodePosition TradingCompanyHeadquartersNodePosition
	{
		get
		{
			return this.TradingCompanyHeadquartersStructure.NodePosition;
		}
	}

	public NodePosition TradingCompanySubsidiaryNodePosition
	{
		get
		{
			return this.TradingCompanySubsidiaryStructure.NodePosition;
		}
	}

	/// <summary>
	/// The setter also records the GUID so a save refers to this structure. Assigning null drops
	/// the reference but keeps the old GUID.
	/// </summary>
	public TradingCompanyStructure TradingCompanyHeadquartersStructure
	{
		get
		{
			return this.privateTradingCompanyHeadquartersStructure;
		}
		set
		{
			this.privateTradingCompanyHeadquartersStructure = value;
			if (value != null)
			{
				this.tradingCompanyHeadquartersStructureGUID = value.GUID;
			}
		}
	}

	public TradingCompanyStructure TradingCompanySubsidiaryStructure
	{
		get
		{
			return this.privateTradingCompanySubsidiaryStructure;
		}
		set
		{
			this.privateTradingCompanySubsidiaryStructure = value;
			if (value != null)
			{
				this.tradingCompanySubsidiaryStructureGUID = value.GUID;
			}
		}
	}

	/// <summary>
	/// Cached as a weak reference and fetched again from Services when it was never set or its
	/// target has been collected.
	/// </summary>
	private IPositioningService PositioningService
	{
		get
		{
			if (this.positioningService == null || this.positioningService.Target == null)
			{
				this.positioningService = Services.GetServiceWeakRef<IPositioningService>();
			}
			global::Game.AssertNotNull(this.positioningService);
			global::Game.AssertNotNull(this.positioningService.Target);
			return this.positioningService.Target;
		}
	}

	/// <summary>
	/// Empties the interpreter context shared by every route, dropping the values the last
	/// UpdateLengthModifier registered.
	/// </summary>
	public static void ClearStaticInterpreter()
	{
		if (TradingRoute.interpreterContext != null)
		{
			TradingRoute.interpreterContext.Clear();
		}
	}

	/// <summary>
	/// The path is set before Blockade is created because the blockade sizes its node array from
	/// it. The structures are resolved later by Load from the two GUIDs.
	/// </summary>
	public TradingRoute(NodePosition[] path, GameEntityGUID headquartersGUID, GameEntityGUID subsidiaryGUID) : this()
	{
		this.Path = path;
		this.tradingCompanyHeadquartersStructureGUID = headquartersGUID;
		this.tradingCompanySubsidiaryStructureGUID = subsidiaryGUID;
		this.Blockade = new TradingRouteBlockade(this);
		this.BlockadeDirty = true;
		this.ClearResourceIncome();
	}

	/// <summary>
	/// Used by deserialization. The serialize methods fill the fields, and Load is still needed to
	/// resolve the structures.
	/// </summary>
	public TradingRoute()
	{
	}

	/// <summary>
	/// Each field is passed to the serializer and then assigned what the serializer returns. Only
	/// the GUIDs of the structures are stored, not the structures.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.IncomeDirty = serializer.SerializeAttribute<bool>("IncomeDirty", this.IncomeDirty);
		this.BlockadeDirty = serializer.SerializeAttribute<bool>("BlockadeDirty", this.BlockadeDirty);
		this.IsDisabled = serializer.SerializeAttribute<bool>("IsDisabled", this.IsDisabled);
		this.LengthModifier = serializer.SerializeAttribute<float>("LengthModifier", this.LengthModifier);
		this.tradingCompanyHeadquartersStructureGUID = serializer.SerializeAttribute<GameEntityGUID>("HeadquartersStructureGUID", this.tradingCompanyHeadquartersStructureGUID);
		this.tradingCompanySubsidiaryStructureGUID = serializer.SerializeAttribute<GameEntityGUID>("SubsidiaryStructureGUID", this.tradingCompanySubsidiaryStructureGUID);
	}

	/// <summary>
	/// The total leeched income is not written here, so after a load it stays empty until
	/// ComputeIncome rebuilds it.
	/// </summary>
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.path = serializer.SerializeElement<NodePosition>("Path", this.path);
		this.resourceIncome = serializer.SerializeElement<global::ResourceIncome>("ResourceIncome", this.resourceIncome);
		this.leechedIncomeByEmpireIndex = serializer.SerializeElement<int, global::ResourceIncome>("LeechedIncomeByEmpireIndex", this.leechedIncomeByEmpireIndex);
		this.rawResourceIncome = serializer.SerializeElement<global::ResourceIncome>("RawResourceIncome", this.rawResourceIncome);
		this.Blockade = serializer.SerializeElement<TradingRouteBlockade>("Blockade", this.Blockade);
	}

	/// <summary>
	/// Resolves both GUIDs through the entity repository and adds this route to each structure's
	/// TradingRoutes, the reverse of Release. A GUID that cannot be found is logged, not thrown,
	/// and the other structure is still resolved.
	/// </summary>
	public void Load(TradingCompany tradingCompany)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(service);
		if (service.TryGetValue<TradingCompanyStructure>(this.tradingCompanyHeadquartersStructureGUID, out this.privateTradingCompanyHeadquartersStructure))
		{
			this.privateTradingCompanyHeadquartersStructure.TradingRoutes.Add(this);
		}
		else
		{
			global::Game.LogError("Could not retrieve entity #{0}", new object[]
			{
				this.tradingCompanyHeadquartersStructureGUID
			});
		}
		if (service.TryGetValue<TradingCompanyStructure>(this.tradingCompanySubsidiaryStructureGUID, out this.privateTradingCompanySubsidiaryStructure))
		{
			this.privateTradingCompanySubsidiaryStructure.TradingRoutes.Add(this);
		}
		else
		{
			global::Game.LogError("Could not retrieve entity #{0}", new object[]
			{
				this.tradingCompanySubsidiaryStructureGUID
			});
		}
		this.tradingCompany = tradingCompany;
	}

	/// <summary>
	/// Linear search that stops at the first path index equal to node and returns the blockade info
	/// at that index, or null when node is not on the path. For example, with path A, B, C and node
	/// B, the loop stops after index 1 and returns Blockade[1].
	/// </summary>
	public TradingRouteBlockadedNodeInfo FindBlockadeInfo(NodePosition node)
	{
		int nodeIndex = -1;
		int pathIndex = 0;
		while (pathIndex < this.path.Length && nodeIndex == -1)
		{
			if (node == this.path[pathIndex])
			{
				nodeIndex = pathIndex;
			}
			pathIndex++;
		}
		if (0 <= nodeIndex && nodeIndex < this.path.Length)
		{
			return this.Blockade[nodeIndex];
		}
		return null;
	}

	/// <summary>
	/// Takes a snapshot of each node's soft flag, recomputes the blockade, then sends a start or
	/// end event for each node whose flag changed. Events go out only when the route-wide soft flag
	/// also changed, so a blockade that moves between nodes while the route stays blockaded raises
	/// none.
	/// </summary>
	public void UpdateBlockade(Empire owner)
	{
		bool wasRouteSoftBlockaded = this.Blockade.IsBeingSoftBlockaded;
		bool[] wasNodeSoftBlockaded = new bool[this.Path.Length];
		if (this.Blockade != null)
		{
			for (int i = 0; i < this.Path.Length; i++)
			{
				wasNodeSoftBlockaded[i] = (this.Blockade[i] != null && this.Blockade[i].IsBeingSoftBlockaded);
			}
		}
		else
		{
			Array.Clear(wasNodeSoftBlockaded, 0, wasNodeSoftBlockaded.Length);
		}
		this.Blockade.UpdateBlockade(owner, this);
		if (wasRouteSoftBlockaded != this.Blockade.IsBeingSoftBlockaded)
		{
			for (int j = 0; j < this.Path.Length; j++)
			{
				bool isNodeSoftBlockaded = this.Blockade[j].IsBeingSoftBlockaded;
				if (wasNodeSoftBlockaded[j] != isNodeSoftBlockaded)
				{
					GameNode gameNode = this.PositioningService.GetGameNode(this.Path[j]);
					EventOnGameNode gameEvent = null;
					if (isNodeSoftBlockaded)
					{
						gameEvent = new EventTradingBlockade(owner, gameNode);
					}
					else
					{
						gameEvent = new EventTradingBlockadeEnded(owner, gameNode);
					}
					Services.GetService<IEventService>().Notify(gameEvent);
				}
			}
		}
		// This flag is only ever set here. The end of a blockade does not mark income dirty by
		// itself.
		if (this.Blockade.IsBeingSoftBlockaded)
		{
			this.IncomeDirty = true;
		}
	}

	/// <summary>
	/// Evaluates the commerce length-modifier script with PathLength and the company's simulation
	/// object as inputs, and stores the float result. Returns at once when no script is loaded. The
	/// shared static context is locked, cleared and refilled so each evaluation sees only this
	/// route's variables. A script exception is logged and leaves LengthModifier unchanged.
	/// </summary>
	public void UpdateLengthModifier(TradingCompany tradingCompany)
	{
		if (DepartmentOfCommerce.TradingRouteLengthModifierTokens == null)
		{
			return;
		}
		global::Game.AssertNotNull(this.Path);
		Cyrotor.Unity.Framework.InterpreterContext interpreterContext = TradingRoute.interpreterContext;
		lock (interpreterContext)
		{
			TradingRoute.interpreterContext.Clear();
			TradingRoute.interpreterContext.Register("PathLength", this.Path.Length);
			TradingRoute.interpreterContext.Register("TradingCompany", tradingCompany.SimulationObject);
			try
			{
				this.LengthModifier = (float)Cyrotor.Unity.Framework.Interpreter.Execute(DepartmentOfCommerce.TradingRouteLengthModifierTokens, TradingRoute.interpreterContext);
			}
			catch (Exception ex)
			{
				global::Game.LogException(ex);
			}
		}
	}

	/// <summary>
	/// Rebuilds all income from scratch. A soft blockade on the headquarters wins over one on the
	/// subsidiary, and either takes its full potential ratio and leaves the owner nothing.
	/// Otherwise interior nodes leech in path order, each capped by what remains.
	/// </summary>
	public void ComputeIncome()
	{
		this.ClearResourceIncome();
		if (this.IsDisabled)
		{
			return;
		}
		this.ComputeRawResourceIncome();
		float incomeEfficiency = 1f;
		if (this.Blockade.IsBeingSoftBlockaded)
		{
			TradingRouteBlockadedNodeInfo tradingRouteBlockadedNodeInfo = null;
			if (this.Blockade.IsBeingSoftBlockadedOnHQ)
			{
				tradingRouteBlockadedNodeInfo = this.Blockade.HeadquarterInfo;
			}
			else if (this.Blockade.IsBeingSoftBlockadedOnSubsidiary)
			{
				tradingRouteBlockadedNodeInfo = this.Blockade.SubsidiaryInfo;
			}
			if (tradingRouteBlockadedNodeInfo != null)
			{
				tradingRouteBlockadedNodeInfo.EffectiveSoftBlockadeLeechRatio = tradingRouteBlockadedNodeInfo.PotentialSoftBlockadeLeechRatio;
				this.SetLeechedIncome(tradingRouteBlockadedNodeInfo.LostIncome, tradingRouteBlockadedNodeInfo.IsBeingSoftBlockadedByEmpireIndex, tradingRouteBlockadedNodeInfo.EffectiveSoftBlockadeLeechRatio);
				// An endpoint blockade cuts the owner's share to zero even when its leech ratio is
				// below 1.
				incomeEfficiency = 0f;
			}
			else
			{
				// Skips both endpoints. For example, interior ratios of 0.3, 0.5 and 0.4 leech
				// 0.3, 0.5 and then only 0.2, which leaves efficiency at 0 and ends the loop.
				for (int i = 1; i < this.Blockade.NodeInfo.Length - 1; i++)
				{
					tradingRouteBlockadedNodeInfo = this.Blockade.NodeInfo[i];
					if (tradingRouteBlockadedNodeInfo != null && tradingRouteBlockadedNodeInfo.IsBeingSoftBlockaded)
					{
						float effectiveLeechRatio = Math.Min(tradingRouteBlockadedNodeInfo.PotentialSoftBlockadeLeechRatio, incomeEfficiency);
						if (effectiveLeechRatio > 0f)
						{
							tradingRouteBlockadedNodeInfo.EffectiveSoftBlockadeLeechRatio = effectiveLeechRatio;
							this.SetLeechedIncome(tradingRouteBlockadedNodeInfo.LostIncome, tradingRouteBlockadedNodeInfo.IsBeingSoftBlockadedByEmpireIndex, effectiveLeechRatio);
							incomeEfficiency -= effectiveLeechRatio;
							if (incomeEfficiency <= 0f)
							{
								break;
							}
						}
					}
				}
			}
		}
		this.IncomeEfficiency = incomeEfficiency;
		this.ResourceIncome.Set(this.RawResourceIncome, incomeEfficiency);
	}

	/// <summary>
	/// Flags every colonized star system on any path node, both endpoints included, so each one
	/// recomputes its intermediate trading route income.
	/// </summary>
	public void MarkPathAsDirty()
	{
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		global::Game.AssertNotNull(service);
		for (int i = 0; i < this.Path.Length; i++)
		{
			foreach (ColonizedStarSystem colonizedStarSystem in service.GetValues(this.Path[i]))
			{
				colonizedStarSystem.IntermediateTradingRouteIncomeDirty = true;
			}
		}
	}

	/// <summary>
	/// Detaches the route from its company and from both structures. Nulling through the setters
	/// leaves the stored GUIDs in place.
	/// </summary>
	public void Release()
	{
		this.tradingCompany = null;
		if (this.TradingCompanyHeadquartersStructure != null)
		{
			this.TradingCompanyHeadquartersStructure.TradingRoutes.Remove(this);
			this.TradingCompanyHeadquartersStructure = null;
		}
		if (this.TradingCompanySubsidiaryStructure != null)
		{
			this.TradingCompanySubsidiaryStructure.TradingRoutes.Remove(this);
			this.TradingCompanySubsidiaryStructure = null;
		}
	}

	/// <summary>
	/// Shows a question mark for a company or node that is not resolved.
	/// </summary>
	public override string ToString()
	{
		return string.Format("Empire#{0}'s TradeRoute ({1} -> {2})", (this.TradingCompany != null) ? this.TradingCompany.OwnedByEmpireIndex.ToString() : "?", (this.TradingCompanyHeadquarterGameNode != null) ? this.TradingCompanyHeadquarterGameNode.LocalizedName : "?", (this.TradingCompanySubsidiaryGameNode != null) ? this.TradingCompanySubsidiaryGameNode.LocalizedName : "?");
	}

	/// <summary>
	/// Sums both structures' incomes and scales the total by LengthModifier. Then each listed
	/// resource that is present is scaled by the company property at the same index of the parallel
	/// property-name array. For example, 10 plus 6 of a resource at length 1.5 gives 24, and a
	/// property of 0.5 gives 12. Load must have set the company first.
	/// </summary>
	private void ComputeRawResourceIncome()
	{
		this.RawResourceIncome.ClearItems();
		this.RawResourceIncome.Add(this.TradingCompanyHeadquartersStructure.ResourceIncome);
		this.RawResourceIncome.Add(this.TradingCompanySubsidiaryStructure.ResourceIncome);
		this.RawResourceIncome.Multiply(this.LengthModifier);
		for (int i = 0; i < DepartmentOfCommerce.TradingRouteIncomeResources.Length; i++)
		{
			StaticString item = DepartmentOfCommerce.TradingRouteIncomeResources[i];
			if (this.RawResourceIncome.ContainsItem(item))
			{
				StaticString tradingRouteIncomeEfficiency = DepartmentOfCommerce.TradingRouteIncomeEfficiencyPropertyNames[i];
				float propertyValue = this.tradingCompany.GetPropertyValue(tradingRouteIncomeEfficiency);
				this.RawResourceIncome.Multiply(item, propertyValue);
			}
		}
	}

	/// <summary>
	/// Fills the node's LostIncome with raw income scaled by leechRatio, then adds it to the
	/// empire's entry and to the total. An empire's first leech stores that LostIncome object
	/// itself, so leeches from later nodes by the same empire are added into it.
	/// </summary>
	private void SetLeechedIncome(global::ResourceIncome leechedIncome, int empireIndex, float leechRatio)
	{
		global::Game.Assert(empireIndex != -1, "Invalid trade route leeching empire index");
		global::Game.Assert(leechRatio >= 0f, "Invalid trade route leech ratio: {0}", new object[]
		{
			leechRatio
		});
		leechedIncome.Set(this.RawResourceIncome, leechRatio);
		if (this.LeechedIncomeByEmpireIndex.ContainsKey(empireIndex))
		{
			this.LeechedIncomeByEmpireIndex[empireIndex].Add(leechedIncome);
		}
		else
		{
			this.LeechedIncomeByEmpireIndex[empireIndex] = leechedIncome;
		}
		this.privateLeechedResourceIncome.Add(leechedIncome);
	}

	/// <summary>
	/// Empties the containers in place, so objects already returned by the properties show the
	/// cleared state.
	/// </summary>
	private void ClearResourceIncome()
	{
		this.IncomeEfficiency = -1f;
		this.resourceIncome.ClearItems();
		this.rawResourceIncome.ClearItems();
		this.leechedIncomeByEmpireIndex.Clear();
		this.privateLeechedResourceIncome.ClearItems();
	}

	private GameEntityGUID tradingCompanyHeadquartersStructureGUID;

	private GameEntityGUID tradingCompanySubsidiaryStructureGUID;

	private TradingCompanyStructure privateTradingCompanyHeadquartersStructure;

	private TradingCompanyStructure privateTradingCompanySubsidiaryStructure;

	private Cyrotor.WeakReference<IPositioningService> positioningService;

	private TradingCompany tradingCompany;

	private NodePosition[] path;

	private global::ResourceIncome resourceIncome = new global::ResourceIncome();

	private global::ResourceIncome rawResourceIncome = new global::ResourceIncome();

	private global::ResourceIncome privateLeechedResourceIncome = new global::ResourceIncome();

	private Dictionary<int, global::ResourceIncome> leechedIncomeByEmpireIndex = new Dictionary<int, global::ResourceIncome>();

	/// <summary>
	/// Shared by every route and guarded by the lock in UpdateLengthModifier.
	/// </summary>
	private static Cyrotor.Unity.Framework.InterpreterContext interpreterContext = new Cyrotor.Unity.Framework.InterpreterContext();
}
