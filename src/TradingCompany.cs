/*
 * Models a trading company owned by an empire. It is either built with its definition and
 * headquarters, or created empty and filled by the serializer, after which Load resolves the
 * definition by name and the headquarters by GUID through the commerce department, then lets each
 * route load against this company. Routes sit in two lists, own and external, which the enumerator
 * and count join in that order. Income values are sums over ResourceIncome items, and the blockade
 * queries turn route path indices into game nodes through the positioning service.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A trading company an empire founded from a definition, with its headquarters structure.
/// </summary>
public class TradingCompany : SimulationObjectWrapper, IGameEntity
{
	/// <summary>
	/// Name of the descriptor Initialize looks up in the descriptor database and adds to this
	/// company.
	/// </summary>
	public static readonly StaticString ClassTradingCompany = new StaticString("ClassTradingCompany");

	/// <summary>
	/// Player-given name; when null or empty, LocalizedName falls back to the definition name, then
	/// the GUID.
	/// </summary>
	private string userName;

	/// <summary>
	/// Kept for the save: SerializeAttributes writes the live definition's name when one is set,
	/// else this stored value, and Load uses it to fetch the definition again.
	/// </summary>
	private string tradingCompanyDefinitionName;

	/// <summary>
	/// Same scheme for the headquarters: written from Headquarters when set, and matched by Load
	/// against the department's headquarters.
	/// </summary>
	private GameEntityGUID headquartersGUID;

	public TradingCompany(int ownedByEmpireIndex, GameEntityGUID guid, TradingCompanyDefinition tradingCompanyDefinition, TradingCompanyStructure headquarters) : base(new StaticString("TradingCompany#" + guid))
	{
		this.OwnedByEmpireIndex = ownedByEmpireIndex;
		this.GUID = guid;
		this.TradingCompanyDefinition = tradingCompanyDefinition;
		this.Headquarters = headquarters;
		this.TradingRoutes = new List<TradingRoute>();
		this.ExternalTradingRoutes = new List<TradingRoute>();
	}

	// A saved company is read into this one, then Load finds what it names.
	private TradingCompany()
	{
		this.TradingRoutes = new List<TradingRoute>();
		this.ExternalTradingRoutes = new List<TradingRoute>();
	}

	public GameEntityGUID GUID { get; private set; }

	public int OwnedByEmpireIndex { get; private set; }

	public TradingCompanyDefinition TradingCompanyDefinition { get; private set; }

	public TradingCompanyStructure Headquarters { get; set; }

	public bool IsLost { get; set; }

	public bool IsDisabled { get; set; }

	public bool IncomeDirty { get; set; }

	public int TurnsBeforeDestruction { get; set; }

	public Empire Empire { get; private set; }

	public NodePosition HeadquartersNodePosition
	{
		get
		{
			return (this.Headquarters != null) ? this.Headquarters.NodePosition : NodePosition.Invalid;
		}
	}

	public int Level { get; set; }

	public float Experience { get; set; }

	public float ExperienceThreshold { get; set; }

	public float PreviousExperienceThreshold { get; set; }

	// The routes to the owner's own subsidiaries.
	/// <summary>
	/// What the company brings in each turn, gathered from its trading routes.
	/// </summary>
	public ResourceIncome ResourceIncome { get; } = new ResourceIncome();

	public List<TradingRoute> TradingRoutes { get; private set; }

	// The routes to subsidiaries in other empires' systems.
	public List<TradingRoute> ExternalTradingRoutes { get; private set; }

	public int TradingRoutesCount
	{
		get
		{
			return this.TradingRoutes.Count + this.ExternalTradingRoutes.Count;
		}
	}

	/// <summary>
	/// Yields own routes first, then external ones, so Load and the subsidiary lookup cover both
	/// lists.
	/// </summary>
	public IEnumerable<TradingRoute> EnumerableTradingRoutes
	{
		get
		{
			for (int index = 0; index < this.TradingRoutes.Count; index++)
			{
				yield return this.TradingRoutes[index];
			}
			for (int index = 0; index < this.ExternalTradingRoutes.Count; index++)
			{
				yield return this.ExternalTradingRoutes[index];
			}
		}
	}

	public void Initialize(DepartmentOfCommerce departmentOfCommerce, int majorEmpiresCount)
	{
		// The as-cast leaves Empire null when the department's empire is not an Empire.
		this.Empire = departmentOfCommerce.Empire as Empire;
		this.AddDescriptor(Databases.GetDatabase<SimulationDescriptor>(false).GetValue(TradingCompany.ClassTradingCompany), false);
		this.IncomeDirty = true;
	}

	/// <summary>
	/// A loaded company finds its definition, its headquarters among the department's and its routes' structures.
	/// </summary>
	public void Load(DepartmentOfCommerce departmentOfCommerce)
	{
		this.Empire = departmentOfCommerce.Empire as Empire;
		this.TradingCompanyDefinition = Databases.GetDatabase<TradingCompanyDefinition>(false).GetValue(this.tradingCompanyDefinitionName);
		// There is no break: if several headquarters share the GUID the last one wins, and with
		// none Headquarters stays as it was.
		foreach (TradingCompanyStructure headquarters in departmentOfCommerce.EnumerableTradingCompanyHeadQuarters)
		{
			if (headquarters.GUID == this.headquartersGUID)
			{
				this.Headquarters = headquarters;
			}
		}
		// Runs after the definition and headquarters are resolved, so both are in place when each
		// route loads against this company.
		foreach (TradingRoute tradingRoute in this.EnumerableTradingRoutes)
		{
			tradingRoute.Load(this);
		}
		this.IncomeDirty = true;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Each call returns the read value when loading and the given value when saving, which is
		// why every field is reassigned from it.
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.OwnedByEmpireIndex = serializer.SerializeAttribute<int>("OwnedByEmpireIndex", this.OwnedByEmpireIndex);
		// A company whose definition was never resolved still writes its stored name, so a load
		// followed by a save keeps it.
		this.tradingCompanyDefinitionName = serializer.SerializeAttribute<string>("TradingCompanyDefinitionName", (this.TradingCompanyDefinition != null) ? this.TradingCompanyDefinition.Name.ToString() : this.tradingCompanyDefinitionName);
		this.headquartersGUID = serializer.SerializeAttribute<GameEntityGUID>("HeadquartersGUID", (this.Headquarters != null) ? this.Headquarters.GUID : this.headquartersGUID);
		// Null is written as empty, which LocalizedName treats the same as no user name.
		this.userName = serializer.SerializeAttribute<string>("UserName", this.userName ?? string.Empty);
		this.IsLost = serializer.SerializeAttribute<bool>("IsLost", this.IsLost);
		this.IsDisabled = serializer.SerializeAttribute<bool>("IsDisabled", this.IsDisabled);
		this.TurnsBeforeDestruction = serializer.SerializeAttribute<int>("TurnsBeforeDestruction", this.TurnsBeforeDestruction);
		this.Level = serializer.SerializeAttribute<int>("Level", this.Level);
		this.Experience = serializer.SerializeAttribute<float>("Experience", this.Experience);
		this.ExperienceThreshold = serializer.SerializeAttribute<float>("ExperienceThreshold", this.ExperienceThreshold);
		this.PreviousExperienceThreshold = serializer.SerializeAttribute<float>("PreviousExperienceThreshold", this.PreviousExperienceThreshold);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TradingRoutes = serializer.SerializeElement("TradingRoutes", this.TradingRoutes);
		this.ExternalTradingRoutes = serializer.SerializeElement("ExternalTradingRoutes", this.ExternalTradingRoutes);
	}

	public string LocalizedName
	{
		get
		{
			if (!string.IsNullOrEmpty(this.userName))
			{
				return this.userName;
			}

			return (this.TradingCompanyDefinition != null) ? this.TradingCompanyDefinition.Name.ToString() : this.GUID.ToString();
		}

		set
		{
			this.userName = value;
		}
	}

	public float DustIncome
	{
		get
		{
			// Sums every item for the empire money resource; for example two items of 3 and 4 give
			// 7.
			return this.GetIncome(SimulationProperties.Empire.EmpireMoney);
		}
	}

	public float ScienceIncome
	{
		get
		{
			return this.GetIncome(SimulationProperties.Empire.EmpireResearch);
		}
	}

	// The route, own or external, whose subsidiary is the given structure.
	public TradingRoute GetTradingRouteBySubsidiaryGUID(GameEntityGUID subsidiaryGUID)
	{
		// Scans own routes then external ones; the first match wins, routes without a subsidiary
		// are skipped, and null comes back when none matches.
		foreach (TradingRoute tradingRoute in this.EnumerableTradingRoutes)
		{
			if (tradingRoute.TradingCompanySubsidiaryStructure != null && tradingRoute.TradingCompanySubsidiaryStructure.GUID == subsidiaryGUID)
			{
				return tradingRoute;
			}
		}

		return null;
	}

	// The nodes where a soft blockade takes a share of a route's income.
	public List<GameNode> GetGameNodesWhereRoutesIncomeIsLeeched()
	{
		// A node counts only when soft-blockaded with a positive leech ratio; a ratio of zero is
		// ignored.
		return this.GetGameNodesOfRoutes(nodeInfo => nodeInfo.IsBeingSoftBlockaded && nodeInfo.EffectiveSoftBlockadeLeechRatio > 0f);
	}

	// The nodes where a hard blockade cuts a route, so it brings no income.
	public List<GameNode> GetGameNodesWhereRoutesIncomeIsNegated()
	{
		return this.GetGameNodesOfRoutes(nodeInfo => nodeInfo.IsBeingHardBlockaded);
	}

	private List<GameNode> GetGameNodesOfRoutes(System.Predicate<TradingRouteBlockadedNodeInfo> match)
	{
		List<GameNode> gameNodes = new List<GameNode>();
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		foreach (TradingRoute tradingRoute in this.TradingRoutes)
		{
			// Only own routes are scanned; a route lacking blockade info or a path adds nothing.
			if (tradingRoute.Blockade == null || tradingRoute.Blockade.NodeInfo == null || tradingRoute.Path == null)
			{
				continue;
			}

			// NodeInfo and Path are read in step, index i of one matching index i of the other,
			// and the loop stops at the shorter; for example 5 infos over a 4-node path check 4.
			for (int index = 0; index < tradingRoute.Blockade.NodeInfo.Length && index < tradingRoute.Path.Length; index++)
			{
				TradingRouteBlockadedNodeInfo nodeInfo = tradingRoute.Blockade.NodeInfo[index];
				if (nodeInfo != null && match(nodeInfo))
				{
					GameNode gameNode = positioningService.GetGameNode(tradingRoute.Path[index]);
					// Contains keeps each node once even when several routes or indices land on
					// it.
					if (gameNode != null && !gameNodes.Contains(gameNode))
					{
						gameNodes.Add(gameNode);
					}
				}
			}
		}

		return gameNodes;
	}

	private float GetIncome(StaticString resourceName)
	{
		float income = 0f;
		for (int index = 0; index < this.ResourceIncome.Items.Count; index++)
		{
			// Several items may name the same resource, so their amounts are added.
			if (this.ResourceIncome.Items[index].ResourceDefinitionName == resourceName)
			{
				income += this.ResourceIncome.Items[index].Amount;
			}
		}

		return income;
	}
}
