/*
 * Runs one empire's trading companies, their trade routes and the marketplace orders that buy,
 * sell or advertise tradables. When a headquarters or subsidiary improvement finishes building,
 * its node is queued and posted as a create order at server turn end. The order's preprocessor
 * validates it and fills in GUIDs or prices, and the matching processor reads those fields to
 * apply the change. A new or changed structure then triggers route creation through pathfinding
 * from each headquarters to every usable subsidiary, including subsidiaries of empires that share
 * branches. On each client update, UpdateTradingRoutes recomputes income for whatever the dirty
 * flags and the per-pass node lists mark, and writes the totals into empire and company simulation
 * properties. Turn passes registered at initialization count down lost structures, convert route
 * income into experience and company slots, and flush pending orders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Each attribute binds an order type to a name, and that name is the prefix of a Preprocessor and
/// Processor method pair in this class. The preprocessor returns false to reject the order.
/// Otherwise it writes computed values onto the order, such as Price, GUIDs or ResourceStocks,
/// which the processor later reads instead of recomputing.
/// </summary>
[OrderProcessor(typeof(OrderBuyoutTradable), "BuyoutTradable")]
[OrderProcessor(typeof(OrderBuyoutTradingCompanyImprovement), "BuyoutTradingCompanyImprovement")]
[OrderProcessor(typeof(OrderChangeTradingCompanyName), "ChangeTradingCompanyName")]
[OrderProcessor(typeof(OrderCreateTradingCompany), "CreateTradingCompany")]
[OrderProcessor(typeof(OrderCreateTradingCompanySubsidiary), "CreateTradingCompanySubsidiary")]
[OrderProcessor(typeof(OrderPostMarketplaceAdvertisement), "PostMarketplaceAdvertisement")]
[OrderProcessor(typeof(OrderSelloutTradableHero), "SelloutTradableHero")]
[OrderProcessor(typeof(OrderSelloutTradableResource), "SelloutTradableResource")]
[OrderProcessor(typeof(OrderSelloutTradableShips), "SelloutTradableShips")]
[SerializationVersion(1u)]
public class DepartmentOfCommerce : Agency, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>
{
	public static readonly StaticString TradingFeatureTechnologyReferenceName = "TechnologyTrade1";

	/// <summary>
	/// Converter name passed to DepartmentOfTheTreasury.TryConvertCostTo when the end-of-turn pass
	/// turns trading route income into experience.
	/// </summary>
	public static readonly StaticString IncomeToExperienceConverterName = "TradingRouteExperienceGain";

	/// <summary>
	/// There are 26 resource names. The position of each one is shared with the two derived
	/// property-name arrays built in the static constructor, so inserting or reordering an entry
	/// shifts all three together.
	/// </summary>
	public static readonly StaticString[] TradingRouteIncomeResources = new StaticString[26]
	{
		SimulationProperties.Empire.EmpireMoney,
		SimulationProperties.Empire.EmpireResearch,
		"Luxury1",
		"Luxury2",
		"Luxury3",
		"Luxury4",
		"Luxury5",
		"Luxury6",
		"Luxury7",
		"Luxury8",
		"Luxury9",
		"Luxury10",
		"Luxury11",
		"Luxury12",
		"Luxury13",
		"Luxury14",
		"Luxury15",
		"Luxury16",
		"Luxury17",
		"Luxury18",
		"Luxury19",
		"Luxury20",
		"Luxury21",
		"Luxury22",
		"Luxury23",
		"Luxury24"
	};

	/// <summary>
	/// Filled by the static constructor, one entry per TradingRouteIncomeResources entry at the
	/// same index.
	/// </summary>
	public static readonly StaticString[] TradingRouteIncomeEfficiencyPropertyNames;

	/// <summary>
	/// Empire property names read by the experience pass and written by
	/// ClearEmpireTradingCompaniesSimulation and UpdateEmpireTradingCompaniesSimulation, which
	/// rebuild the same prefix inline.
	/// </summary>
	public static readonly StaticString[] TradingRouteIncomePropertyNames;

	/// <summary>
	/// Number of end-of-turn passes a lost structure survives before it is destroyed. The field is
	/// static, so every empire shares it, and OnLoadGame overwrites it from the registry, keeping
	/// the current value as the default.
	/// </summary>
	public static int TradingCompanyStructureDestructionDelay = 10;

	/// <summary>
	/// Cached weak reference, resolved again by the EventService getter whenever it is missing or
	/// its target has been collected.
	/// </summary>
	private Cyrotor.WeakReference<IEventService> eventService;

	/// <summary>
	/// Owned trading companies. Each company is created together with exactly one headquarters
	/// structure in tradingCompanyHeadquarters and is removed when that headquarters is destroyed.
	/// </summary>
	private List<TradingCompany> tradingCompanies;

	private List<TradingCompanyStructure> tradingCompanyHeadquarters;

	/// <summary>
	/// Subsidiary structures owned by this empire. Every owned company tries to build one route to
	/// each of them.
	/// </summary>
	private List<TradingCompanyStructure> tradingCompanySubsidiaries;

	/// <summary>
	/// Nodes whose structure income was recomputed during the current UpdateTradingRoutes pass. The
	/// list is cleared at the start of each pass and read by UpdateTradingRoute to find routes
	/// whose endpoint income changed.
	/// </summary>
	private List<NodePosition> nodesOnWhichAStructureIncomeUpdated;

	/// <summary>
	/// Distinct nodes on the path of any route whose income was recomputed in the current pass.
	/// After the simulation update, each of these game nodes is told that its route income was
	/// refreshed.
	/// </summary>
	private List<NodePosition> nodesOnWhichARouteIncomeUpdated;

	/// <summary>
	/// Nodes that are guarded and carry at least one of this empire's routes. The list is
	/// maintained by UpdateBlockadeOnNode and serialized only from version 1 onward.
	/// </summary>
	private List<NodePosition> nodesBlockaded;

	/// <summary>
	/// Created lazily by the TradingCompanies getter as a read-only view over the list.
	/// </summary>
	private ReadOnlyCollection<TradingCompany> tradingCompaniesReadOnly;

	/// <summary>
	/// Scratch list that FillAvailableExternalSubsidiaries fills.
	/// GetAvailableExternalSubsidiariesCount and CreateAndDestroyExternalRoutes both clear it when
	/// they finish, so it is empty between calls.
	/// </summary>
	private List<TradingCompanyStructure> externalStructuresCache;

	/// <summary>
	/// One interpreter context shared by every formula evaluation in this class. Each user locks
	/// it, clears it and registers its own variables before executing, so concurrent evaluations
	/// cannot mix variables.
	/// </summary>
	private InterpreterContext interpreterContext;

	/// <summary>
	/// Tokens of the route length modifier formula, set in OnLoadGame. The field is static and
	/// shared by all empires.
	/// </summary>
	public static object[] TradingRouteLengthModifierTokens = null;

	/// <summary>
	/// Nodes where a headquarters improvement finished building. They are turned into
	/// OrderCreateTradingCompany orders and cleared by the SendCommercePendingOrders pass.
	/// </summary>
	private List<NodePosition> pendingTradingCompanyLocations;

	/// <summary>
	/// Same as pendingTradingCompanyLocations, but for subsidiary improvements and
	/// OrderCreateTradingCompanySubsidiary.
	/// </summary>
	private List<NodePosition> pendingTradingCompanySubsidiaryLocations;

	/// <summary>
	/// Improvement definition name that a non-ghost system must hold before a headquarters can be
	/// placed there, and whose GUID the headquarters structure records.
	/// </summary>
	public static readonly StaticString StarSystemImprovementTradingCompanyHeadquarters = "StarSystemImprovementTradingCompanyHeadquarters";

	public static readonly StaticString StarSystemImprovementTradingCompanySubsidiary = "StarSystemImprovementTradingCompanySubsidiary";

	/// <summary>
	/// Reverse Polish tokens set in OnLoadGame. If they are null, GetExperienceThreshold returns
	/// float.MaxValue and no company can level up.
	/// </summary>
	public object[] TradingRoutesExperienceThresholdTokens;

	/// <summary>
	/// Tokens for the income threshold that unlocks headquarters slots. If they are null,
	/// UpdateNumberOfAvailableCompanies does nothing.
	/// </summary>
	public object[] TradingRoutesIncomeThresholdTokens;

	/// <summary>
	/// Tokens for the per-company income multiplier applied in ComputeTradingCompanyIncome.
	/// </summary>
	public object[] TradingCompanyIncomeMultiplierTokens;

	/// <summary>
	/// Backing field for HasAccessToMarketplace. It is serialized as an attribute, so a loaded
	/// value skips the change event.
	/// </summary>
	private bool privateHasAccessToMarketplace;

	private bool privateHasAccessToTradingCompanies;

	private SimulationObjectWrapper simulationObjectWrapper;

	/// <summary>
	/// Set once the empire's base wormhole speed is above zero. It widens neighbour and proximity
	/// checks and, when it first turns on, triggers a rebuild of routes.
	/// </summary>
	private bool empireHasWormholeTechnology;

	/// <summary>
	/// Serialized flag that makes the one free headquarters slot in
	/// OnTradingCompaniesAvailabilityChanged a one-time grant.
	/// </summary>
	private bool tradingCompanyHeadquartersRewarded;

	private IColonizedStarSystemRepositoryService systemRepositoryService;

	private DepartmentOfIndustry departmentOfIndustry;

	private DepartmentOfScience departmentOfScience;

	private DepartmentOfTheInterior departmentOfTheInterior;

	/// <summary>
	/// Other empires' departments whose structure changes this instance subscribes to in
	/// OnLoadGame. The list is kept so OnRelease can unsubscribe.
	/// </summary>
	private List<DepartmentOfCommerce> otherDepartments;

	/// <summary>
	/// Builds the two parallel name arrays. For the "Luxury1" entry, index 2 becomes
	/// "TradingRouteIncomeEfficiency_Luxury1" and "TradingRouteIncome_Luxury1".
	/// </summary>
	static DepartmentOfCommerce()
	{
		TradingRouteIncomeEfficiencyPropertyNames = new StaticString[TradingRouteIncomeResources.Length];
		TradingRouteIncomePropertyNames = new StaticString[TradingRouteIncomeResources.Length];
		for (int i = 0; i < TradingRouteIncomeResources.Length; i++)
		{
			TradingRouteIncomeEfficiencyPropertyNames[i] = "TradingRouteIncomeEfficiency_" + (string)TradingRouteIncomeResources[i];
			TradingRouteIncomePropertyNames[i] = "TradingRouteIncome_" + (string)TradingRouteIncomeResources[i];
		}
	}

	public event EventHandler<TradingCompanyCollectionChangeEventArgs> TradingCompanyCollectionChange;

	public event EventHandler<TradingCompanyCreatedEventArgs> TradingCompanyCreated;

	public event EventHandler<TradingCompanyDestroyedEventArgs> TradingCompanyDestroyed;

	public event EventHandler<TradingCompanyStructureCollectionChangedEventArgs> TradingCompanyStructureCollectionChanged;

	public event EventHandler<EventArgs> TradingCompanyIncomeUpdated;

	/// <summary>
	/// Read-only view over the live company list, so callers see additions and removals but cannot
	/// change the list.
	/// </summary>
	public ReadOnlyCollection<TradingCompany> TradingCompanies
	{
		get
		{
			if (tradingCompaniesReadOnly == null)
			{
				tradingCompaniesReadOnly = tradingCompanies.AsReadOnly();
			}
			return tradingCompaniesReadOnly;
		}
	}

	/// <summary>
	/// Lazy iterator that reads Count again on every step, so it only walks entries present while
	/// it is being enumerated.
	/// </summary>
	public IEnumerable<TradingCompanyStructure> EnumerableTradingCompanyHeadQuarters
	{
		get
		{
			int headquarterIndex = 0;
			while (headquarterIndex < tradingCompanyHeadquarters.Count)
			{
				yield return tradingCompanyHeadquarters[headquarterIndex];
				headquarterIndex++;
			}
		}
	}

	public IEnumerable<TradingCompanyStructure> EnumerableTradingCompanySubsidiaries
	{
		get
		{
			int subsidiaryIndex = 0;
			while (subsidiaryIndex < tradingCompanySubsidiaries.Count)
			{
				yield return tradingCompanySubsidiaries[subsidiaryIndex];
				subsidiaryIndex++;
			}
		}
	}

	/// <summary>
	/// Yields all headquarters first, then all subsidiaries, both by index over the live lists.
	/// </summary>
	public IEnumerable<TradingCompanyStructure> EnumerableTradingCompanyStructures
	{
		get
		{
			int headquarterIndex = 0;
			while (headquarterIndex < tradingCompanyHeadquarters.Count)
			{
				yield return tradingCompanyHeadquarters[headquarterIndex];
				headquarterIndex++;
			}
			int subsidiaryIndex = 0;
			while (subsidiaryIndex < tradingCompanySubsidiaries.Count)
			{
				yield return tradingCompanySubsidiaries[subsidiaryIndex];
				subsidiaryIndex++;
			}
		}
	}

	/// <summary>
	/// When true, the next UpdateTradingRoutes re-evaluates the blockade of every route, not only
	/// the routes flagged BlockadeDirty. The same pass then resets it to false.
	/// </summary>
	public bool AllRoutesBlockadeDirty { get; set; }

	/// <summary>
	/// Set when a headquarters is destroyed so the next UpdateTradingRoutes rebuilds the income
	/// simulation even if no route income changed. That pass clears it.
	/// </summary>
	public bool SimulationDirty { get; private set; }

	private IEventService EventService
	{
		get
		{
			if (eventService == null || eventService.Target == null)
			{
				eventService = Services.GetServiceWeakRef<IEventService>();
				Diagnostics.Assert(eventService != null && eventService.Target != null);
			}
			return eventService.Target;
		}
	}

	public event EventHandler<EventArgs> MarketplaceFeatureAvailabilityChanged;

	public event EventHandler<EventArgs> TradingFeatureAvailabilityChanged;

	/// <summary>
	/// Lazy search across all major empires. It yields every route of every department that has the
	/// node on its path, filtered by mustBeActive as in GetTradingRoutesPassingThroughNode.
	/// </summary>
	public static IEnumerable<TradingRoute> GetAllTradingRoutesPassingThroughNode(NodePosition nodePosition, bool mustBeActive = false)
	{
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.AssertNotNull(gameService);
		Game game = gameService.Game as Game;
		Diagnostics.AssertNotNull(game);
		IEnumerator<MajorEmpire> enumerator = game.EnumerableMajorEmpires.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				Empire empire = enumerator.Current;
				DepartmentOfCommerce department = empire.GetAgency<DepartmentOfCommerce>();
				Diagnostics.AssertNotNull(department);
				foreach (TradingRoute tradingRoute in department.GetTradingRoutesPassingThroughNode(nodePosition, mustBeActive))
				{
					yield return tradingRoute;
				}
			}
		}
		finally
		{
			((IDisposable)enumerator).Dispose();
		}
	}

	/// <summary>
	/// Walks both lists backwards because DestroyTradingCompanyStructure removes the structure from
	/// its list, which would otherwise shift the following items under the loop.
	/// </summary>
	public void DestroyTradingCompanyStructuresAtNodePosition(NodePosition nodePosition)
	{
		for (int i = tradingCompanyHeadquarters.Count - 1; i >= 0; i--)
		{
			TradingCompanyStructure tradingCompanyStructure = tradingCompanyHeadquarters[i];
			if (tradingCompanyStructure.NodePosition == nodePosition)
			{
				DestroyTradingCompanyStructure(tradingCompanyStructure);
			}
		}
		for (int j = tradingCompanySubsidiaries.Count - 1; j >= 0; j--)
		{
			TradingCompanyStructure subsidiary = tradingCompanySubsidiaries[j];
			if (subsidiary.NodePosition == nodePosition)
			{
				DestroyTradingCompanyStructure(subsidiary);
			}
		}
	}

	/// <summary>
	/// Returns the first company whose headquarters sits on the node, or null.
	/// </summary>
	public TradingCompany GetTradingCompanyAtNodePosition(NodePosition nodePosition)
	{
		for (int i = 0; i < tradingCompanies.Count; i++)
		{
			if (tradingCompanies[i].Headquarters.NodePosition == nodePosition)
			{
				return tradingCompanies[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first owned subsidiary on the node, or null. Callers use this to avoid placing a
	/// second subsidiary there.
	/// </summary>
	public TradingCompanyStructure GetTradingCompanySubsidiaryAtNodePosition(NodePosition nodePosition)
	{
		for (int i = 0; i < tradingCompanySubsidiaries.Count; i++)
		{
			if (tradingCompanySubsidiaries[i].NodePosition == nodePosition)
			{
				return tradingCompanySubsidiaries[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Appends, without clearing first, the subsidiaries of every other major empire for which
	/// HasDiplomaticAbility(that empire, this empire, ShareTradingRouteBranches) holds. A
	/// subsidiary on a ghost system is skipped when this empire's visibility of that system is
	/// below 1; all other subsidiaries are added, even lost or disabled ones.
	/// </summary>
	public void FillAvailableExternalSubsidiaries(List<TradingCompanyStructure> externalStructures)
	{
		Game game = Game.GetGame();
		Diagnostics.AssertNotNull(game);
		IEnumerator<MajorEmpire> enumerator = game.EnumerableMajorEmpires.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				MajorEmpire empire = enumerator.Current;
				if (empire == base.Empire || !DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, base.Empire, DiplomaticAbilityDefinition.Names.ShareTradingRouteBranches))
				{
					continue;
				}
				DepartmentOfCommerce empireCommerce = empire.GetAgency<DepartmentOfCommerce>();
				Diagnostics.AssertNotNull(empireCommerce);
				foreach (TradingCompanyStructure tradingCompanySubsidiary in empireCommerce.EnumerableTradingCompanySubsidiaries)
				{
					ColonizedStarSystem colonizedStarSystem = tradingCompanySubsidiary.GetSupportingEntity() as ColonizedStarSystem;
					if (colonizedStarSystem != null && colonizedStarSystem.State == StarSystemState.Ghost && (byte)colonizedStarSystem.Visibility[base.Empire] < 1)
					{
						continue;
					}
					externalStructures.Add(tradingCompanySubsidiary);
				}
			}
		}
		finally
		{
			((IDisposable)enumerator).Dispose();
		}
	}

	/// <summary>
	/// Counts through the shared scratch list and clears it again, so the list stays empty for
	/// CreateAndDestroyExternalRoutes.
	/// </summary>
	public int GetAvailableExternalSubsidiariesCount()
	{
		FillAvailableExternalSubsidiaries(externalStructuresCache);
		int count = externalStructuresCache.Count;
		externalStructuresCache.Clear();
		return count;
	}

	/// <summary>
	/// Linear search that matches the headquarters structure's GUID, not the company's own GUID.
	/// </summary>
	public TradingCompany GetTradingCompanyByHeadquartersGUID(GameEntityGUID guid)
	{
		for (int i = 0; i < TradingCompanies.Count; i++)
		{
			TradingCompany tradingCompany = TradingCompanies[i];
			if (tradingCompany.Headquarters.GUID == guid)
			{
				return tradingCompany;
			}
		}
		return null;
	}

	public TradingCompany GetTradingCompanyByGUID(GameEntityGUID guid)
	{
		for (int i = 0; i < TradingCompanies.Count; i++)
		{
			TradingCompany tradingCompany = TradingCompanies[i];
			if (tradingCompany.GUID == guid)
			{
				return tradingCompany;
			}
		}
		return null;
	}

	/// <summary>
	/// Lazy variant. With mustBeActive set, it skips disabled or lost companies and disabled
	/// routes. A route is yielded once for each path entry equal to the node, whereas
	/// HasTradingRoutesPassingThroughNode returns at the first hit.
	/// </summary>
	public IEnumerable<TradingRoute> GetTradingRoutesPassingThroughNode(NodePosition nodePosition, bool mustBeActive = false)
	{
		int companyIndex = 0;
		while (companyIndex < TradingCompanies.Count)
		{
			TradingCompany tradingCompany = TradingCompanies[companyIndex];
			if (!mustBeActive || (!tradingCompany.IsDisabled && !tradingCompany.IsLost))
			{
				foreach (TradingRoute tradingRoute in tradingCompany.EnumerableTradingRoutes)
				{
					if (mustBeActive && tradingRoute.IsDisabled)
					{
						continue;
					}
					int nodeIndex = 0;
					while (nodeIndex < tradingRoute.Path.Length)
					{
						if (tradingRoute.Path[nodeIndex] == nodePosition)
						{
							yield return tradingRoute;
						}
						nodeIndex++;
					}
				}
			}
			companyIndex++;
		}
	}

	/// <summary>
	/// Same filters as GetTradingRoutesPassingThroughNode, but it stops at the first matching node,
	/// so UpdateBlockadeOnNode can test a node cheaply.
	/// </summary>
	public bool HasTradingRoutesPassingThroughNode(NodePosition nodePosition, bool mustBeActive = false)
	{
		for (int i = 0; i < TradingCompanies.Count; i++)
		{
			TradingCompany tradingCompany = TradingCompanies[i];
			if (mustBeActive && (tradingCompany.IsDisabled || tradingCompany.IsLost))
			{
				continue;
			}
			foreach (TradingRoute tradingRoute in tradingCompany.EnumerableTradingRoutes)
			{
				if (mustBeActive && tradingRoute.IsDisabled)
				{
					continue;
				}
				for (int k = 0; k < tradingRoute.Path.Length; k++)
				{
					if (tradingRoute.Path[k] == nodePosition)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Evaluates the experience threshold formula with the company registered as "TradingCompany".
	/// If the tokens are missing or evaluation throws, it returns float.MaxValue, so the comparison
	/// in the experience pass never promotes the company.
	/// </summary>
	public float GetExperienceThreshold(TradingCompany tradingCompany)
	{
		if (TradingRoutesExperienceThresholdTokens == null)
		{
			return float.MaxValue;
		}
		lock (interpreterContext)
		{
			interpreterContext.Clear();
			interpreterContext.Register("TradingCompany", tradingCompany.SimulationObject);
			try
			{
				return (float)Interpreter.Execute(TradingRoutesExperienceThresholdTokens, interpreterContext);
			}
			catch (Exception exception)
			{
				Game.LogException(exception);
				return float.MaxValue;
			}
		}
	}

	/// <summary>
	/// Marks only the first structure backed by the system as lost and starts its destruction
	/// countdown. NotifyTradingCompanyStructureUpdated then raises the lost event and drops or
	/// rebuilds routes.
	/// </summary>
	public void NotifyColonizedStarSystemLost(ColonizedStarSystem colonizedStarSystem)
	{
		foreach (TradingCompanyStructure enumerableTradingCompanyStructure in EnumerableTradingCompanyStructures)
		{
			if (enumerableTradingCompanyStructure.SupportingGameEntityGUID == colonizedStarSystem.GUID)
			{
				enumerableTradingCompanyStructure.IsLost = true;
				enumerableTradingCompanyStructure.TurnsBeforeDestruction = TradingCompanyStructureDestructionDelay;
				NotifyTradingCompanyStructureUpdated(enumerableTradingCompanyStructure);
				break;
			}
		}
	}

	/// <summary>
	/// Clears the lost flag on the first structure backed by the system. TurnsBeforeDestruction is
	/// left as it is, but the countdown pass only decrements it while IsLost is true.
	/// </summary>
	public void NotifyColonizedStarSystemRetrieved(ColonizedStarSystem colonizedStarSystem)
	{
		foreach (TradingCompanyStructure enumerableTradingCompanyStructure in EnumerableTradingCompanyStructures)
		{
			if (enumerableTradingCompanyStructure.SupportingGameEntityGUID == colonizedStarSystem.GUID)
			{
				enumerableTradingCompanyStructure.IsLost = false;
				NotifyTradingCompanyStructureUpdated(enumerableTradingCompanyStructure);
				break;
			}
		}
	}

	/// <summary>
	/// Forces the next UpdateTradingRoutes to re-evaluate every route's blockade.
	/// </summary>
	public void NotifyBlockadeAbilityChanged()
	{
		AllRoutesBlockadeDirty = true;
	}

	/// <summary>
	/// Writes one line per company: indent, company GUID, definition name, headquarters node, then
	/// dust and science income in round-trip ("R") format.
	/// </summary>
	public override void DumpAsText(StringBuilder content, string indent)
	{
		for (int i = 0; i < tradingCompanies.Count; i++)
		{
			TradingCompany tradingCompany = tradingCompanies[i];
			content.AppendFormat("{0}[TradingCompany#{1}] {3} HQ#{2} dust:{4}, science:{5}\r\n", indent, tradingCompany.GUID, tradingCompany.HeadquartersNodePosition, tradingCompany.TradingCompanyDefinition.Name, tradingCompany.DustIncome.ToString("R"), tradingCompany.ScienceIncome.ToString("R"));
		}
	}

	/// <summary>
	/// Binary layout: the base agency bytes, then for each company its GUID as ulong, headquarters
	/// node as short, definition name as a length-prefixed string, and dust and science income as
	/// floats.
	/// </summary>
	public override byte[] DumpAsBytes()
	{
		MemoryStream stream = new MemoryStream();
		using (BinaryWriter writer = new BinaryWriter(stream))
		{
			writer.Write(base.DumpAsBytes());
			for (int i = 0; i < tradingCompanies.Count; i++)
			{
				TradingCompany tradingCompany = tradingCompanies[i];
				writer.Write((ulong)tradingCompany.GUID);
				writer.Write((short)tradingCompany.HeadquartersNodePosition);
				writer.Write((string)tradingCompany.TradingCompanyDefinition.Name);
				writer.Write(tradingCompany.DustIncome);
				writer.Write(tradingCompany.ScienceIncome);
			}
		}
		byte[] bytes = stream.ToArray();
		stream.Close();
		return bytes;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		privateHasAccessToMarketplace = serializer.SerializeAttribute("HasAccessToMarketplace", privateHasAccessToMarketplace);
		privateHasAccessToTradingCompanies = serializer.SerializeAttribute("HasAccessToTradingCompanies", privateHasAccessToTradingCompanies);
	}

	/// <summary>
	/// TradingCompanies, subsidiaries, headquarters and the reward flag are read or written in
	/// every version. NodesBlockaded is only present from serialization version 1, so older data
	/// keeps the empty list from the constructor.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		tradingCompanies = serializer.SerializeElement("TradingCompanies", tradingCompanies);
		tradingCompanySubsidiaries = serializer.SerializeElement("TradingCompanySubsidiaries", tradingCompanySubsidiaries);
		tradingCompanyHeadquarters = serializer.SerializeElement("TradingCompanyHeadquarters", tradingCompanyHeadquarters);
		tradingCompanyHeadquartersRewarded = serializer.SerializeElement("TradingCompanyHeadquartersRewarded", tradingCompanyHeadquartersRewarded);
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			nodesBlockaded = serializer.SerializeElement("NodesBlockaded", nodesBlockaded);
		}
	}

	protected virtual void OnTradingCompanyCollectionChange(TradingCompanyCollectionChangeEventArgs e)
	{
		if (this.TradingCompanyCollectionChange != null)
		{
			this.TradingCompanyCollectionChange(this, e);
		}
	}

	protected virtual void OnTradingCompanyCreated(TradingCompanyCreatedEventArgs e)
	{
		if (this.TradingCompanyCreated != null)
		{
			this.TradingCompanyCreated(this, e);
		}
	}

	protected virtual void OnTradingCompanyDestroyed(TradingCompanyDestroyedEventArgs e)
	{
		if (this.TradingCompanyDestroyed != null)
		{
			this.TradingCompanyDestroyed(this, e);
		}
	}

	protected virtual void OnTradingCompanyStructureCollectionChanged(TradingCompanyStructureCollectionChangedEventArgs e)
	{
		if (this.TradingCompanyStructureCollectionChanged != null)
		{
			this.TradingCompanyStructureCollectionChanged(this, e);
		}
	}

	/// <summary>
	/// Raised once at the end of an UpdateTradingRoutes pass that changed income or rebuilt the
	/// simulation.
	/// </summary>
	private void OnTradingCompaniesIncomeUpdated()
	{
		if (this.TradingCompanyIncomeUpdated != null)
		{
			this.TradingCompanyIncomeUpdated(this, new EventArgs());
		}
	}

	/// <summary>
	/// Registered on GameClientState_Turn_PreResourceCollection. Each pass decrements the countdown
	/// of every lost structure and destroys it at zero or below. With the delay at 10, a structure
	/// lost before pass 1 is destroyed during pass 10 unless it is retrieved first. Both lists are
	/// walked backwards because destruction removes items.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_DestroyLostTradingCompanies(string context, string name)
	{
		for (int headquarterIndex = tradingCompanyHeadquarters.Count - 1; headquarterIndex >= 0; headquarterIndex--)
		{
			TradingCompanyStructure tradingCompanyHeadquarter = tradingCompanyHeadquarters[headquarterIndex];
			if (tradingCompanyHeadquarter.IsLost)
			{
				tradingCompanyHeadquarter.TurnsBeforeDestruction--;
				if (tradingCompanyHeadquarter.TurnsBeforeDestruction <= 0)
				{
					DestroyTradingCompanyStructure(tradingCompanyHeadquarter);
				}
			}
		}
		for (int subsidiaryIndex = tradingCompanySubsidiaries.Count - 1; subsidiaryIndex >= 0; subsidiaryIndex--)
		{
			TradingCompanyStructure tradingCompanySubsidiary = tradingCompanySubsidiaries[subsidiaryIndex];
			if (tradingCompanySubsidiary.IsLost)
			{
				tradingCompanySubsidiary.TurnsBeforeDestruction--;
				if (tradingCompanySubsidiary.TurnsBeforeDestruction <= 0)
				{
					DestroyTradingCompanyStructure(tradingCompanySubsidiary);
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// End-of-turn pass. It adds the converted empire-wide route income to the empire accumulator,
	/// which may unlock headquarters slots, and then gives each active company experience from its
	/// own income.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_ComputeTradingRoutesExperience(string context, string name)
	{
		if (tradingCompanies.Count == 0)
		{
			yield break;
		}
		float accumulator = 0f;
		// Reads the empire's TradingRouteIncome_ properties through the parallel name array, but
		// converts using the plain resource name at the same index. A resource contributes only
		// when both its income and its converted experience are positive.
		for (int resourceIncomeIndex = 0; resourceIncomeIndex < TradingRouteIncomeResources.Length; resourceIncomeIndex++)
		{
			StaticString incomeResource = TradingRouteIncomePropertyNames[resourceIncomeIndex];
			float incomeValue = base.Empire.GetPropertyValue(incomeResource);
			float incomeExperience;
			if (incomeValue > 0f && DepartmentOfTheTreasury.TryConvertCostTo(IncomeToExperienceConverterName, TradingRouteIncomeResources[resourceIncomeIndex], incomeValue, base.Empire, out incomeExperience) && incomeExperience > 0f)
			{
				accumulator += incomeExperience;
			}
		}
		if (accumulator > 0f)
		{
			// The accumulator grows across turns by writing its base value and refreshing, so
			// later threshold checks in UpdateNumberOfAvailableCompanies see the new total.
			float empireAccumulatedExperience = base.Empire.GetPropertyValue(SimulationProperties.Empire.TradingRoutesIncomeAccumulator);
			empireAccumulatedExperience += accumulator;
			base.Empire.SetPropertyBaseValue(SimulationProperties.Empire.TradingRoutesIncomeAccumulator, empireAccumulatedExperience);
			base.Empire.Refresh();
		}
		// Runs after the accumulator update so this turn's income can already unlock slots.
		UpdateNumberOfAvailableCompanies();
		for (int tradingCompanyIndex = 0; tradingCompanyIndex < tradingCompanies.Count; tradingCompanyIndex++)
		{
			TradingCompany tradingCompany = tradingCompanies[tradingCompanyIndex];
			if (tradingCompany.IsLost || tradingCompany.IsDisabled)
			{
				continue;
			}
			float tradingCompanyAccumulator = 0f;
			// Company income lives directly on properties named after the resource, as written by
			// UpdateTradingCompaniesSimulation, unlike the empire's prefixed properties.
			for (int companyResourceIndex = 0; companyResourceIndex < TradingRouteIncomeResources.Length; companyResourceIndex++)
			{
				StaticString companyIncomeResource = TradingRouteIncomeResources[companyResourceIndex];
				float companyIncomeValue = tradingCompany.GetPropertyValue(companyIncomeResource);
				float companyIncomeExperience;
				if (companyIncomeValue > 0f && DepartmentOfTheTreasury.TryConvertCostTo(IncomeToExperienceConverterName, TradingRouteIncomeResources[companyResourceIndex], companyIncomeValue, base.Empire, out companyIncomeExperience) && companyIncomeExperience > 0f)
				{
					tradingCompanyAccumulator += companyIncomeExperience;
				}
			}
			if (tradingCompanyAccumulator > 0f)
			{
				// The threshold is read before the experience is added, and the check is a single
				// if, so a company gains at most one level per turn. Example: experience 90 plus
				// 20 gives 110 against a threshold of 100. The company reaches the next level,
				// PreviousExperienceThreshold becomes 100, and the threshold is evaluated again at
				// the new level.
				float threshold = GetExperienceThreshold(tradingCompany);
				tradingCompany.Experience += tradingCompanyAccumulator;
				if (tradingCompany.Experience >= threshold)
				{
					tradingCompany.Level++;
					// Refreshed before re-evaluating the threshold so the formula sees the new
					// Level.
					tradingCompany.Refresh();
					tradingCompany.PreviousExperienceThreshold = threshold;
					threshold = GetExperienceThreshold(tradingCompany);
				}
				tradingCompany.ExperienceThreshold = threshold;
				tradingCompany.Refresh(silent: false);
			}
		}
	}

	/// <summary>
	/// Server pass. For each ghost system of this empire that has no subsidiary yet, it posts a
	/// create-subsidiary order. It only runs when the empire has ghost systems and owns at least
	/// one headquarters.
	/// </summary>
	private IEnumerator GameServerState_Turn_Ended_BuildGhostTradingCompanyStructures(string context, string name)
	{
		if (!base.Empire.HasGhostSystems || NumberOfTradingCompanyHeadquarters <= 0)
		{
			yield break;
		}
		DepartmentOfTheInterior departmentOfTheInterior = base.Empire.GetAgency<DepartmentOfTheInterior>();
		Diagnostics.AssertNotNull(departmentOfTheInterior);
		foreach (ColonizedStarSystem starSystem in departmentOfTheInterior.ColonizedStarSystems)
		{
			if (starSystem.State == StarSystemState.Ghost)
			{
				TradingCompanyStructure tradingCompanySubsidiary = GetTradingCompanySubsidiaryAtNodePosition(starSystem.NodePosition);
				if (tradingCompanySubsidiary == null)
				{
					Order order = new OrderCreateTradingCompanySubsidiary(base.Empire.Index, starSystem.NodePosition);
					empire.PlayerControllers.Server.PostOrder(order);
				}
			}
		}
	}

	/// <summary>
	/// Server pass that turns the construction completions queued by the industry handlers into
	/// orders. Both queues are cleared afterwards so no node is posted twice.
	/// </summary>
	private IEnumerator GameServerState_Turn_Ended_SendCommercePendingOrders(string context, string name)
	{
		for (int i = 0; i < pendingTradingCompanyLocations.Count; i++)
		{
			OrderCreateTradingCompany order = new OrderCreateTradingCompany(base.Empire.Index, pendingTradingCompanyLocations[i]);
			empire.PlayerControllers.Server.PostOrder(order);
		}
		pendingTradingCompanyLocations.Clear();
		for (int j = 0; j < pendingTradingCompanySubsidiaryLocations.Count; j++)
		{
			OrderCreateTradingCompanySubsidiary order = new OrderCreateTradingCompanySubsidiary(base.Empire.Index, pendingTradingCompanySubsidiaryLocations[j]);
			empire.PlayerControllers.Server.PostOrder(order);
		}
		pendingTradingCompanySubsidiaryLocations.Clear();
		yield break;
	}

	/// <summary>
	/// Unlocks headquarters slots while the accumulated route income covers the formula threshold
	/// and available slots stay below the maximum. Example: with 250 accumulated, thresholds
	/// evaluating to 100 and then 200, and 1 of 3 slots available, two unlock events fire and
	/// availability reaches 3, where the maximum stops the loop. If availability exceeds the
	/// maximum, it is clamped down instead.
	/// </summary>
	private void UpdateNumberOfAvailableCompanies()
	{
		if (TradingRoutesIncomeThresholdTokens == null)
		{
			return;
		}
		int maximumNumberOfTradingCompanyHeadquarters = (int)((SimulationObjectWrapper)base.Empire).GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanyHeadquarters);
		int availableNumberOfTradingCompanyHeadquarters = (int)((SimulationObjectWrapper)base.Empire).GetPropertyValue(SimulationProperties.Empire.AvailableNumberOfTradingCompanyHeadquarters);
		if (availableNumberOfTradingCompanyHeadquarters < maximumNumberOfTradingCompanyHeadquarters)
		{
			try
			{
				lock (interpreterContext)
				{
					interpreterContext.Clear();
					// Both the initial evaluation and the ones inside the loop use the empire
					// registered here. The empire is refreshed after each unlock so the formula
					// can depend on the new slot count or previous threshold.
					interpreterContext.Register("Empire", ((SimulationObjectWrapper)base.Empire).SimulationObject);
					float executionResult = (float)Interpreter.Execute(TradingRoutesIncomeThresholdTokens, interpreterContext);
					((SimulationObjectWrapper)base.Empire).SetPropertyBaseValue(SimulationProperties.Empire.TradingRoutesIncomeThreshold, executionResult);
					float empireAccumulatedExperience = ((SimulationObjectWrapper)base.Empire).GetPropertyValue(SimulationProperties.Empire.TradingRoutesIncomeAccumulator);
					while (empireAccumulatedExperience >= executionResult && availableNumberOfTradingCompanyHeadquarters < maximumNumberOfTradingCompanyHeadquarters)
					{
						EventService.Notify(new EventTradingHeadquarterUnlocked(base.Empire));
						availableNumberOfTradingCompanyHeadquarters++;
						((SimulationObjectWrapper)base.Empire).SetPropertyBaseValue(SimulationProperties.Empire.AvailableNumberOfTradingCompanyHeadquarters, availableNumberOfTradingCompanyHeadquarters);
						((SimulationObjectWrapper)base.Empire).SetPropertyBaseValue(SimulationProperties.Empire.TradingRoutesIncomePreviousThreshold, executionResult);
						((SimulationObjectWrapper)base.Empire).Refresh();
						executionResult = (float)Interpreter.Execute(TradingRoutesIncomeThresholdTokens, interpreterContext);
						((SimulationObjectWrapper)base.Empire).SetPropertyBaseValue(SimulationProperties.Empire.TradingRoutesIncomeThreshold, executionResult);
					}
				}
				((SimulationObjectWrapper)base.Empire).Refresh();
			}
			catch (Exception exception)
			{
				Game.LogException(exception);
			}
		}
		else if (availableNumberOfTradingCompanyHeadquarters > maximumNumberOfTradingCompanyHeadquarters)
		{
			((SimulationObjectWrapper)base.Empire).SetPropertyBaseValue(SimulationProperties.Empire.AvailableNumberOfTradingCompanyHeadquarters, maximumNumberOfTradingCompanyHeadquarters);
			((SimulationObjectWrapper)base.Empire).Refresh();
		}
	}

	/// <summary>
	/// Called for any colonized system change. For every loaded major empire it refreshes the
	/// owner's subsidiary view on that node and re-evaluates blockade on the system's node, since
	/// the change can affect other empires' routes through it.
	/// </summary>
	public static void NotifyColonizedStarSystemUpdated(ColonizedStarSystem colonizedStarSystem)
	{
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		foreach (MajorEmpire enumerableMajorEmpire in game.EnumerableMajorEmpires)
		{
			DepartmentOfCommerce empireCommerce = enumerableMajorEmpire.GetAgency<DepartmentOfCommerce>();
			if (empireCommerce == null || !empireCommerce.HasBeenLoaded)
			{
				continue;
			}
			if (enumerableMajorEmpire == colonizedStarSystem.Empire)
			{
				TradingCompanyStructure tradingCompanySubsidiaryAtNodePosition = empireCommerce.GetTradingCompanySubsidiaryAtNodePosition(colonizedStarSystem.NodePosition);
				if (tradingCompanySubsidiaryAtNodePosition != null)
				{
					empireCommerce.OnTradingCompanyStructureCollectionChanged(new TradingCompanyStructureCollectionChangedEventArgs(null, tradingCompanySubsidiaryAtNodePosition, CollectionChangeAction.Refresh));
				}
			}
			empireCommerce.UpdateBlockadeOnNode(colonizedStarSystem.Node);
		}
	}

	/// <summary>
	/// Forwards to every loaded department, each of which marks its structures near the system as
	/// needing an income recompute.
	/// </summary>
	public static void NotifyColonizedStarSystemIncomeChanged(ColonizedStarSystem colonizedStarSystem)
	{
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		foreach (MajorEmpire enumerableMajorEmpire in game.EnumerableMajorEmpires)
		{
			DepartmentOfCommerce empireCommerce = enumerableMajorEmpire.GetAgency<DepartmentOfCommerce>();
			if (empireCommerce != null && empireCommerce.HasBeenLoaded)
			{
				empireCommerce.ColonizedStarSystem_TradeRouteSystemBaseIncomeChanged(colonizedStarSystem);
			}
		}
	}

	/// <summary>
	/// The guarding empire itself is skipped, so only other empires re-check whether their routes
	/// through the node are blockaded.
	/// </summary>
	public static void NotifyNodeGuardStatusUpdated(GameNode gameNode, Empire guardingEmpire)
	{
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		foreach (MajorEmpire enumerableMajorEmpire in game.EnumerableMajorEmpires)
		{
			if (enumerableMajorEmpire != guardingEmpire)
			{
				DepartmentOfCommerce empireCommerce = enumerableMajorEmpire.GetAgency<DepartmentOfCommerce>();
				if (empireCommerce != null && empireCommerce.HasBeenLoaded)
				{
					empireCommerce.UpdateBlockadeOnNode(gameNode);
				}
			}
		}
	}

	/// <summary>
	/// A block or relay ability change only marks blockade dirty on the other empire's department,
	/// and routes are rechecked on its next update. A branch-sharing change rebuilds that
	/// department's external routes at once.
	/// </summary>
	public static void NotifyDiplomaticAbilityChange(Empire empire, Empire empireWithWhichTheAbilityChange, DiplomaticAbilityDefinition diplomaticAbilityDefinition)
	{
		if (diplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.BlockTradingRoutes || diplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.RelayTradingRoutes)
		{
			DepartmentOfCommerce empireCommerce = empireWithWhichTheAbilityChange.GetAgency<DepartmentOfCommerce>();
			if (empireCommerce != null && empireCommerce.HasBeenLoaded)
			{
				empireCommerce.AllRoutesBlockadeDirty = true;
			}
		}
		else if (diplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.ShareTradingRouteBranches)
		{
			DepartmentOfCommerce departmentOfCommerce = empireWithWhichTheAbilityChange.GetAgency<DepartmentOfCommerce>();
			if (departmentOfCommerce != null && departmentOfCommerce.HasBeenLoaded)
			{
				departmentOfCommerce.CreateAndDestroyExternalRoutes();
			}
		}
	}

	/// <summary>
	/// Central reaction to any structure state change. A headquarters change makes the owner
	/// rebuild internal and external routes. A lost or disabled subsidiary drops its routes. A
	/// usable subsidiary gets a route from every company of its owner and from every company of
	/// each empire that the owner shares branches with.
	/// </summary>
	public static void NotifyTradingCompanyStructureUpdated(TradingCompanyStructure structure)
	{
		IGameService gameService = Services.GetService<IGameService>();
		Game game = gameService.Game as Game;
		// The owner is found by index in the game's empire list, so it also works when called from
		// another empire's department.
		Empire empire = game.Empires[structure.EmpireOwnerIndex];
		if (structure.IsLost)
		{
			IEventService eventNotifier = Services.GetService<IEventService>();
			Diagnostics.AssertNotNull(eventNotifier);
			if (structure.TradingCompanyStructureType == TradingCompanyStructureType.Headquarters)
			{
				eventNotifier.Notify(new EventTradingHeadquarterLost(structure));
			}
			else
			{
				eventNotifier.Notify(new EventTradingSubsidiaryLost(structure));
			}
		}
		if (structure.TradingCompanyStructureType == TradingCompanyStructureType.Headquarters)
		{
			DepartmentOfCommerce empireCommerce = empire.GetAgency<DepartmentOfCommerce>();
			if (empireCommerce != null && empireCommerce.HasBeenLoaded)
			{
				empireCommerce.CreateNewTradingRoutes();
				empireCommerce.CreateAndDestroyExternalRoutes();
			}
			return;
		}
		if (structure.IsDisabled || structure.IsLost)
		{
			structure.DestroyTradingRoutes();
			return;
		}
		foreach (MajorEmpire enumerableMajorEmpire in game.EnumerableMajorEmpires)
		{
			DepartmentOfCommerce otherAgency = enumerableMajorEmpire.GetAgency<DepartmentOfCommerce>();
			if (otherAgency == null || !otherAgency.HasBeenLoaded)
			{
				continue;
			}
			if (enumerableMajorEmpire.Index == structure.EmpireOwnerIndex)
			{
				for (int i = 0; i < otherAgency.TradingCompanies.Count; i++)
				{
					otherAgency.CreateTradingRouteToSubsidiaryIFN(otherAgency.TradingCompanies[i], structure);
				}
			}
			else if (DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, enumerableMajorEmpire, DiplomaticAbilityDefinition.Names.ShareTradingRouteBranches))
			{
				for (int j = 0; j < otherAgency.TradingCompanies.Count; j++)
				{
					otherAgency.CreateExternalTradingRouteToSubsidiaryIFN(otherAgency.TradingCompanies[j], structure);
				}
			}
		}
	}

	/// <summary>
	/// Sums the length modifier of every active route of any empire crossing the system's node, and
	/// stores the total as the system's cumulated-length property. The refresh is silent.
	/// </summary>
	public static void UpdateIntermediateTradingRoutesIncome(ColonizedStarSystem colonizedStarSystem)
	{
		float cumulatedLengthModifiers = 0f;
		foreach (TradingRoute allTradingRoutesPassingThroughNode in GetAllTradingRoutesPassingThroughNode(colonizedStarSystem.NodePosition, mustBeActive: true))
		{
			cumulatedLengthModifiers += allTradingRoutesPassingThroughNode.LengthModifier;
		}
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.TradingRoutesCumulatedLengthModifiers, cumulatedLengthModifiers);
		colonizedStarSystem.Refresh(silent: true);
	}

	/// <summary>
	/// Moves every structure supported by the mothership onto the system it now exploits,
	/// re-enables it and lets NotifyTradingCompanyStructureUpdated rebuild routes.
	/// </summary>
	public void AttachMothershipToColonizedStarSystem(Mothership mothership)
	{
		foreach (TradingCompanyStructure enumerableTradingCompanyStructure in EnumerableTradingCompanyStructures)
		{
			if (enumerableTradingCompanyStructure.SupportingGameEntityGUID == mothership.GUID)
			{
				enumerableTradingCompanyStructure.NodePosition = mothership.ExploitedStarSystem.NodePosition;
				enumerableTradingCompanyStructure.IsDisabled = false;
				NotifyTradingCompanyStructureUpdated(enumerableTradingCompanyStructure);
			}
		}
	}

	/// <summary>
	/// Detaching leaves the structure without a node. For a headquarters, every internal and
	/// external route is marked dirty, released and removed by walking backwards. The route counts
	/// are zeroed and income is flagged dirty so the next update removes its income.
	/// </summary>
	public void DetachMothershipFromColonizedStarSystem(Mothership mothership)
	{
		foreach (TradingCompanyStructure enumerableTradingCompanyStructure in EnumerableTradingCompanyStructures)
		{
			if (enumerableTradingCompanyStructure.SupportingGameEntityGUID != mothership.GUID)
			{
				continue;
			}
			enumerableTradingCompanyStructure.NodePosition = NodePosition.Invalid;
			enumerableTradingCompanyStructure.IsDisabled = true;
			NotifyTradingCompanyStructureUpdated(enumerableTradingCompanyStructure);
			if (enumerableTradingCompanyStructure.TradingCompanyStructureType == TradingCompanyStructureType.Headquarters)
			{
				TradingCompany tradingCompanyByHeadquartersGUID = GetTradingCompanyByHeadquartersGUID(enumerableTradingCompanyStructure.GUID);
				if (tradingCompanyByHeadquartersGUID != null)
				{
					for (int routeIndex = tradingCompanyByHeadquartersGUID.TradingRoutes.Count - 1; routeIndex >= 0; routeIndex--)
					{
						tradingCompanyByHeadquartersGUID.TradingRoutes[routeIndex].MarkPathAsDirty();
						tradingCompanyByHeadquartersGUID.TradingRoutes[routeIndex].Release();
						tradingCompanyByHeadquartersGUID.TradingRoutes.RemoveAt(routeIndex);
					}
					for (int externalRouteIndex = tradingCompanyByHeadquartersGUID.ExternalTradingRoutes.Count - 1; externalRouteIndex >= 0; externalRouteIndex--)
					{
						tradingCompanyByHeadquartersGUID.ExternalTradingRoutes[externalRouteIndex].MarkPathAsDirty();
						tradingCompanyByHeadquartersGUID.ExternalTradingRoutes[externalRouteIndex].Release();
						tradingCompanyByHeadquartersGUID.ExternalTradingRoutes.RemoveAt(externalRouteIndex);
					}
					tradingCompanyByHeadquartersGUID.SetPropertyBaseValue(SimulationProperties.TradingCompany.NumberOfTradingRoutes, 0f);
					tradingCompanyByHeadquartersGUID.SetPropertyBaseValue(SimulationProperties.TradingCompany.NumberOfExternalTradingRoutes, 0f);
					tradingCompanyByHeadquartersGUID.Refresh();
					tradingCompanyByHeadquartersGUID.IncomeDirty = true;
				}
			}
		}
	}

	/// <summary>
	/// A wrecked mothership's structures stay at the wreck node, marked lost with a fresh
	/// destruction countdown, exactly like a lost system.
	/// </summary>
	public void WreckMothership(Mothership mothership)
	{
		foreach (TradingCompanyStructure enumerableTradingCompanyStructure in EnumerableTradingCompanyStructures)
		{
			if (enumerableTradingCompanyStructure.SupportingGameEntityGUID == mothership.GUID)
			{
				enumerableTradingCompanyStructure.NodePosition = mothership.WreckageNodePosition;
				enumerableTradingCompanyStructure.IsLost = true;
				enumerableTradingCompanyStructure.TurnsBeforeDestruction = TradingCompanyStructureDestructionDelay;
				NotifyTradingCompanyStructureUpdated(enumerableTradingCompanyStructure);
			}
		}
	}

	/// <summary>
	/// Clears the lost flag on every structure supported by the mothership and lets the
	/// notification restore routes.
	/// </summary>
	public void ReclaimMothership(Mothership mothership)
	{
		foreach (TradingCompanyStructure enumerableTradingCompanyStructure in EnumerableTradingCompanyStructures)
		{
			if (enumerableTradingCompanyStructure.SupportingGameEntityGUID == mothership.GUID)
			{
				enumerableTradingCompanyStructure.IsLost = false;
				NotifyTradingCompanyStructureUpdated(enumerableTradingCompanyStructure);
			}
		}
	}

	/// <summary>
	/// Every list is created here so the serializer and the first update never meet null
	/// collections.
	/// </summary>
	public DepartmentOfCommerce(Empire owner)
		: base(owner)
	{
		tradingCompanies = new List<TradingCompany>();
		tradingCompanyHeadquarters = new List<TradingCompanyStructure>();
		tradingCompanySubsidiaries = new List<TradingCompanyStructure>();
		nodesOnWhichAStructureIncomeUpdated = new List<NodePosition>();
		nodesOnWhichARouteIncomeUpdated = new List<NodePosition>();
		nodesBlockaded = new List<NodePosition>();
		externalStructuresCache = new List<TradingCompanyStructure>();
		interpreterContext = new InterpreterContext();
		pendingTradingCompanyLocations = new List<NodePosition>();
		pendingTradingCompanySubsidiaryLocations = new List<NodePosition>();
		otherDepartments = new List<DepartmentOfCommerce>();
	}

	/// <summary>
	/// Validates a purchase. The tradable must exist, the category prerequisites must pass and the
	/// tradable must hold enough quantity. The price is computed from the buyout value and checked
	/// against the treasury as a withdrawal. The order then stores the price and the owner's share,
	/// plus a fresh GUID when the order targets a valid node.
	/// </summary>
	private bool BuyoutTradablePreprocessor(OrderBuyoutTradable order)
	{
		Diagnostics.Assert(TradingManagementService != null && TradingManagementService.IsAlive);
		if (!TradingManagementService.Target.TryGetTradableByUID(order.TradableUID, out var tradable))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve Tradable #{2}", empire, order.GetType(), order.TradableUID);
			return false;
		}
		PrerequisiteContext evalContext = new PrerequisiteContext(empire.SimulationObject);
		evalContext.InterpreterContext.Register(InterpreterContext.ContextName, empire.SimulationObject);
		List<FailureInfo> failureFlags = new List<FailureInfo>();
		if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(evalContext, tradable.Category, tradable.Category, failureFlags))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Prerequisites failed with flag '{2}'", empire, order.GetType(), (failureFlags.Count <= 0) ? string.Empty : failureFlags[0].ToString());
			return false;
		}
		if (tradable.Quantity < order.Quantity)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Demands {2} of Tradable #{3} but has only {4}", empire, order.GetType(), order.Quantity, order.TradableUID, tradable.Quantity);
			return false;
		}
		Diagnostics.Assert(TradingManagementService != null && TradingManagementService.IsAlive);
		float tradableValue = tradable.GetValue(TradableTransactionType.Buyout, order.Quantity);
		order.Price = TradingManagementService.Target.GetTradablePrice(TradableTransactionType.Buyout, order.CurrencyName, empire, tradableValue);
		// The treasury checks transfers as signed amounts, so a purchase is tested as a negative
		// transfer of the price.
		float price = 0f - order.Price;
		DepartmentOfTheTreasury empireTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		Diagnostics.AssertNotNull(empireTreasury);
		if (!empireTreasury.IsTransferOfResourcePossible(base.Empire, order.CurrencyName, ref price))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", empire, order.GetType(), order.Price, order.CurrencyName);
			return false;
		}
		order.PriceShareForOwner = TradingManagementService.Target.GetTradablePriceShareForOwner(TradableTransactionType.Buyout, empire, tradableValue);
		if (order.NodePosition.IsValid)
		{
			Diagnostics.Assert(GameEntityRepositoryService != null && GameEntityRepositoryService.IsAlive);
			order.GeneratedGUID = GameEntityRepositoryService.Target.GenerateGUID();
			if (!order.GeneratedGUID.IsValid)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", empire, order.GetType());
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Charges the price computed by the preprocessor, pays the service owner's share when
	/// positive, then consumes and allocates the tradable with the pre-generated GUID. The
	/// completion notification is sent only when allocation succeeds.
	/// </summary>
	private IEnumerator BuyoutTradableProcessor(OrderBuyoutTradable order)
	{
		Diagnostics.Assert(TradingManagementService != null && TradingManagementService.IsAlive);
		if (!TradingManagementService.Target.TryGetTradableByUID(order.TradableUID, out var tradable))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve Tradable #{2}", empire, order.GetType(), order.TradableUID);
			yield break;
		}
		DepartmentOfTheTreasury empireTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		Diagnostics.AssertNotNull(empireTreasury);
		if (!empireTreasury.TryTransferResources(empire, order.CurrencyName, 0f - order.Price))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", empire, order.GetType(), order.Price, order.CurrencyName);
			yield break;
		}
		if (order.PriceShareForOwner > 0f && TradingManagementService.Target.Owner != null)
		{
			DepartmentOfTheTreasury ownerTreasury = TradingManagementService.Target.Owner.GetAgency<DepartmentOfTheTreasury>();
			ownerTreasury.TryTransferResources(TradingManagementService.Target.Owner, order.CurrencyName, order.PriceShareForOwner);
		}
		// The reference name is captured before consumption, because the notification after
		// TryConsumeAndAllocateTradable still needs it.
		StaticString transactionTradableReferenceName = tradable.GetReferenceName();
		if (!TradingManagementService.Target.TryConsumeAndAllocateTradable(order.TradableUID, order.Quantity, empire, order.GeneratedGUID, order.NodePosition))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot allocate {2}", empire, order.GetType(), order.Price, tradable);
		}
		else
		{
			TradingManagementService.Target.NotifyTradableTransactionComplete(TradableTransactionType.Buyout, empire, transactionTradableReferenceName, order.Quantity, order.Price, order.CurrencyName);
		}
	}

	/// <summary>
	/// Requires an enabled trading company, a known improvement definition and met prerequisites.
	/// Each cost, with bonuses applied, is checked against the treasury and recorded in
	/// ResourceStocks. An improvement with no costs yields an empty array, so the processor charges
	/// nothing.
	/// </summary>
	private bool BuyoutTradingCompanyImprovementPreprocessor(OrderBuyoutTradingCompanyImprovement order)
	{
		Diagnostics.Assert(GameEntityRepositoryService.IsAlive && GameEntityRepositoryService.Target != null);
		if (!GameEntityRepositoryService.Target.TryGetValue(order.TradingCompanyGUID, out var value))
		{
			Game.LogWarning("[{0}] {1} preprocessor failed: Could not retrieve entity #{2}.", empire, order.GetType(), order.TradingCompanyGUID);
			return false;
		}
		if (!(value is TradingCompany tradingCompany))
		{
			Game.LogWarning("[{0}] {1} preprocessor failed: {2} is not a TradingCompany.", empire, order.GetType(), value);
			return false;
		}
		if (tradingCompany.IsDisabled)
		{
			Game.LogWarning("[{0}] {1} preprocessor failed: The trading company is disabled", empire, order.GetType());
			return false;
		}
		TradingCompanyImprovementDefinition tradingCompanyImprovementDefinition = null;
		IDatabase<TradingCompanyImprovementDefinition> database = Databases.GetDatabase<TradingCompanyImprovementDefinition>(throwOnError: false);
		if (database == null || !database.TryGetValue(order.TradingCompanyImprovementDefinitionName, out tradingCompanyImprovementDefinition))
		{
			Game.LogWarning("[{0}] {1} preprocessor failed: Could not retrieve TradingCompanyImprovementDefinition '{2}'", empire, order.GetType(), order.TradingCompanyImprovementDefinitionName);
			return false;
		}
		bool prerequisitesMet = PrerequisiteHelper.CheckPrerequisites(tradingCompany.SimulationObject, tradingCompanyImprovementDefinition);
		if (!prerequisitesMet)
		{
			Game.LogWarning("[{0}] {1} preprocessor failed: Prerequisites failed", empire, order.GetType(), order.TradingCompanyImprovementDefinitionName);
			return false;
		}
		order.ResourceStocks = new ConstructionResourceStock[0];
		if (tradingCompanyImprovementDefinition.Costs != null && tradingCompanyImprovementDefinition.Costs.Length > 0)
		{
			ConstructionResourceStock[] resourceStocks = new ConstructionResourceStock[tradingCompanyImprovementDefinition.Costs.Length];
			ICostResolutionContext costResolutionContext = empire;
			DepartmentOfTheTreasury empireTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
			Diagnostics.AssertNotNull(empireTreasury);
			// The shared context holds the company and "StockLocation" while the cost formulas
			// run, and the lock keeps other evaluations from clearing them midway.
			lock (interpreterContext)
			{
				interpreterContext.Clear();
				interpreterContext.Register(InterpreterContext.ContextName, tradingCompany.SimulationObject);
				interpreterContext.Register("StockLocation", empire);
				for (int i = 0; i < tradingCompanyImprovementDefinition.Costs.Length; i++)
				{
					float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, tradingCompanyImprovementDefinition, tradingCompanyImprovementDefinition.Costs[i], interpreterContext);
					float price = 0f - productionCostWithBonus;
					if (!empireTreasury.IsTransferOfResourcePossible(base.Empire, tradingCompanyImprovementDefinition.Costs[i].ResourceName, ref price))
					{
						Game.LogWarning("[{0}] {1} preprocessor failed: Cannot afford {2} {3}", empire, order.GetType(), productionCostWithBonus, tradingCompanyImprovementDefinition.Costs[i].ResourceName);
						return false;
					}
					resourceStocks[i] = new ConstructionResourceStock(tradingCompanyImprovementDefinition.Costs[i].ResourceName, base.Empire);
					resourceStocks[i].Stock = productionCostWithBonus;
				}
			}
			order.ResourceStocks = resourceStocks;
		}
		return true;
	}

	/// <summary>
	/// Withdraws each positive stock recorded by the preprocessor, then raises the definition's
	/// property on the company by 1. Every route's length modifier is updated and the route is
	/// marked for income and path refresh so the improvement takes effect on the next update.
	/// </summary>
	private IEnumerator BuyoutTradingCompanyImprovementProcessor(OrderBuyoutTradingCompanyImprovement order)
	{
		if (order.ResourceStocks != null && order.ResourceStocks.Length != 0)
		{
			ICostResolutionContext costResolutionContext = empire;
			DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
			Diagnostics.AssertNotNull(departmentOfTheTreasury);
			for (int resourceStockIndex = 0; resourceStockIndex < order.ResourceStocks.Length; resourceStockIndex++)
			{
				ConstructionResourceStock resourceStock = order.ResourceStocks[resourceStockIndex];
				if (resourceStock.Stock > 0f)
				{
					departmentOfTheTreasury.TryTransferResources(costResolutionContext.StockLocationSimulationObject, resourceStock.PropertyName, 0f - resourceStock.Stock);
				}
			}
		}
		if (GameEntityRepositoryService.IsAlive && GameEntityRepositoryService.Target != null && GameEntityRepositoryService.Target.TryGetValue(order.TradingCompanyGUID, out var value) && value is TradingCompany tradingCompany)
		{
			TradingCompanyImprovementDefinition tradingCompanyImprovementDefinition = null;
			IDatabase<TradingCompanyImprovementDefinition> database = Databases.GetDatabase<TradingCompanyImprovementDefinition>(throwOnError: false);
			Diagnostics.AssertNotNull(database);
			if (!database.TryGetValue(order.TradingCompanyImprovementDefinitionName, out tradingCompanyImprovementDefinition))
			{
				Game.LogError("[{0}] {1} preprocessor failed: Could not retrieve TradingCompanyImprovementDefinition '{2}'", empire, order.GetType(), order.TradingCompanyImprovementDefinitionName);
				yield break;
			}
			float propertyValue = tradingCompany.GetPropertyValue(tradingCompanyImprovementDefinition.PropertyName);
			propertyValue += 1f;
			tradingCompany.SetPropertyBaseValue(tradingCompanyImprovementDefinition.PropertyName, propertyValue);
			tradingCompany.Refresh(silent: false);
			foreach (TradingRoute enumerableTradingRoute in tradingCompany.EnumerableTradingRoutes)
			{
				enumerableTradingRoute.UpdateLengthModifier(tradingCompany);
				enumerableTradingRoute.IncomeDirty = true;
				enumerableTradingRoute.MarkPathAsDirty();
			}
		}
	}

	/// <summary>
	/// Rejects an empty name, a company not owned by this department, and a name equal to the
	/// current localized name.
	/// </summary>
	private bool ChangeTradingCompanyNamePreprocessor(OrderChangeTradingCompanyName order)
	{
		if (string.IsNullOrEmpty(order.TradingCompanyName))
		{
			Game.LogError("The new trading company name is null or empty.");
			return false;
		}
		TradingCompany tradingCompanyByGUID = GetTradingCompanyByGUID(order.TradingCompanyGUID);
		if (tradingCompanyByGUID == null)
		{
			Game.LogError("The trading company hasn't been found in the empire's department of commerce.");
			return false;
		}
		if (tradingCompanyByGUID.LocalizedName == order.TradingCompanyName)
		{
			Game.LogWarning("The new trading company name is the same as the previous one.");
			return false;
		}
		return true;
	}

	private IEnumerator ChangeTradingCompanyNameProcessor(OrderChangeTradingCompanyName order)
	{
		if (!order.TradingCompanyGUID.IsValid)
		{
			Game.LogError("The trading company GUID is not valid");
		}
		else
		{
			TradingCompany tradingCompany = GetTradingCompanyByGUID(order.TradingCompanyGUID);
			if (tradingCompany != null)
			{
				tradingCompany.LocalizedName = order.TradingCompanyName;
			}
		}
		yield break;
	}

	/// <summary>
	/// Checks the headquarters cap, placement and that no enabled structure already sits on the
	/// node. A definition name is drawn from the repository service, and GUIDs are generated for
	/// both the company and its headquarters.
	/// </summary>
	private bool CreateTradingCompanyPreprocessor(OrderCreateTradingCompany order)
	{
		float maximumHeadquarters = ((SimulationObjectWrapper)base.Empire).GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanyHeadquarters);
		float currentHeadquarters = ((SimulationObjectWrapper)base.Empire).GetPropertyValue(SimulationProperties.Empire.NumberOfTradingCompanyHeadquarters);
		if (currentHeadquarters >= maximumHeadquarters)
		{
			Game.LogWarning("{0} preprocessing failed because the empire has too many headquarters", order.GetType());
			return false;
		}
		if (!IsSuitableTradingCompanyStructurePlacement(order.TradingCompanyHeadquartersNodePosition, StarSystemImprovementTradingCompanyHeadquarters))
		{
			Game.LogWarning("{0} preprocessing failed because the system is not suitable for subsidiary placement", order.GetType());
			return false;
		}
		foreach (TradingCompanyStructure enumerableTradingCompanyStructure in EnumerableTradingCompanyStructures)
		{
			if (!enumerableTradingCompanyStructure.IsDisabled && enumerableTradingCompanyStructure.NodePosition == order.TradingCompanyHeadquartersNodePosition)
			{
				Game.LogWarning("{0} preprocessing failed because there already is a TradingCompanyStructure on this node.", order.GetType());
				return false;
			}
		}
		ITradingCompanyRepositoryService tradingCompanyRepositoryService = Services.GetService<ITradingCompanyRepositoryService>();
		Diagnostics.AssertNotNull(tradingCompanyRepositoryService);
		if (!tradingCompanyRepositoryService.TryGetNextTradingCompanyDefinitionName(base.Empire.Index, out var definitionName))
		{
			Game.LogWarning("{0} preprocessing failed because ITradingCompanyRepositoryService failed to find a name", order.GetType());
			return false;
		}
		order.TradingCompanyDefinitionName = definitionName;
		Diagnostics.Assert(GameEntityRepositoryService != null && GameEntityRepositoryService.Target != null && GameEntityRepositoryService.IsAlive);
		order.TradingCompanyGUID = GameEntityRepositoryService.Target.GenerateGUID();
		order.TradingCompanyHeadquartersGUID = GameEntityRepositoryService.Target.GenerateGUID();
		if (!order.TradingCompanyGUID.IsValid || !order.TradingCompanyHeadquartersGUID.IsValid)
		{
			Game.LogWarning("{0} preprocessing failed because GUID generation failed", order.GetType());
			return false;
		}
		return true;
	}

	/// <summary>
	/// Builds a company on a live system that holds the headquarters improvement. The headquarters
	/// is added to its list before the company is built around it, and the company joins
	/// tradingCompanies before NotifyTradingCompanyStructureUpdated. CreateNewTradingRoutes
	/// iterates that list, so this order is what gives the new company its routes.
	/// </summary>
	private IEnumerator CreateTradingCompanyProcessor(OrderCreateTradingCompany order)
	{
		if (!order.TradingCompanyGUID.IsValid || !order.TradingCompanyHeadquartersGUID.IsValid)
		{
			Game.LogError("{0} processing failed because GUIDs are invalid", order.GetType());
			yield break;
		}
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Diagnostics.AssertNotNull(colonizedStarSystemRepositoryService);
		ColonizedStarSystem colonizedStarSystem = colonizedStarSystemRepositoryService.GetValue(empire, order.TradingCompanyHeadquartersNodePosition);
		if (colonizedStarSystem == null || colonizedStarSystem.State == StarSystemState.Lost || colonizedStarSystem.Destroyed)
		{
			Game.LogError("{0} processing failed because System is invalid", order.GetType());
			yield break;
		}
		StarSystemImprovement headquartersImprovement = null;
		Diagnostics.AssertNotNull(colonizedStarSystem.StarSystemImprovements);
		for (int improvementIndex = 0; improvementIndex < colonizedStarSystem.StarSystemImprovements.Count; improvementIndex++)
		{
			if (colonizedStarSystem.StarSystemImprovements[improvementIndex].StarSystemImprovementDefinition.Name == StarSystemImprovementTradingCompanyHeadquarters)
			{
				headquartersImprovement = colonizedStarSystem.StarSystemImprovements[improvementIndex];
				break;
			}
		}
		if (headquartersImprovement == null)
		{
			Game.LogError("{0} processing failed because System doesn't have the right improvement", order.GetType());
			yield break;
		}
		TradingCompanyDefinition tradingCompanyDefinition;
		if (!Databases.GetDatabase<TradingCompanyDefinition>().TryGetValue(order.TradingCompanyDefinitionName, out tradingCompanyDefinition))
		{
			Game.LogError("{0} processing failed because '{1}' could not be found in the TradingCompanyDefinition database", order.GetType(), order.TradingCompanyDefinitionName);
			yield break;
		}
		TradingCompanyStructure tradingCompanyStructure = CreateTradingCompanyStructure(TradingCompanyStructureType.Headquarters, order.TradingCompanyHeadquartersGUID, order.TradingCompanyHeadquartersNodePosition, headquartersImprovement.GUID);
		Diagnostics.AssertNotNull(tradingCompanyStructure);
		tradingCompanyHeadquarters.Add(tradingCompanyStructure);
		TradingCompany tradingCompany = new TradingCompany(empire.Index, order.TradingCompanyGUID, tradingCompanyDefinition, tradingCompanyStructure);
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.AssertNotNull(gameService);
		Game game = gameService.Game as Game;
		Game.AssertNotNull(game);
		// The company is initialised with the major empire count before it is added, refreshed and
		// given its first experience threshold.
		tradingCompany.Initialize(this, game.MajorEmpiresCount);
		tradingCompanies.Add(tradingCompany);
		simulationObjectWrapper.AddChild(tradingCompany);
		tradingCompany.Refresh(silent: false);
		tradingCompany.ExperienceThreshold = GetExperienceThreshold(tradingCompany);
		((SimulationObjectWrapper)base.Empire).Refresh(silent: false);
		OnTradingCompanyCreated(new TradingCompanyCreatedEventArgs(tradingCompany));
		OnTradingCompanyCollectionChange(new TradingCompanyCollectionChangeEventArgs(TradingCompanyCollectionChangeAction.Add, tradingCompany));
		Diagnostics.Assert(GameEntityRepositoryService != null && GameEntityRepositoryService.Target != null && GameEntityRepositoryService.IsAlive);
		GameEntityRepositoryService.Target.Register(tradingCompany);
		Diagnostics.Assert(TradingCompanyRepositoryService != null && TradingCompanyRepositoryService.Target != null && TradingCompanyRepositoryService.IsAlive);
		TradingCompanyRepositoryService.Target.Register(tradingCompany);
		// Writes the new headquarters count into the empire simulation before the structure is
		// registered and announced.
		UpdateStructuresCount();
		GameEntityRepositoryService.Target.Register(tradingCompanyStructure);
		OnTradingCompanyStructureCollectionChanged(new TradingCompanyStructureCollectionChangedEventArgs(tradingCompany, tradingCompanyStructure, CollectionChangeAction.Add));
		NotifyTradingCompanyStructureUpdated(tradingCompanyStructure);
		Diagnostics.AssertNotNull(EventService);
		EventService.Notify(new EventTradingCompanyCreated(base.Empire, tradingCompany));
	}

	/// <summary>
	/// Same checks as for a headquarters, against the subsidiary cap and improvement. Only a
	/// structure GUID is generated.
	/// </summary>
	private bool CreateTradingCompanySubsidiaryPreprocessor(OrderCreateTradingCompanySubsidiary order)
	{
		float maximumSubsidiaries = ((SimulationObjectWrapper)base.Empire).GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanySubsidiaries);
		float currentSubsidiaries = ((SimulationObjectWrapper)base.Empire).GetPropertyValue(SimulationProperties.Empire.NumberOfTradingCompanySubsidiaries);
		if (currentSubsidiaries >= maximumSubsidiaries)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Maximum number of subsidiaries reached.", empire, order.GetType());
			return false;
		}
		if (!IsSuitableTradingCompanyStructurePlacement(order.TradingCompanyStructureNodePosition, StarSystemImprovementTradingCompanySubsidiary))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Node#{2} is not suitable for Subsidiary placement.", empire, order.GetType(), order.TradingCompanyStructureNodePosition);
			return false;
		}
		foreach (TradingCompanyStructure enumerableTradingCompanyStructure in EnumerableTradingCompanyStructures)
		{
			if (!enumerableTradingCompanyStructure.IsDisabled && enumerableTradingCompanyStructure.NodePosition == order.TradingCompanyStructureNodePosition)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: There already is a Structure on this node.", empire, order.GetType());
				return false;
			}
		}
		Diagnostics.Assert(GameEntityRepositoryService != null && GameEntityRepositoryService.Target != null && GameEntityRepositoryService.IsAlive);
		order.TradingCompanyStructureGUID = GameEntityRepositoryService.Target.GenerateGUID();
		if (!order.TradingCompanyStructureGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", empire, order.GetType());
			return false;
		}
		return true;
	}

	/// <summary>
	/// A ghost system has no improvement to link, so its subsidiary keeps GameEntityGUID.Zero as
	/// the improvement GUID. A non-ghost system must hold the subsidiary improvement or the order
	/// fails.
	/// </summary>
	private IEnumerator CreateTradingCompanySubsidiaryProcessor(OrderCreateTradingCompanySubsidiary order)
	{
		ColonizedStarSystem starSystem = departmentOfTheInterior.GetStarSystem(order.TradingCompanyStructureNodePosition, false);
		if (starSystem == null || starSystem.State == StarSystemState.Lost || starSystem.Destroyed)
		{
			Game.LogError("{0} processing failed because System is invalid", order.GetType());
			yield break;
		}
		GameEntityGUID starSystemImprovementGuid = GameEntityGUID.Zero;
		if (starSystem.State != StarSystemState.Ghost)
		{
			Diagnostics.AssertNotNull(starSystem.StarSystemImprovements);
			for (int improvementIndex = 0; improvementIndex < starSystem.StarSystemImprovements.Count; improvementIndex++)
			{
				if (starSystem.StarSystemImprovements[improvementIndex].StarSystemImprovementDefinition.Name == StarSystemImprovementTradingCompanySubsidiary)
				{
					starSystemImprovementGuid = starSystem.StarSystemImprovements[improvementIndex].GUID;
					break;
				}
			}
			if (!starSystemImprovementGuid.IsValid)
			{
				Game.LogError("{0} processing failed because System doesn't have the right improvement", order.GetType());
				yield break;
			}
		}
		TradingCompanyStructure tradingCompanyStructure = CreateTradingCompanyStructure(TradingCompanyStructureType.Subsidiary, order.TradingCompanyStructureGUID, order.TradingCompanyStructureNodePosition, starSystemImprovementGuid);
		Diagnostics.AssertNotNull(tradingCompanyStructure);
		// The subsidiary is counted and registered before the notification, so routes are created
		// towards a structure already in the list.
		tradingCompanySubsidiaries.Add(tradingCompanyStructure);
		UpdateStructuresCount();
		Diagnostics.Assert(GameEntityRepositoryService != null && GameEntityRepositoryService.Target != null && GameEntityRepositoryService.IsAlive);
		GameEntityRepositoryService.Target.Register(tradingCompanyStructure);
		NotifyTradingCompanyStructureUpdated(tradingCompanyStructure);
		Diagnostics.AssertNotNull(EventService);
		EventService.Notify(new ScoreProviderEvent(base.Empire, ScoreProviderEvent.TradingCompanyBranchPlaced));
	}

	private bool PostMarketplaceAdvertisementPreprocessor(OrderPostMarketplaceAdvertisement order)
	{
		return false;
	}

	/// <summary>
	/// Charges the order's price in EmpireMoney and posts a marketplace advertisement with the
	/// order's item, turns, anonymity and notification settings.
	/// </summary>
	private IEnumerator PostMarketplaceAdvertisementProcessor(OrderPostMarketplaceAdvertisement order)
	{
		DepartmentOfTheTreasury empireTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		Diagnostics.AssertNotNull(empireTreasury);
		if (!empireTreasury.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireMoney, 0f - order.Price))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} EmpireMoney", empire, order.GetType(), order.Price);
			yield break;
		}
		MarketplaceAdvertisement tradableAdvertisement = new MarketplaceAdvertisement(empire.Index, order.ItemName, order.Turns, order.Anonymous, order.WithNotification);
		Diagnostics.Assert(TradingManagementService != null && TradingManagementService.IsAlive);
		TradingManagementService.Target.PostAdvertisement(tradableAdvertisement);
	}

	/// <summary>
	/// Hands a sold tradable to the marketplace and pays the seller. When the category refuses the
	/// tradable, the seller is still paid but nothing is collected or notified. When collection
	/// fails, the tradable is disposed and the method returns before any payment.
	/// </summary>
	private void CollectTradable(Tradable tradable, int quantity, float price, StaticString currency, float priceShareForOwner)
	{
		if (!TradingManagementService.Target.TryGetTradableCategory(tradable.Category.Name, out var category))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] Tradable collection failed: Could not retrieve Category", empire);
			return;
		}
		if (category.CanAddTradable(tradable))
		{
			StaticString reference = tradable.GetReferenceName();
			if (!TradingManagementService.Target.TryCollectTradable(tradable))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] Tradable collection failed: Could not collect {1}", empire, tradable);
				tradable.Dispose();
				return;
			}
			TradingManagementService.Target.NotifyTradableTransactionComplete(TradableTransactionType.Sellout, empire, reference, quantity, price, currency);
		}
		DepartmentOfTheTreasury empireTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		empireTreasury.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireMoney, price);
		if (priceShareForOwner > 0f && TradingManagementService.Target.Owner != null)
		{
			DepartmentOfTheTreasury ownerTreasury = TradingManagementService.Target.Owner.GetAgency<DepartmentOfTheTreasury>();
			ownerTreasury.TryTransferResources(TradingManagementService.Target.Owner, DepartmentOfTheTreasury.Resources.EmpireMoney, priceShareForOwner);
		}
	}

	/// <summary>
	/// A hero must exist and pass CanBeSold. The price and owner share come from the hero's
	/// tradable value, and a marketplace UID is reserved for the processor.
	/// </summary>
	private bool SelloutTradableHeroPreprocessor(OrderSelloutTradableHero order)
	{
		Diagnostics.Assert(GameEntityRepositoryService != null && GameEntityRepositoryService.IsAlive);
		if (!GameEntityRepositoryService.Target.TryGetValue<Hero>(order.HeroGUID, out var entity))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", empire, order.GetType(), order.HeroGUID);
			return false;
		}
		FailureInfo failure;
		if (!entity.CanBeSold(out failure))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2}", empire, order.GetType(), failure);
			return false;
		}
		Diagnostics.Assert(TradingManagementService != null && TradingManagementService.IsAlive);
		float tradableHeroValue = TradingManagementService.Target.GetTradableHeroValue(entity);
		order.Price = TradingManagementService.Target.GetTradablePrice(TradableTransactionType.Sellout, order.CurrencyName, empire, tradableHeroValue);
		order.PriceShareForOwner = TradingManagementService.Target.GetTradablePriceShareForOwner(TradableTransactionType.Sellout, empire, tradableHeroValue);
		order.UID = TradingManagementService.Target.GenerateUID();
		return true;
	}

	/// <summary>
	/// Checks again that the hero exists and can be sold, then removes it from the empire's heroes
	/// before wrapping it as a tradable and collecting it for the price fixed in preprocessing.
	/// </summary>
	private IEnumerator SelloutTradableHeroProcessor(OrderSelloutTradableHero order)
	{
		Diagnostics.Assert(GameEntityRepositoryService != null && GameEntityRepositoryService.IsAlive);
		if (!GameEntityRepositoryService.Target.TryGetValue<Hero>(order.HeroGUID, out var hero))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", empire, order.GetType(), order.HeroGUID);
			yield break;
		}
		if (!hero.CanBeSold(out var failure))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2}", empire, order.GetType(), failure);
			yield break;
		}
		hero.Ship.SetHealth(1f);
		DepartmentOfEducation departmentOfEducation = base.Empire.GetAgency<DepartmentOfEducation>();
		Diagnostics.AssertNotNull(departmentOfEducation);
		departmentOfEducation.RemoveHero(hero);
		TradableHeroDefinition tradableDefinition = TradableHeroDefinition.GetTradableDefinition(hero.Definition);
		if (tradableDefinition == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve TradableDefinition", empire, order.GetType());
			yield break;
		}
		Tradable tradable = new TradableHero(order.UID, tradableDefinition, hero);
		tradable.InitializeValue();
		CollectTradable(tradable, 1, order.Price, order.CurrencyName, order.PriceShareForOwner);
	}

	/// <summary>
	/// The resource needs a tradable definition and passing category prerequisites. Selling the
	/// quantity is checked as a negative treasury transfer, and this check is skipped if the empire
	/// has no treasury.
	/// </summary>
	private bool SelloutTradableResourcePreprocessor(OrderSelloutTradableResource order)
	{
		TradableResourceDefinition tradableDefinition = TradableResourceDefinition.GetTradableDefinition(order.ResourceName);
		if (tradableDefinition == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve TradableDefinition for {2}", empire, order.GetType(), order.ResourceName);
			return false;
		}
		PrerequisiteContext evalContext = new PrerequisiteContext(empire.SimulationObject);
		evalContext.InterpreterContext.Register(InterpreterContext.ContextName, empire.SimulationObject);
		List<FailureInfo> failureFlags = new List<FailureInfo>();
		if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(evalContext, tradableDefinition.Category, tradableDefinition.Category, failureFlags))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Prerequisites failed with flag '{2}'", empire, order.GetType(), (failureFlags.Count <= 0) ? string.Empty : failureFlags[0].ToString());
			return false;
		}
		DepartmentOfTheTreasury empireTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (empireTreasury != null)
		{
			float quantity = 0f - order.Quantity;
			if (!empireTreasury.IsTransferOfResourcePossible(base.Empire, order.ResourceName, ref quantity))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", empire, order.GetType(), order.Quantity, order.ResourceName);
				return false;
			}
		}
		Diagnostics.Assert(TradingManagementService != null && TradingManagementService.IsAlive);
		float tradableResourceValue = TradingManagementService.Target.GetTradableResourceValue(TradableTransactionType.Sellout, order.ResourceName, order.Quantity);
		order.Price = TradingManagementService.Target.GetTradablePrice(TradableTransactionType.Sellout, order.CurrencyName, empire, tradableResourceValue);
		order.PriceShareForOwner = TradingManagementService.Target.GetTradablePriceShareForOwner(TradableTransactionType.Sellout, empire, tradableResourceValue);
		order.UID = TradingManagementService.Target.GenerateUID();
		return true;
	}

	/// <summary>
	/// The resources are removed first. If the definition lookup then fails, the quantity stays
	/// deducted and the method exits.
	/// </summary>
	private IEnumerator SelloutTradableResourceProcessor(OrderSelloutTradableResource order)
	{
		DepartmentOfTheTreasury empireTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		Diagnostics.AssertNotNull(empireTreasury);
		if (!empireTreasury.TryTransferResources(base.Empire, order.ResourceName, 0f - order.Quantity))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", empire, order.GetType(), order.Quantity, order.ResourceName);
			yield break;
		}
		TradableResourceDefinition tradableDefinition = TradableResourceDefinition.GetTradableDefinition(order.ResourceName);
		if (tradableDefinition == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve TradableDefinition for {2}", empire, order.GetType(), order.ResourceName);
			yield break;
		}
		Tradable tradable = new TradableResource(order.UID, order.Quantity, tradableDefinition, order.ResourceName);
		tradable.InitializeValue();
		CollectTradable(tradable, order.Quantity, order.Price, order.CurrencyName, order.PriceShareForOwner);
	}

	/// <summary>
	/// Every ship must exist, be scrappable unless Force is set, and have a tradable definition for
	/// its role with passing prerequisites. Prices and owner shares are filled per ship at matching
	/// indices, and one UID is reserved per ship.
	/// </summary>
	private bool SelloutTradableShipsPreprocessor(OrderSelloutTradableShips order)
	{
		Diagnostics.Assert(GameEntityRepositoryService != null && GameEntityRepositoryService.IsAlive);
		Diagnostics.Assert(TradingManagementService != null && TradingManagementService.IsAlive);
		order.Prices = new float[order.ShipsGUID.Length];
		order.PriceSharesForOwner = new float[order.ShipsGUID.Length];
		for (int index = 0; index < order.ShipsGUID.Length; index++)
		{
			if (!GameEntityRepositoryService.Target.TryGetValue<Ship>(order.ShipsGUID[index], out var entity))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", empire, order.GetType(), order.ShipsGUID[index]);
				return false;
			}
			FailureInfo failure;
			if (!order.Force && !DepartmentOfDefense.CanScrapShip(entity, out failure))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2}", empire, order.GetType(), failure);
				return false;
			}
			TradableShipDefinition tradableDefinition = TradableShipDefinition.GetTradableDefinition(entity.ShipDesign.Role);
			if (tradableDefinition == null)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve TradableDefinition for {2}", empire, order.GetType(), entity.ShipDesign.Role);
				return false;
			}
			PrerequisiteContext evalContext = new PrerequisiteContext(empire.SimulationObject);
			evalContext.InterpreterContext.Register(InterpreterContext.ContextName, empire.SimulationObject);
			List<FailureInfo> failureFlags = new List<FailureInfo>();
			if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(evalContext, tradableDefinition.Category, tradableDefinition.Category, failureFlags))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Prerequisites failed with flag '{2}'", empire, order.GetType(), (failureFlags.Count <= 0) ? string.Empty : failureFlags[0].ToString());
				return false;
			}
			float tradableShipValue = TradingManagementService.Target.GetTradableShipValue(entity);
			order.Prices[index] = TradingManagementService.Target.GetTradablePrice(TradableTransactionType.Sellout, order.CurrencyName, empire, tradableShipValue);
			order.PriceSharesForOwner[index] = TradingManagementService.Target.GetTradablePriceShareForOwner(TradableTransactionType.Sellout, empire, tradableShipValue);
		}
		order.UIDs = TradingManagementService.Target.GenerateUID(order.ShipsGUID.Length);
		return true;
	}

	/// <summary>
	/// All ships are resolved first so a missing one aborts before any is removed. Ships are then
	/// removed from their garrisons and collected one by one.
	/// </summary>
	private IEnumerator SelloutTradableShipsProcessor(OrderSelloutTradableShips order)
	{
		List<Ship> ships = new List<Ship>();
		for (int shipIndex = 0; shipIndex < order.ShipsGUID.Length; shipIndex++)
		{
			if (!GameEntityRepositoryService.Target.TryGetValue<Ship>(order.ShipsGUID[shipIndex], out var ship))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: GameEntity {2} could not be found.", empire, order.GetType(), order.ShipsGUID[shipIndex]);
				yield break;
			}
			ships.Add(ship);
		}
		// Counts how many of the sold ships each garrison holds, so keepEmptyFleet is false only
		// for that garrison's last sold ship. Example: three ships from one fleet bring the count
		// to 2, 1 and then 0, so only the third removal lets the fleet go empty.
		Dictionary<GameEntityGUID, int> garrisonShipCount = new Dictionary<GameEntityGUID, int>();
		for (int countIndex = 0; countIndex < ships.Count; countIndex++)
		{
			Ship countedShip = ships[countIndex];
			if (countedShip.Garrison == null)
			{
				continue;
			}
			if (!garrisonShipCount.ContainsKey(countedShip.Garrison.GUID))
			{
				garrisonShipCount.Add(countedShip.Garrison.GUID, 0);
			}
			garrisonShipCount[countedShip.Garrison.GUID]++;
		}
		for (int i = 0; i < ships.Count; i++)
		{
			Ship soldShip = ships[i];
			if (soldShip.Garrison == null)
			{
				continue;
			}
			DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
			Diagnostics.AssertNotNull(departmentOfDefense);
			Fleet fleet = soldShip.Garrison as Fleet;
			garrisonShipCount[soldShip.Garrison.GUID]--;
			bool keepEmptyFleet = garrisonShipCount[soldShip.Garrison.GUID] != 0;
			soldShip.Garrison.RemoveShip(soldShip, keepShipColliders: true, keepEmptyFleet);
			// Only a fleet that actually became empty is reported to the defense department.
			if (fleet != null && fleet.IsEmpty)
			{
				departmentOfDefense.OnFleetEmptied(fleet);
			}
			GameEntityRepositoryService.Target.Unregister(soldShip);
			TradableShipDefinition tradableDefinition = TradableShipDefinition.GetTradableDefinition(soldShip.ShipDesign.Role);
			if (tradableDefinition == null)
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve TradableDefinition", empire, order.GetType());
				yield break;
			}
			Tradable tradable = new TradableShip(order.UIDs[i], tradableDefinition, soldShip);
			tradable.InitializeValue();
			CollectTradable(tradable, 1, order.Prices[i], order.CurrencyName, order.PriceSharesForOwner[i]);
		}
	}

	/// <summary>
	/// True for a ghost system, or for a live, undestroyed system that holds the named improvement.
	/// It does not check for existing structures on the node; the preprocessors do that.
	/// </summary>
	public bool IsSuitableTradingCompanyStructurePlacement(NodePosition nodePosition, StaticString requiredImprovementName)
	{
		ColonizedStarSystem starSystem = departmentOfTheInterior.GetStarSystem(nodePosition, false);
		if (starSystem == null || starSystem.State == StarSystemState.Lost || starSystem.Destroyed)
		{
			return false;
		}
		if (starSystem.State != StarSystemState.Ghost)
		{
			Diagnostics.AssertNotNull(starSystem.StarSystemImprovements);
			bool hasRequiredImprovement = false;
			for (int i = 0; i < starSystem.StarSystemImprovements.Count; i++)
			{
				if (starSystem.StarSystemImprovements[i].StarSystemImprovementDefinition.Name == requiredImprovementName)
				{
					hasRequiredImprovement = true;
					break;
				}
			}
			if (!hasRequiredImprovement)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Skips a company whose internal route count already equals the number of subsidiaries. For
	/// each other active company it tries every subsidiary, and the IFN helper skips the ones
	/// already linked.
	/// </summary>
	private void CreateNewTradingRoutes()
	{
		if (tradingCompanies.Count == 0)
		{
			return;
		}
		for (int i = 0; i < tradingCompanies.Count; i++)
		{
			TradingCompany tradingCompany = tradingCompanies[i];
			Diagnostics.AssertNotNull(tradingCompany);
			if (tradingCompany.IsDisabled || tradingCompany.IsLost || tradingCompany.TradingRoutes.Count == tradingCompanySubsidiaries.Count)
			{
				continue;
			}
			for (int j = 0; j < tradingCompanySubsidiaries.Count; j++)
			{
				TradingCompanyStructure subsidiary = tradingCompanySubsidiaries[j];
				Diagnostics.AssertNotNull(subsidiary);
				CreateTradingRouteToSubsidiaryIFN(tradingCompany, subsidiary);
			}
		}
	}

	/// <summary>
	/// Creates an internal route only if both ends are usable and the company has no route to this
	/// subsidiary yet. Otherwise, or when no path exists, it returns null. On success it updates
	/// the route count, length modifier and income, and reveals the path.
	/// </summary>
	private TradingRoute CreateTradingRouteToSubsidiaryIFN(TradingCompany tradingCompany, TradingCompanyStructure subsidiary)
	{
		if (subsidiary.IsDisabled || subsidiary.IsLost)
		{
			return null;
		}
		if (tradingCompany.IsLost || tradingCompany.IsDisabled)
		{
			return null;
		}
		TradingRoute tradingRouteBySubsidiaryGUID = tradingCompany.GetTradingRouteBySubsidiaryGUID(subsidiary.GUID);
		if (tradingRouteBySubsidiaryGUID != null)
		{
			return null;
		}
		TradingRoute tradingRoute = CreateTradingRoute(tradingCompany, subsidiary);
		if (tradingRoute == null)
		{
			return null;
		}
		tradingCompany.TradingRoutes.Add(tradingRoute);
		tradingCompany.SetPropertyBaseValue(SimulationProperties.TradingCompany.NumberOfTradingRoutes, tradingCompany.TradingRoutes.Count);
		tradingCompany.Refresh(silent: true);
		tradingRoute.UpdateLengthModifier(tradingCompany);
		// Runs a full income pass right away so the new route's income reaches the simulation
		// without waiting for the next state update.
		UpdateTradingRoutes();
		RevealNodesOnTradingRoutePath(tradingRoute);
		return tradingRoute;
	}

	/// <summary>
	/// Compares each company's external routes with the subsidiaries currently available through
	/// branch sharing. Routes whose subsidiary is no longer available are released and removed.
	/// When fewer routes than candidates remain, new routes are attempted to the usable ones.
	/// </summary>
	private void CreateAndDestroyExternalRoutes()
	{
		if (TradingCompanies.Count == 0)
		{
			return;
		}
		FillAvailableExternalSubsidiaries(externalStructuresCache);
		for (int i = 0; i < tradingCompanies.Count; i++)
		{
			TradingCompany tradingCompany = tradingCompanies[i];
			Diagnostics.AssertNotNull(tradingCompany);
			for (int routeIndex = tradingCompany.ExternalTradingRoutes.Count - 1; routeIndex >= 0; routeIndex--)
			{
				// Contains compares structure references, so a structure that left the scratch
				// list because sharing stopped loses its route here.
				if (!externalStructuresCache.Contains(tradingCompany.ExternalTradingRoutes[routeIndex].TradingCompanySubsidiaryStructure))
				{
					tradingCompany.ExternalTradingRoutes[routeIndex].MarkPathAsDirty();
					tradingCompany.ExternalTradingRoutes[routeIndex].Release();
					tradingCompany.ExternalTradingRoutes.RemoveAt(routeIndex);
					tradingCompany.IncomeDirty = true;
				}
			}
			if (tradingCompany.ExternalTradingRoutes.Count < externalStructuresCache.Count)
			{
				for (int j = 0; j < externalStructuresCache.Count; j++)
				{
					if (!externalStructuresCache[j].IsLost && !externalStructuresCache[j].IsDisabled)
					{
						CreateExternalTradingRouteToSubsidiaryIFN(tradingCompany, externalStructuresCache[j]);
					}
				}
			}
			tradingCompany.SetPropertyBaseValue(SimulationProperties.TradingCompany.NumberOfExternalTradingRoutes, tradingCompany.ExternalTradingRoutes.Count);
			tradingCompany.Refresh(silent: true);
		}
		externalStructuresCache.Clear();
	}

	/// <summary>
	/// Like the internal variant, with two extra refusals: a subsidiary on the company's own
	/// headquarters node, and a ghost subsidiary the company's empire cannot see. The route is
	/// stored in ExternalTradingRoutes.
	/// </summary>
	private TradingRoute CreateExternalTradingRouteToSubsidiaryIFN(TradingCompany tradingCompany, TradingCompanyStructure subsidiary)
	{
		if (subsidiary.IsDisabled || subsidiary.IsLost)
		{
			return null;
		}
		if (tradingCompany.IsLost || tradingCompany.IsDisabled)
		{
			return null;
		}
		if (tradingCompany.HeadquartersNodePosition == subsidiary.NodePosition)
		{
			return null;
		}
		ColonizedStarSystem colonizedStarSystem = subsidiary.GetSupportingEntity() as ColonizedStarSystem;
		if (colonizedStarSystem != null && colonizedStarSystem.State == StarSystemState.Ghost && (byte)colonizedStarSystem.Visibility[tradingCompany.Empire] < 1)
		{
			return null;
		}
		TradingRoute tradingRouteBySubsidiaryGUID = tradingCompany.GetTradingRouteBySubsidiaryGUID(subsidiary.GUID);
		if (tradingRouteBySubsidiaryGUID != null)
		{
			return null;
		}
		TradingRoute tradingRoute = CreateTradingRoute(tradingCompany, subsidiary);
		if (tradingRoute == null)
		{
			return null;
		}
		tradingCompany.ExternalTradingRoutes.Add(tradingRoute);
		tradingCompany.SetPropertyBaseValue(SimulationProperties.TradingCompany.NumberOfExternalTradingRoutes, tradingCompany.ExternalTradingRoutes.Count);
		tradingCompany.Refresh(silent: true);
		tradingRoute.UpdateLengthModifier(tradingCompany);
		UpdateTradingRoutes();
		RevealNodesOnTradingRoutePath(tradingRoute);
		return tradingRoute;
	}

	/// <summary>
	/// Finds a trade-route path from the headquarters to the subsidiary using the empire's warp and
	/// wormhole speeds. It returns null when there is no path, and otherwise loads the route
	/// against the company and marks its path dirty.
	/// </summary>
	private TradingRoute CreateTradingRoute(TradingCompany tradingCompany, TradingCompanyStructure subsidiary)
	{
		IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
		Diagnostics.AssertNotNull(pathfindingService);
		PathfindingRequestSettings requestSetting = new PathfindingRequestSettings(PathfindingFlags.TradeRoutes);
		PathfindingData pathfindingData = new PathfindingData(empire.BaseWarpSpeed, 0f, empire.BaseWormholeSpeed, 0f, 0f, empire.Index);
		GalaxyPath galaxyPath = pathfindingService.FindPath(pathfindingData, tradingCompany.HeadquartersNodePosition, subsidiary.NodePosition, requestSetting);
		if (galaxyPath == null)
		{
			return null;
		}
		TradingRoute tradingRoute = new TradingRoute(galaxyPath.PathPositions, tradingCompany.Headquarters.GUID, subsidiary.GUID);
		tradingRoute.Load(tradingCompany);
		tradingRoute.MarkPathAsDirty();
		return tradingRoute;
	}

	/// <summary>
	/// Any node on the path still below the known visibility layer is set to Known for this empire.
	/// The area around every node is also revealed with radius 3.
	/// </summary>
	private void RevealNodesOnTradingRoutePath(TradingRoute tradingRoute)
	{
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		Diagnostics.AssertNotNull(positioningService);
		IVisibilityService visibilityService = Services.GetService<IVisibilityService>();
		Diagnostics.AssertNotNull(visibilityService);
		for (int i = 0; i < tradingRoute.Path.Length; i++)
		{
			GameNode gameNode = positioningService.GetGameNode(tradingRoute.Path[i]);
			Diagnostics.AssertNotNull(gameNode);
			if ((byte)gameNode.Visibility.GetLayer(empire) < 1)
			{
				gameNode.Visibility.SetLayer(empire, EntityVisibility.Layer.Known, false, false);
			}
			visibilityService.RevealAround(gameNode.GalaxyPosition, 3f, empire);
		}
	}

	/// <summary>
	/// Mirrors the list sizes into the empire's count properties, which the create preprocessors
	/// compare against the maximums.
	/// </summary>
	private void UpdateStructuresCount()
	{
		((SimulationObjectWrapper)base.Empire).SetPropertyBaseValue(SimulationProperties.Empire.NumberOfTradingCompanyHeadquarters, tradingCompanyHeadquarters.Count);
		((SimulationObjectWrapper)base.Empire).SetPropertyBaseValue(SimulationProperties.Empire.NumberOfTradingCompanySubsidiaries, tradingCompanySubsidiaries.Count);
		((SimulationObjectWrapper)base.Empire).Refresh(silent: false);
	}

	/// <summary>
	/// Tears down one structure. Destroying a headquarters also unregisters and disposes its
	/// company and raises the company events, which sets SimulationDirty. Destroying a subsidiary
	/// destroys its routes. In both cases the matching improvement is erased from the supporting
	/// system, or from the mothership or the system it exploits.
	/// </summary>
	private void DestroyTradingCompanyStructure(TradingCompanyStructure structure, bool notify = true)
	{
		if (notify)
		{
			if (structure.TradingCompanyStructureType == TradingCompanyStructureType.Headquarters)
			{
				EventService.Notify(new EventTradingHeadquarterDestroyed(structure));
			}
			else
			{
				EventService.Notify(new EventTradingSubsidiaryDestroyed(structure));
			}
		}
		Diagnostics.Assert(GameEntityRepositoryService != null && GameEntityRepositoryService.IsAlive && GameEntityRepositoryService.Target != null);
		GameEntityRepositoryService.Target.Unregister(structure);
		if (structure.TradingCompanyStructureType == TradingCompanyStructureType.Headquarters)
		{
			tradingCompanyHeadquarters.Remove(structure);
			TradingCompany tradingCompanyByHeadquartersGUID = GetTradingCompanyByHeadquartersGUID(structure.GUID);
			Diagnostics.AssertNotNull(tradingCompanyByHeadquartersGUID);
			foreach (TradingRoute enumerableTradingRoute in tradingCompanyByHeadquartersGUID.EnumerableTradingRoutes)
			{
				enumerableTradingRoute.MarkPathAsDirty();
			}
			Diagnostics.Assert(GameEntityRepositoryService != null && GameEntityRepositoryService.IsAlive && GameEntityRepositoryService.Target != null);
			GameEntityRepositoryService.Target.Unregister(tradingCompanyByHeadquartersGUID);
			Diagnostics.Assert(TradingCompanyRepositoryService != null && TradingCompanyRepositoryService.IsAlive && TradingCompanyRepositoryService.Target != null);
			TradingCompanyRepositoryService.Target.Unregister(tradingCompanyByHeadquartersGUID);
			tradingCompanies.Remove(tradingCompanyByHeadquartersGUID);
			simulationObjectWrapper.RemoveChild(tradingCompanyByHeadquartersGUID);
			tradingCompanyByHeadquartersGUID.Dispose();
			((SimulationObjectWrapper)base.Empire).SetPropertyBaseValue(SimulationProperties.Empire.NumberOfTradingCompanyHeadquarters, tradingCompanies.Count);
			((SimulationObjectWrapper)base.Empire).Refresh(silent: true);
			OnTradingCompanyDestroyed(new TradingCompanyDestroyedEventArgs(tradingCompanyByHeadquartersGUID));
			OnTradingCompanyCollectionChange(new TradingCompanyCollectionChangeEventArgs(TradingCompanyCollectionChangeAction.Remove, tradingCompanyByHeadquartersGUID));
			SimulationDirty = true;
		}
		else
		{
			tradingCompanySubsidiaries.Remove(structure);
			structure.DestroyTradingRoutes();
		}
		OnTradingCompanyStructureCollectionChanged(new TradingCompanyStructureCollectionChangedEventArgs(null, structure, CollectionChangeAction.Remove));
		structure.Release();
		IGameEntity supportingEntity = structure.GetSupportingEntity();
		// The structure was released before this, so GetSupportingEntity is read after Release.
		// The improvement is only removed when it is still found by GUID.
		if (supportingEntity is ColonizedStarSystem)
		{
			ColonizedStarSystem colonizedStarSystem = (ColonizedStarSystem)supportingEntity;
			StarSystemImprovement starSystemImprovementByGUID = colonizedStarSystem.GetStarSystemImprovementByGUID(structure.ImprovementGUID);
			if (starSystemImprovementByGUID != null)
			{
				colonizedStarSystem.RemoveStarSystemImprovement(starSystemImprovementByGUID, erased: true);
			}
		}
		else if (supportingEntity is Mothership)
		{
			Mothership mothership = (Mothership)supportingEntity;
			if (mothership.IsAttached)
			{
				ColonizedStarSystem exploitedStarSystem = mothership.ExploitedStarSystem;
				StarSystemImprovement exploitedImprovement = exploitedStarSystem.GetStarSystemImprovementByGUID(structure.ImprovementGUID);
				if (exploitedImprovement != null)
				{
					exploitedStarSystem.RemoveStarSystemImprovement(exploitedImprovement, erased: true);
				}
			}
			else
			{
				mothership.RemoveSystemImprovementByGUID(structure.ImprovementGUID);
			}
		}
		UpdateStructuresCount();
	}

	/// <summary>
	/// Returns false when the route is already in the requested state. Example: enable true with
	/// IsDisabled false needs no change. Otherwise it flips the flag and marks the path dirty.
	/// </summary>
	private bool EnableTradingRoute(TradingRoute tradingRoute, bool enable)
	{
		if (tradingRoute.IsDisabled != enable)
		{
			return false;
		}
		tradingRoute.IsDisabled = !enable;
		tradingRoute.MarkPathAsDirty();
		return true;
	}

	/// <summary>
	/// Income pass run on each Turn_Main and Turn_Finished update and after each new route.
	/// Structures are updated first so that nodesOnWhichAStructureIncomeUpdated is complete before
	/// routes check their endpoints. Company totals follow, and the empire and company simulation
	/// properties are rebuilt only when some income changed or SimulationDirty is set.
	/// </summary>
	private void UpdateTradingRoutes()
	{
		nodesOnWhichAStructureIncomeUpdated.Clear();
		nodesOnWhichARouteIncomeUpdated.Clear();
		UpdateTradingCompanyStructures(ref tradingCompanyHeadquarters);
		UpdateTradingCompanyStructures(ref tradingCompanySubsidiaries);
		bool incomeUpdated = false;
		for (int i = 0; i < TradingCompanies.Count; i++)
		{
			TradingCompany tradingCompany = TradingCompanies[i];
			Diagnostics.AssertNotNull(tradingCompany);
			if (tradingCompany.IsDisabled || tradingCompany.IsLost)
			{
				// Inactive companies drop their income so the simulation rebuild does not count
				// them.
				if (tradingCompany.ResourceIncome.Count > 0)
				{
					tradingCompany.ResourceIncome.ClearItems();
				}
				continue;
			}
			// The non-short-circuit |= makes both route lists update even when the first already
			// reported a change.
			tradingCompany.IncomeDirty |= UpdateTradingCompanyRoutes(tradingCompany.TradingRoutes);
			tradingCompany.IncomeDirty |= UpdateTradingCompanyRoutes(tradingCompany.ExternalTradingRoutes);
			if (tradingCompany.IncomeDirty)
			{
				incomeUpdated = true;
				ComputeTradingCompanyIncome(tradingCompany);
			}
			tradingCompany.IncomeDirty = false;
		}
		if (incomeUpdated || SimulationDirty)
		{
			// Clear, then sum into the empire, then sum into each company, in that order, because
			// the two update steps add to base values that must start from zero.
			ClearEmpireTradingCompaniesSimulation();
			UpdateEmpireTradingCompaniesSimulation();
			UpdateTradingCompaniesSimulation();
			Diagnostics.AssertNotNull(PositioningService);
			Diagnostics.Assert(PositioningService.Target != null && PositioningService.IsAlive);
			for (int j = 0; j < nodesOnWhichARouteIncomeUpdated.Count; j++)
			{
				GameNode gameNode = PositioningService.Target.GetGameNode(nodesOnWhichARouteIncomeUpdated[j]);
				Diagnostics.AssertNotNull(gameNode);
				gameNode.OnTradingRoutesIncomeRefreshed();
			}
			base.Empire.Refresh(silent: false);
			OnTradingCompaniesIncomeUpdated();
		}
		AllRoutesBlockadeDirty = false;
		SimulationDirty = false;
	}

	/// <summary>
	/// Resets IncomeDirtyForExternals on every structure, then sets it again only on the ones
	/// recomputed now. Other empires' external routes read that flag to learn that this structure's
	/// income changed.
	/// </summary>
	private void UpdateTradingCompanyStructures(ref List<TradingCompanyStructure> structures)
	{
		for (int i = 0; i < structures.Count; i++)
		{
			structures[i].IncomeDirtyForExternals = false;
			if (structures[i].IncomeDirty)
			{
				UpdateTradingCompanyStructure(structures[i]);
			}
		}
	}

	private void UpdateTradingCompanyStructure(TradingCompanyStructure structure)
	{
		ComputeTradingCompanyStructureIncome(structure);
		structure.IncomeDirty = false;
		nodesOnWhichAStructureIncomeUpdated.Add(structure.NodePosition);
		structure.IncomeDirtyForExternals = true;
	}

	private bool UpdateTradingCompanyRoutes(List<TradingRoute> tradingRoutes)
	{
		bool result = false;
		for (int i = 0; i < tradingRoutes.Count; i++)
		{
			result |= UpdateTradingRoute(tradingRoutes[i]);
		}
		return result;
	}

	/// <summary>
	/// A route whose subsidiary is disabled drops its income and reports no change. Otherwise the
	/// blockade is re-evaluated when flagged or forced, and the income is recomputed when the route
	/// is dirty or an endpoint's income changed. Both route flags are cleared either way.
	/// </summary>
	private bool UpdateTradingRoute(TradingRoute tradingRoute)
	{
		if (tradingRoute.TradingCompanySubsidiaryStructure.IsDisabled && tradingRoute.ResourceIncome.Count > 0)
		{
			tradingRoute.ResourceIncome.ClearItems();
			return false;
		}
		if (tradingRoute.BlockadeDirty || AllRoutesBlockadeDirty)
		{
			UpdateBlockade(tradingRoute);
			tradingRoute.IncomeDirty = true;
		}
		bool needsIncomeUpdate = tradingRoute.IncomeDirty || nodesOnWhichAStructureIncomeUpdated.Contains(tradingRoute.TradingCompanyHeadquartersNodePosition);
		if (!needsIncomeUpdate)
		{
			// An owned subsidiary's change is known from this pass's node list. A foreign
			// subsidiary's change is only visible through its IncomeDirtyForExternals flag.
			if (tradingRoute.TradingCompanySubsidiaryStructure.EmpireOwnerIndex == base.Empire.Index)
			{
				needsIncomeUpdate |= nodesOnWhichAStructureIncomeUpdated.Contains(tradingRoute.TradingCompanySubsidiaryNodePosition);
			}
			else
			{
				needsIncomeUpdate |= tradingRoute.TradingCompanySubsidiaryStructure.IncomeDirtyForExternals;
			}
		}
		tradingRoute.IncomeDirty = false;
		tradingRoute.BlockadeDirty = false;
		if (needsIncomeUpdate)
		{
			ComputeTradingRouteIncome(tradingRoute);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Recomputes the route's own income and adds each path node once to the list of nodes to
	/// notify.
	/// </summary>
	private void ComputeTradingRouteIncome(TradingRoute tradingRoute)
	{
		tradingRoute.ComputeIncome();
		for (int i = 0; i < tradingRoute.Path.Length; i++)
		{
			if (!nodesOnWhichARouteIncomeUpdated.Contains(tradingRoute.Path[i]))
			{
				nodesOnWhichARouteIncomeUpdated.Add(tradingRoute.Path[i]);
			}
		}
	}

	/// <summary>
	/// Sums income from enabled routes with income, cleans it, and scales it by the company
	/// multiplier. Base money and research are added after scaling, so they are not multiplied.
	/// Example: route income of 10 money with a multiplier of 1.5 and a base of 2 gives 17.
	/// </summary>
	private void ComputeTradingCompanyIncome(TradingCompany tradingCompany)
	{
		tradingCompany.ResourceIncome.ClearItems();
		for (int i = 0; i < tradingCompany.TradingRoutes.Count; i++)
		{
			if (!tradingCompany.TradingRoutes[i].IsDisabled && tradingCompany.TradingRoutes[i].ResourceIncome.Count > 0)
			{
				tradingCompany.ResourceIncome.Add(tradingCompany.TradingRoutes[i].ResourceIncome);
			}
		}
		for (int j = 0; j < tradingCompany.ExternalTradingRoutes.Count; j++)
		{
			if (!tradingCompany.ExternalTradingRoutes[j].IsDisabled && tradingCompany.ExternalTradingRoutes[j].ResourceIncome.Count > 0)
			{
				tradingCompany.ResourceIncome.Add(tradingCompany.ExternalTradingRoutes[j].ResourceIncome);
			}
		}
		tradingCompany.ResourceIncome.Clean();
		float tradingCompanyIncomeMultiplier = GetTradingCompanyIncomeMultiplier(tradingCompany);
		tradingCompany.ResourceIncome.Multiply(tradingCompanyIncomeMultiplier);
		float baseEmpireMoney = tradingCompany.GetPropertyValue(SimulationProperties.TradingCompany.BaseEmpireMoney);
		if (baseEmpireMoney > 0f)
		{
			tradingCompany.ResourceIncome.Add(SimulationProperties.Empire.EmpireMoney, baseEmpireMoney);
		}
		float baseEmpireResearch = tradingCompany.GetPropertyValue(SimulationProperties.TradingCompany.BaseEmpireResearch);
		if (baseEmpireResearch > 0f)
		{
			tradingCompany.ResourceIncome.Add(SimulationProperties.Empire.EmpireResearch, baseEmpireResearch);
		}
	}

	/// <summary>
	/// Creates the structure at the current turn. Its supporting entity is the mothership when the
	/// node holds an exploited system, the system itself when it holds a normal one, and stays
	/// unset when this empire has no system there.
	/// </summary>
	private TradingCompanyStructure CreateTradingCompanyStructure(TradingCompanyStructureType tradingCompanyStructureType, GameEntityGUID tradingCompanyStructureGuid, NodePosition nodePosition, GameEntityGUID starSystemImprovementGUID)
	{
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.AssertNotNull(gameService);
		Game game = gameService.Game as Game;
		Diagnostics.AssertNotNull(game);
		TradingCompanyStructure tradingCompanyStructure = new TradingCompanyStructure(tradingCompanyStructureType, tradingCompanyStructureGuid, nodePosition, game.Turn, base.Empire.Index, starSystemImprovementGUID);
		IColonizedStarSystemRepositoryService colonyRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Diagnostics.AssertNotNull(colonyRepositoryService);
		ColonizedStarSystem colonizedStarSystem = colonyRepositoryService.GetValue(empire, nodePosition);
		if (colonizedStarSystem != null)
		{
			if (colonizedStarSystem is ExploitedStarSystem)
			{
				tradingCompanyStructure.SupportingGameEntityGUID = ((ExploitedStarSystem)colonizedStarSystem).Mothership.GUID;
			}
			else
			{
				tradingCompanyStructure.SupportingGameEntityGUID = colonizedStarSystem.GUID;
			}
		}
		return tradingCompanyStructure;
	}

	/// <summary>
	/// Zeroes the empire's TradingRouteIncome_ properties and each company's plain resource
	/// properties, so the two summing steps below start from zero.
	/// </summary>
	private void ClearEmpireTradingCompaniesSimulation()
	{
		for (int i = 0; i < TradingRouteIncomeResources.Length; i++)
		{
			StaticString propertyName = "TradingRouteIncome_" + TradingRouteIncomeResources[i];
			((SimulationObjectWrapper)empire).SetPropertyBaseValue(propertyName, 0f);
		}
		base.Empire.Refresh();
		for (int j = 0; j < tradingCompanies.Count; j++)
		{
			TradingCompany tradingCompany = tradingCompanies[j];
			for (int k = 0; k < TradingRouteIncomeResources.Length; k++)
			{
				StaticString resourceName = TradingRouteIncomeResources[k];
				tradingCompany.SetPropertyBaseValue(resourceName, 0f);
			}
			tradingCompany.Refresh();
		}
	}

	/// <summary>
	/// Adds every company's income items, including zero or negative amounts and those of inactive
	/// companies, onto the empire property named TradingRouteIncome_ plus the resource.
	/// </summary>
	private void UpdateEmpireTradingCompaniesSimulation()
	{
		for (int i = 0; i < tradingCompanies.Count; i++)
		{
			TradingCompany tradingCompany = tradingCompanies[i];
			for (int j = 0; j < tradingCompany.ResourceIncome.Items.Count; j++)
			{
				ResourceIncomeItem resourceIncomeItem = tradingCompany.ResourceIncome.Items[j];
				float amount = resourceIncomeItem.Amount;
				StaticString propertyName = "TradingRouteIncome_" + resourceIncomeItem.ResourceDefinitionName;
				float baseValue = ((SimulationObjectWrapper)empire).SimulationObject.GetProperty(propertyName).BaseValue;
				baseValue += amount;
				((SimulationObjectWrapper)empire).SetPropertyBaseValue(propertyName, baseValue);
			}
		}
		((SimulationObjectWrapper)empire).Refresh(silent: false);
	}

	/// <summary>
	/// Unlike the empire sum, only positive amounts are added, and only to resource properties the
	/// company actually has.
	/// </summary>
	private void UpdateTradingCompaniesSimulation()
	{
		for (int i = 0; i < tradingCompanies.Count; i++)
		{
			TradingCompany tradingCompany = tradingCompanies[i];
			if (tradingCompany.ResourceIncome.Count == 0)
			{
				continue;
			}
			for (int j = 0; j < tradingCompany.ResourceIncome.Items.Count; j++)
			{
				ResourceIncomeItem resourceIncomeItem = tradingCompany.ResourceIncome.Items[j];
				float amount = resourceIncomeItem.Amount;
				if (amount > 0f)
				{
					StaticString resourceDefinitionName = resourceIncomeItem.ResourceDefinitionName;
					if (tradingCompany.HasProperty(resourceDefinitionName))
					{
						float baseValue = tradingCompany.SimulationObject.GetProperty(resourceDefinitionName).BaseValue;
						baseValue += amount;
						tradingCompany.SetPropertyBaseValue(resourceDefinitionName, baseValue);
					}
				}
			}
			tradingCompany.Refresh();
		}
	}

	/// <summary>
	/// Evaluates the multiplier with the company registered as "TradingCompany". If evaluation
	/// throws, it falls back to 1, which leaves income unscaled.
	/// </summary>
	private float GetTradingCompanyIncomeMultiplier(TradingCompany tradingCompany)
	{
		lock (interpreterContext)
		{
			interpreterContext.Clear();
			interpreterContext.Register("TradingCompany", tradingCompany.SimulationObject);
			try
			{
				return (float)Interpreter.Execute(TradingCompanyIncomeMultiplierTokens, interpreterContext);
			}
			catch (Exception exception)
			{
				Game.LogException(exception);
				return 1f;
			}
		}
	}

	/// <summary>
	/// For a live system on a node this empire has at least identified, it flags every headquarters
	/// and subsidiary near that node, with wormhole links when available. Their income is
	/// recomputed on the next pass.
	/// </summary>
	private void ColonizedStarSystem_TradeRouteSystemBaseIncomeChanged(ColonizedStarSystem colonizedStarSystem)
	{
		Diagnostics.AssertNotNull(colonizedStarSystem);
		if (!colonizedStarSystem.Destroyed && colonizedStarSystem.Node != null && colonizedStarSystem.Node.Exploration.GetState(base.Empire) >= EntityExploration.State.Identified)
		{
			for (int i = 0; i < tradingCompanyHeadquarters.Count; i++)
			{
				if (colonizedStarSystem.Node.IsNear(tradingCompanyHeadquarters[i].NodePosition, empireHasWormholeTechnology))
				{
					tradingCompanyHeadquarters[i].IncomeDirty = true;
				}
			}
			for (int j = 0; j < tradingCompanySubsidiaries.Count; j++)
			{
				if (colonizedStarSystem.Node.IsNear(tradingCompanySubsidiaries[j].NodePosition, empireHasWormholeTechnology))
				{
					tradingCompanySubsidiaries[j].IncomeDirty = true;
				}
			}
		}
	}

	/// <summary>
	/// The private setter raises MarketplaceFeatureAvailabilityChanged only when the value actually
	/// changes.
	/// </summary>
	public bool HasAccessToMarketplace
	{
		get
		{
			return privateHasAccessToMarketplace;
		}
		private set
		{
			if (privateHasAccessToMarketplace != value)
			{
				privateHasAccessToMarketplace = value;
				OnMarketplaceAvailabilityChanged();
			}
		}
	}

	public SimulationObjectWrapper SimulationObjectWrapper => simulationObjectWrapper;

	/// <summary>
	/// The private setter raises the availability change only on a real change. That handler may
	/// grant the one-time headquarters slot.
	/// </summary>
	public bool HasAccessToTradingCompanies
	{
		get
		{
			return privateHasAccessToTradingCompanies;
		}
		private set
		{
			if (privateHasAccessToTradingCompanies != value)
			{
				privateHasAccessToTradingCompanies = value;
				OnTradingCompaniesAvailabilityChanged();
			}
		}
	}

	/// <summary>
	/// These counts are read from the empire simulation, not the lists, so they reflect the last
	/// UpdateStructuresCount or registry-driven maximums.
	/// </summary>
	public int NumberOfTradingCompanyHeadquarters => (int)((SimulationObjectWrapper)base.Empire).GetPropertyValue(SimulationProperties.Empire.NumberOfTradingCompanyHeadquarters);

	public int AvailableNumberOfTradingCompanyHeadquarters => (int)((SimulationObjectWrapper)base.Empire).GetPropertyValue(SimulationProperties.Empire.AvailableNumberOfTradingCompanyHeadquarters);

	public int MaximumNumberOfTradingCompanyHeadquarters => (int)((SimulationObjectWrapper)base.Empire).GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanyHeadquarters);

	public int NumberOfTradingCompanySubsidiaries => (int)((SimulationObjectWrapper)base.Empire).GetPropertyValue(SimulationProperties.Empire.NumberOfTradingCompanySubsidiaries);

	public int MaximumNumberOfTradingCompanySubsidiaries => (int)((SimulationObjectWrapper)base.Empire).GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanySubsidiaries);

	protected Cyrotor.WeakReference<IGameEntityRepositoryService> GameEntityRepositoryService { get; private set; }

	protected Cyrotor.WeakReference<ITradingCompanyRepositoryService> TradingCompanyRepositoryService { get; private set; }

	private Cyrotor.WeakReference<ITradingManagementService> TradingManagementService { get; set; }

	private Cyrotor.WeakReference<IPositioningService> PositioningService { get; set; }

	/// <summary>
	/// Both the main turn state and the finished state run the income pass on every update.
	/// </summary>
	void IGameStateUpdatable<GameClientState_Turn_Main>.Update(GameInterface gameInterface)
	{
		UpdateTradingRoutes();
	}

	void IGameStateUpdatable<GameClientState_Turn_Finished>.Update(GameInterface gameInterface)
	{
		UpdateTradingRoutes();
	}

	/// <summary>
	/// Subscribes to science, industry, interior and the system repository, then registers the four
	/// turn passes. OnRelease removes the same subscriptions.
	/// </summary>
	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		departmentOfScience = base.Empire.GetAgency<DepartmentOfScience>();
		if (departmentOfScience != null)
		{
			departmentOfScience.TechnologyUnlocked += DepartmentOfScience_TechnologyUnlocked;
		}
		departmentOfIndustry = base.Empire.GetAgency<DepartmentOfIndustry>();
		if (departmentOfIndustry != null)
		{
			departmentOfIndustry.AddConstructionChangeEventHandler<TradeCompanyHeadquartersStarSystemImprovementDefinition>(DepartmentOfIndustry_TradeCompanyHeadquartersStarSystemImprovementConstructionChange);
			departmentOfIndustry.AddConstructionChangeEventHandler<TradeCompanySubsidiaryStarSystemImprovementDefinition>(DepartmentOfIndustry_TradeCompanySubsidiaryStarSystemImprovementConstructionChange);
			departmentOfIndustry.StarSystemImprovementScrapped += DepartmentOfIndustry_StarSystemImprovementScrapped;
		}
		departmentOfTheInterior = base.Empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			departmentOfTheInterior.ColonizedStarSystemCollectionChange += DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
		}
		systemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Diagnostics.AssertNotNull(systemRepositoryService);
		systemRepositoryService.OnColonizedStarSystemCollectionChanged += SystemRepositoryService_OnColonizedStarSystemCollectionChanged;
		base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "DestroyLostTradingCompanies", GameClientState_Turn_End_DestroyLostTradingCompanies);
		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeTradingRoutesExperience", GameClientState_Turn_End_ComputeTradingRoutesExperience);
		base.Empire.RegisterPass("GameServerState_Turn_Ended", "SendCommercePendingOrders", GameServerState_Turn_Ended_SendCommercePendingOrders);
		base.Empire.RegisterPass("GameServerState_Turn_Ended", "BuildGhostTradingCompanyStructures", GameServerState_Turn_Ended_BuildGhostTradingCompanyStructures);
	}

	/// <summary>
	/// Resolves the service weak references, creates the department's simulation object once and
	/// attaches it under the empire. Already loaded structures are registered with the entity
	/// repository.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		GameEntityRepositoryService = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
		TradingCompanyRepositoryService = Services.GetServiceWeakRef<ITradingCompanyRepositoryService>();
		TradingManagementService = Services.GetServiceWeakRef<ITradingManagementService>();
		PositioningService = Services.GetServiceWeakRef<IPositioningService>();
		if (this.simulationObjectWrapper == null)
		{
			this.simulationObjectWrapper = new SimulationObjectWrapper("DepartmentOfCommerce");
			IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(throwOnError: false);
			if (database != null && database.TryGetValue("DepartmentOfCommerce", out var value))
			{
				this.simulationObjectWrapper.AddDescriptor(value, silent: false);
			}
		}
		((SimulationObjectWrapper)base.Empire).AddChild(this.simulationObjectWrapper);
		((SimulationObjectWrapper)base.Empire).Refresh(silent: false);
		Diagnostics.Assert(GameEntityRepositoryService != null && GameEntityRepositoryService.IsAlive && GameEntityRepositoryService.Target != null);
		foreach (TradingCompanyStructure enumerableTradingCompanyStructure in EnumerableTradingCompanyStructures)
		{
			GameEntityRepositoryService.Target.Register(enumerableTradingCompanyStructure);
		}
	}

	/// <summary>
	/// Reads tuning values and the four formulas from the registry. A single failing formula read
	/// or tokenization logs the exception and leaves later formulas unset. Loaded companies are
	/// then attached, registered and loaded, and this department subscribes to structure changes of
	/// every other major empire.
	/// </summary>
	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);
		TradingCompanyStructureDestructionDelay = Runtime.Registry.GetValue("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingCompanyStructureDestructionDelay", TradingCompanyStructureDestructionDelay);
		ResourceIncome.NeighbourModifier = Runtime.Registry.GetValue("Gameplay/Empire/Agencies/DepartmentOfCommerce/ResourceIncome/NeighbourModifier", ResourceIncome.NeighbourModifier);
		ResourceIncome.TradingCompanyHeadquartersModifier = Runtime.Registry.GetValue("Gameplay/Empire/Agencies/DepartmentOfCommerce/ResourceIncome/TradingCompanyHeadquartersModifier", ResourceIncome.TradingCompanyHeadquartersModifier);
		ResourceIncome.TradingCompanySubsidiaryModifier = Runtime.Registry.GetValue("Gameplay/Empire/Agencies/DepartmentOfCommerce/ResourceIncome/TradingCompanySubsidiaryModifier", ResourceIncome.TradingCompanySubsidiaryModifier);
		try
		{
			string incomeThresholdFormula = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingRoutesIncomeThresholdFormula");
			TradingRoutesIncomeThresholdTokens = Interpreter.TokenizeToReversePolishNotation(incomeThresholdFormula);
			string experienceThresholdFormula = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingRoutesExperienceThresholdFormula");
			TradingRoutesExperienceThresholdTokens = Interpreter.TokenizeToReversePolishNotation(experienceThresholdFormula);
			string incomeMultiplierFormula = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingCompanyIncomeMultiplierFormula");
			TradingCompanyIncomeMultiplierTokens = Interpreter.TokenizeToReversePolishNotation(incomeMultiplierFormula);
			string lengthModifierFormula = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingRouteLengthModifierFormula");
			TradingRouteLengthModifierTokens = Interpreter.TokenizeToReversePolishNotation(lengthModifierFormula);
		}
		catch (Exception exception)
		{
			Game.LogException(exception);
		}
		Diagnostics.Assert(TradingCompanyRepositoryService != null && TradingCompanyRepositoryService.IsAlive && TradingCompanyRepositoryService.Target != null);
		for (int i = 0; i < tradingCompanies.Count; i++)
		{
			TradingCompany tradingCompany = tradingCompanies[i];
			simulationObjectWrapper.AddChild(tradingCompany);
			GameEntityRepositoryService.Target.Register(tradingCompany);
			TradingCompanyRepositoryService.Target.Register(tradingCompany);
			tradingCompany.Load(this);
		}
		Game spaceGame = game as Game;
		IEnumerator<MajorEmpire> enumerator = spaceGame.EnumerableMajorEmpires.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				Empire otherEmpire = enumerator.Current;
				if (otherEmpire == empire)
				{
					continue;
				}
				DepartmentOfCommerce otherDepartment = otherEmpire.GetAgency<DepartmentOfCommerce>();
				Diagnostics.AssertNotNull(otherDepartment);
				otherDepartment.TradingCompanyStructureCollectionChanged += OtherDepartmentOfCommerce_TradingCompanyStructureCollectionChanged;
				otherDepartments.Add(otherDepartment);
			}
		}
		finally
		{
			((IDisposable)enumerator)?.Dispose();
		}
		// Any base wormhole speed above float.Epsilon counts as having wormhole technology.
		empireHasWormholeTechnology = ((SimulationObjectWrapper)empire).GetPropertyValue(SimulationProperties.Empire.BaseWormholeSpeed) > float.Epsilon;
	}

	protected virtual void OnMarketplaceAvailabilityChanged()
	{
		if (this.MarketplaceFeatureAvailabilityChanged != null)
		{
			this.MarketplaceFeatureAvailabilityChanged(this, new EventArgs());
		}
	}

	/// <summary>
	/// Raises the availability event. The first time access is granted it adds one available
	/// headquarters slot, unless that would exceed the maximum. Example: maximum 2, available 1
	/// gives 2. Maximum 1, available 1 is left unchanged, but the grant is still consumed.
	/// </summary>
	protected virtual void OnTradingCompaniesAvailabilityChanged()
	{
		if (this.TradingFeatureAvailabilityChanged != null)
		{
			this.TradingFeatureAvailabilityChanged(this, new EventArgs());
		}
		if (!HasAccessToTradingCompanies || tradingCompanyHeadquartersRewarded)
		{
			return;
		}
		tradingCompanyHeadquartersRewarded = true;
		float maximumHeadquarters = ((SimulationObjectWrapper)base.Empire).GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanyHeadquarters);
		float availableHeadquarters = ((SimulationObjectWrapper)base.Empire).GetPropertyValue(SimulationProperties.Empire.AvailableNumberOfTradingCompanyHeadquarters);
		if (!(availableHeadquarters + 1f > maximumHeadquarters))
		{
			availableHeadquarters += 1f;
			((SimulationObjectWrapper)base.Empire).SetPropertyBaseValue(SimulationProperties.Empire.AvailableNumberOfTradingCompanyHeadquarters, availableHeadquarters);
			((SimulationObjectWrapper)base.Empire).Refresh(silent: true);
		}
	}

	/// <summary>
	/// Drops service references, unsubscribes every handler added in OnInitialize and OnLoadGame,
	/// and releases or disposes structures, companies and cached external structures. The static
	/// interpreter used by routes is also cleared.
	/// </summary>
	protected override void OnRelease()
	{
		TradingManagementService = null;
		TradingCompanyRepositoryService = null;
		GameEntityRepositoryService = null;
		if (systemRepositoryService != null)
		{
			systemRepositoryService.OnColonizedStarSystemCollectionChanged -= SystemRepositoryService_OnColonizedStarSystemCollectionChanged;
			systemRepositoryService = null;
		}
		if (interpreterContext != null)
		{
			interpreterContext.Clear();
			interpreterContext = null;
		}
		if (simulationObjectWrapper != null)
		{
			simulationObjectWrapper.Dispose();
			simulationObjectWrapper = null;
		}
		for (int i = 0; i < tradingCompanyHeadquarters.Count; i++)
		{
			tradingCompanyHeadquarters[i].Release();
		}
		tradingCompanyHeadquarters.Clear();
		for (int j = 0; j < tradingCompanySubsidiaries.Count; j++)
		{
			tradingCompanySubsidiaries[j].Release();
		}
		tradingCompanySubsidiaries.Clear();
		for (int k = 0; k < tradingCompanies.Count; k++)
		{
			tradingCompanies[k].Dispose();
		}
		tradingCompanies.Clear();
		for (int l = 0; l < externalStructuresCache.Count; l++)
		{
			externalStructuresCache[l].Release();
		}
		externalStructuresCache.Clear();
		if (departmentOfTheInterior != null)
		{
			departmentOfTheInterior.ColonizedStarSystemCollectionChange -= DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
			departmentOfTheInterior = null;
		}
		if (departmentOfIndustry != null)
		{
			departmentOfIndustry.RemoveConstructionChangeEventHandler<TradeCompanyHeadquartersStarSystemImprovementDefinition>(DepartmentOfIndustry_TradeCompanyHeadquartersStarSystemImprovementConstructionChange);
			departmentOfIndustry.RemoveConstructionChangeEventHandler<TradeCompanySubsidiaryStarSystemImprovementDefinition>(DepartmentOfIndustry_TradeCompanySubsidiaryStarSystemImprovementConstructionChange);
			departmentOfIndustry.StarSystemImprovementScrapped -= DepartmentOfIndustry_StarSystemImprovementScrapped;
			departmentOfIndustry = null;
		}
		if (departmentOfScience != null)
		{
			departmentOfScience.TechnologyUnlocked -= DepartmentOfScience_TechnologyUnlocked;
			departmentOfScience = null;
		}
		for (int m = 0; m < otherDepartments.Count; m++)
		{
			otherDepartments[m].TradingCompanyStructureCollectionChanged -= OtherDepartmentOfCommerce_TradingCompanyStructureCollectionChanged;
		}
		otherDepartments.Clear();
		TradingRoute.ClearStaticInterpreter();
		base.OnRelease();
	}

	/// <summary>
	/// Only acts when the empire has a server controller. A completed headquarters construction on
	/// a known system queues its node; the order is posted later by the SendCommercePendingOrders
	/// pass.
	/// </summary>
	private void DepartmentOfIndustry_TradeCompanyHeadquartersStarSystemImprovementConstructionChange(object sender, ConstructionChangeEventArgs e)
	{
		Diagnostics.Assert(e.Construction.ConstructibleElement != null && ((ICategoryProvider)e.Construction.ConstructibleElement).Category == StarSystemImprovementDefinition.ReadOnlyCategory);
		Diagnostics.Assert(((ICategoryProvider)e.Construction.ConstructibleElement).SubCategory == IndustryConstructibleElement.SubCategoryTradingCompanyStructure);
		if (empire.PlayerControllers == null || empire.PlayerControllers.Server == null)
		{
			return;
		}
		if (!GameEntityRepositoryService.Target.TryGetValue<ColonizedStarSystem>(e.Construction.ConstructionContext.GUID, out var colonizedStarSystem))
		{
			return;
		}
		if (e.Action == ConstructionChangeEventAction.Completed)
		{
			pendingTradingCompanyLocations.Add(colonizedStarSystem.NodePosition);
		}
	}

	/// <summary>
	/// Same as the headquarters handler, but queues a subsidiary location.
	/// </summary>
	private void DepartmentOfIndustry_TradeCompanySubsidiaryStarSystemImprovementConstructionChange(object sender, ConstructionChangeEventArgs e)
	{
		Diagnostics.Assert(e.Construction.ConstructibleElement != null && ((ICategoryProvider)e.Construction.ConstructibleElement).Category == StarSystemImprovementDefinition.ReadOnlyCategory);
		Diagnostics.Assert(((ICategoryProvider)e.Construction.ConstructibleElement).SubCategory == IndustryConstructibleElement.SubCategoryTradingCompanyStructure);
		if (empire.PlayerControllers == null || empire.PlayerControllers.Server == null)
		{
			return;
		}
		if (!GameEntityRepositoryService.Target.TryGetValue<ColonizedStarSystem>(e.Construction.ConstructionContext.GUID, out var colonizedStarSystem))
		{
			return;
		}
		if (e.Action == ConstructionChangeEventAction.Completed)
		{
			pendingTradingCompanySubsidiaryLocations.Add(colonizedStarSystem.NodePosition);
		}
	}

	/// <summary>
	/// Destroys the first structure linked to the scrapped improvement, then stops, because
	/// destruction changes the lists being enumerated.
	/// </summary>
	private void DepartmentOfIndustry_StarSystemImprovementScrapped(object sender, StarSystemImprovementScrappedEventArgs e)
	{
		foreach (TradingCompanyStructure enumerableTradingCompanyStructure in EnumerableTradingCompanyStructures)
		{
			if (enumerableTradingCompanyStructure.ImprovementGUID == e.StarSystemImprovement.GUID)
			{
				DestroyTradingCompanyStructure(enumerableTradingCompanyStructure);
				break;
			}
		}
	}

	/// <summary>
	/// Checks, after any technology unlock, whether marketplace access, trading company access or
	/// wormhole travel became available. Wormholes change pathfinding, so routes are rebuilt when
	/// they first appear.
	/// </summary>
	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement technology)
	{
		if (!HasAccessToMarketplace && base.Empire.HasAccessToMarketplace)
		{
			HasAccessToMarketplace = true;
		}
		if (!HasAccessToTradingCompanies && base.Empire.CanHaveTradingCompanies)
		{
			HasAccessToTradingCompanies = true;
		}
		if (!empireHasWormholeTechnology && base.Empire.HasWormholeTechnology)
		{
			empireHasWormholeTechnology = true;
			CreateNewTradingRoutes();
			CreateAndDestroyExternalRoutes();
		}
	}

	/// <summary>
	/// With ghost systems and at least one headquarters, a newly added system without a subsidiary
	/// gets a create order when on the server and only in the main, finished or launched client
	/// states. A removed system loses its subsidiary, with the destroyed event skipped when the
	/// system is a ghost.
	/// </summary>
	private void DepartmentOfTheInterior_ColonizedStarSystemCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		if (!empire.HasGhostSystems || NumberOfTradingCompanyHeadquarters <= 0 || e.Action == CollectionChangeAction.Refresh)
		{
			return;
		}
		ColonizedStarSystem colonizedStarSystem = e.Element as ColonizedStarSystem;
		Diagnostics.AssertNotNull(colonizedStarSystem);
		TradingCompanyStructure tradingCompanySubsidiaryAtNodePosition = GetTradingCompanySubsidiaryAtNodePosition(colonizedStarSystem.NodePosition);
		if (e.Action == CollectionChangeAction.Add)
		{
			if (tradingCompanySubsidiaryAtNodePosition == null && empire.PlayerControllers.Server != null)
			{
				IEndTurnControl endTurnControl = Services.GetService<IEndTurnService>() as IEndTurnControl;
				Diagnostics.AssertNotNull(endTurnControl);
				if (endTurnControl.LastGameClientState is GameClientState_Turn_Main || endTurnControl.LastGameClientState is GameClientState_Turn_Finished || endTurnControl.LastGameClientState is GameClientState_GameLaunchedAndReady)
				{
					Order order = new OrderCreateTradingCompanySubsidiary(empire.Index, colonizedStarSystem.NodePosition);
					empire.PlayerControllers.Server.PostOrder(order);
				}
			}
		}
		else if (tradingCompanySubsidiaryAtNodePosition != null)
		{
			DestroyTradingCompanyStructure(tradingCompanySubsidiaryAtNodePosition, colonizedStarSystem.State != StarSystemState.Ghost);
		}
	}

	/// <summary>
	/// A removed system of this empire takes down every structure on its node. Any change to a
	/// system, whoever owns it, flags this empire's routes through its node for a blockade check.
	/// </summary>
	private void SystemRepositoryService_OnColonizedStarSystemCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		ColonizedStarSystem colonizedStarSystem = e.Element as ColonizedStarSystem;
		Diagnostics.AssertNotNull(colonizedStarSystem);
		if (colonizedStarSystem.Empire == empire && e.Action == CollectionChangeAction.Remove)
		{
			for (int headquarterIndex = tradingCompanyHeadquarters.Count - 1; headquarterIndex >= 0; headquarterIndex--)
			{
				if (tradingCompanyHeadquarters[headquarterIndex].NodePosition == colonizedStarSystem.NodePosition)
				{
					DestroyTradingCompanyStructure(tradingCompanyHeadquarters[headquarterIndex]);
				}
			}
			for (int subsidiaryIndex = tradingCompanySubsidiaries.Count - 1; subsidiaryIndex >= 0; subsidiaryIndex--)
			{
				if (tradingCompanySubsidiaries[subsidiaryIndex].NodePosition == colonizedStarSystem.NodePosition)
				{
					DestroyTradingCompanyStructure(tradingCompanySubsidiaries[subsidiaryIndex]);
				}
			}
		}
		foreach (TradingRoute tradingRoutePassingThroughNode in GetTradingRoutesPassingThroughNode(colonizedStarSystem.NodePosition))
		{
			tradingRoutePassingThroughNode.BlockadeDirty = true;
		}
	}

	/// <summary>
	/// Any change to another empire's structures can add or remove shared subsidiaries, so external
	/// routes are re-synced.
	/// </summary>
	private void OtherDepartmentOfCommerce_TradingCompanyStructureCollectionChanged(object sender, TradingCompanyStructureCollectionChangedEventArgs e)
	{
		CreateAndDestroyExternalRoutes();
	}

	/// <summary>
	/// A guarded node carrying this empire's routes is recorded as blockaded, and an unguarded node
	/// is removed from the list. Every route through the node is then flagged for a blockade check
	/// on the next update.
	/// </summary>
	private void UpdateBlockadeOnNode(GameNode gameNode)
	{
		if (tradingCompanies == null || tradingCompanies.Count <= 0)
		{
			return;
		}
		if (gameNode.IsGuarded)
		{
			if (!nodesBlockaded.Contains(gameNode.NodePosition) && HasTradingRoutesPassingThroughNode(gameNode.NodePosition))
			{
				nodesBlockaded.Add(gameNode.NodePosition);
			}
		}
		else if (nodesBlockaded.Contains(gameNode.NodePosition))
		{
			nodesBlockaded.Remove(gameNode.NodePosition);
		}
		foreach (TradingRoute tradingRoutesPassingThroughNode in GetTradingRoutesPassingThroughNode(gameNode.NodePosition))
		{
			for (int i = 0; i < tradingRoutesPassingThroughNode.Path.Length; i++)
			{
				if (tradingRoutesPassingThroughNode.Path[i] == gameNode.NodePosition)
				{
					tradingRoutesPassingThroughNode.BlockadeDirty = true;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Recomputes the blockade and disables the route only on a hard blockade. A route that becomes
	/// enabled again regains income once its income is recomputed.
	/// </summary>
	private void UpdateBlockade(TradingRoute tradingRoute)
	{
		tradingRoute.UpdateBlockade(empire);
		bool enable = !tradingRoute.Blockade.IsBeingHardBlockaded;
		EnableTradingRoute(tradingRoute, enable);
	}

	/// <summary>
	/// Adds the income of every colonized system on the node, whatever empire owns it, into the
	/// given accumulator and returns it.
	/// </summary>
	private ResourceIncome ComputeResourceIncome(NodePosition nodePosition, ResourceIncome resourceIncome)
	{
		IColonizedStarSystemRepositoryService colonyRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Diagnostics.AssertNotNull(colonyRepositoryService);
		foreach (ColonizedStarSystem value in colonyRepositoryService.GetValues(nodePosition))
		{
			ResourceIncome systemIncome = ComputeResourceIncome(value);
			if (systemIncome.Count > 0)
			{
				resourceIncome.Add(systemIncome);
			}
		}
		return resourceIncome;
	}

	/// <summary>
	/// Collects each positive TradingRouteSystemBaseIncome_ property of the system, keyed by the
	/// plain resource name.
	/// </summary>
	private ResourceIncome ComputeResourceIncome(ColonizedStarSystem colonizedStarSystem)
	{
		ResourceIncome resourceIncome = new ResourceIncome();
		for (int i = 0; i < TradingRouteIncomeResources.Length; i++)
		{
			StaticString resourceName = TradingRouteIncomeResources[i];
			float propertyValue = colonizedStarSystem.GetPropertyValue("TradingRouteSystemBaseIncome_" + ((string)resourceName));
			if (propertyValue > 0f)
			{
				resourceIncome.Add(resourceName, propertyValue);
			}
		}
		return resourceIncome;
	}

	/// <summary>
	/// A structure without a valid node keeps empty income. Otherwise its node income is scaled by
	/// the headquarters or subsidiary modifier, and each identified neighbour's income is added
	/// scaled by the neighbour modifier. Example: 10 money on the node with a modifier of 0.5 plus
	/// 4 on one neighbour with a modifier of 0.25 gives 6.
	/// </summary>
	private void ComputeTradingCompanyStructureIncome(TradingCompanyStructure tradingCompanyStructure)
	{
		tradingCompanyStructure.ResourceIncome.ClearItems();
		if (tradingCompanyStructure.NodePosition.IsValid)
		{
			float modifier = 0f;
			if (tradingCompanyStructure.TradingCompanyStructureType == TradingCompanyStructureType.Headquarters)
			{
				modifier = ResourceIncome.TradingCompanyHeadquartersModifier;
			}
			else
			{
				modifier = ResourceIncome.TradingCompanySubsidiaryModifier;
			}
			ComputeResourceIncome(tradingCompanyStructure.NodePosition, tradingCompanyStructure.ResourceIncome);
			tradingCompanyStructure.ResourceIncome.Multiply(modifier);
			IPositioningService positioningService = Services.GetService<IPositioningService>();
			Diagnostics.AssertNotNull(positioningService);
			GameNode gameNode = positioningService.GetGameNode(tradingCompanyStructure.NodePosition);
			Diagnostics.AssertNotNull(gameNode);
			foreach (GameNode neighbour in gameNode.GetNeighbours(empireHasWormholeTechnology, base.Empire.Index))
			{
				if (neighbour.Exploration.GetState(base.Empire) >= EntityExploration.State.Identified)
				{
					ResourceIncome resourceIncome = new ResourceIncome();
					ComputeResourceIncome(neighbour.NodePosition, resourceIncome);
					resourceIncome.Multiply(ResourceIncome.NeighbourModifier);
					tradingCompanyStructure.ResourceIncome.Add(resourceIncome);
				}
			}
		}
	}
}
