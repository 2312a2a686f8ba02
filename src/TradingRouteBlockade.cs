/*
 * Holds the blockade state of one trading route: route-wide hard and soft flags plus a per-node
 * info array parallel to the route's path. UpdateBlockade resets the flags and walks the path. At
 * each node, CheckHardBlockade asks whether a foreign colony sits there and CheckSoftBlockade asks
 * whether a hostile guard holds it. The blockading empire and the leech ratio are written into the
 * node info that TradingRoute.ComputeIncome reads later. Service references are held weakly and
 * fetched again when lost.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public class TradingRouteBlockade : ISerializable
{
	/// <summary>
	/// Creates one unblockaded info per path node. The path must already be set, and nothing here
	/// resizes the array when the path changes later.
	/// </summary>
	public TradingRouteBlockade(TradingRoute tradingRoute)
	{
		this.NodeInfo = new TradingRouteBlockadedNodeInfo[tradingRoute.Path.Length];
		for (int i = 0; i < tradingRoute.Path.Length; i++)
		{
			this.NodeInfo[i] = new TradingRouteBlockadedNodeInfo();
		}
	}

	public TradingRouteBlockade()
	{
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.IsBeingHardBlockaded = serializer.SerializeAttribute<bool>("IsBeingHardBlockaded", this.IsBeingHardBlockaded);
		this.IsBeingSoftBlockaded = serializer.SerializeAttribute<bool>("IsBeingSoftBlockaded", this.IsBeingSoftBlockaded);
		this.IsBeingSoftBlockadedOnHQ = serializer.SerializeAttribute<bool>("IsBeingSoftBlockadedOnHQ", this.IsBeingSoftBlockadedOnHQ);
		this.IsBeingSoftBlockadedOnSubsidiary = serializer.SerializeAttribute<bool>("IsBeingSoftBlockadedOnSubsidiary", this.IsBeingSoftBlockadedOnSubsidiary);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Each per-node info is stored as a NodeInfo element inside NodeInfos.
		this.NodeInfo = serializer.SerializeElement<TradingRouteBlockadedNodeInfo>("NodeInfos", this.NodeInfo, "NodeInfo");
	}

	public bool IsBeingHardBlockaded { get; private set; }

	public bool IsBeingSoftBlockaded { get; private set; }

	public bool IsBeingSoftBlockadedOnHQ { get; private set; }

	public bool IsBeingSoftBlockadedOnSubsidiary { get; private set; }

	public TradingRouteBlockadedNodeInfo[] NodeInfo { get; set; }

	/// <summary>
	/// Index 0 is the headquarters end of the path, matching how UpdateBlockade sets IsHeadquarter.
	/// </summary>
	public TradingRouteBlockadedNodeInfo HeadquarterInfo
	{
		get
		{
			return this.NodeInfo[0];
		}
	}

	/// <summary>
	/// The last index is the subsidiary end of the path.
	/// </summary>
	public TradingRouteBlockadedNodeInfo SubsidiaryInfo
	{
		get
		{
			return this[this.NodeInfo.Length - 1];
		}
	}

	public bool IsBlockaded
	{
		get
		{
			return this.IsBeingSoftBlockaded || this.IsBeingHardBlockaded;
		}
	}

	private IPositioningService PositioningService
	{
		get
		{
			if (this.privatePositioningService == null || this.privatePositioningService.Target == null)
			{
				this.privatePositioningService = Services.GetServiceWeakRef<IPositioningService>();
			}
			global::Game.AssertNotNull(this.privatePositioningService);
			global::Game.AssertNotNull(this.privatePositioningService.Target);
			return this.privatePositioningService.Target;
		}
	}

	private IColonizedStarSystemRepositoryService ColonizedSystemRepoService
	{
		get
		{
			if (this.privateColonizedSystemRepoService == null || this.privateColonizedSystemRepoService.Target == null)
			{
				this.privateColonizedSystemRepoService = Services.GetServiceWeakRef<IColonizedStarSystemRepositoryService>();
			}
			global::Game.AssertNotNull(this.privateColonizedSystemRepoService);
			global::Game.AssertNotNull(this.privateColonizedSystemRepoService.Target);
			return this.privateColonizedSystemRepoService.Target;
		}
	}

	/// <summary>
	/// Cached weakly and fetched again through the game service, like the other service properties.
	/// </summary>
	private global::Game GameService
	{
		get
		{
			if (this.privateGame == null || null == this.privateGame.Target)
			{
				IGameService service = Services.GetService<IGameService>();
				global::Game.AssertNotNull(service);
				this.privateGame = (Cyrotor.WeakReference<global::Game>)(service.Game as global::Game);
			}
			global::Game.AssertNotNull(this.privateGame);
			global::Game.AssertNotNull(this.privateGame.Target);
			return this.privateGame.Target;
		}
	}

	public TradingRouteBlockadedNodeInfo this[int index]
	{
		get
		{
			return this.NodeInfo[index];
		}
	}

	/// <summary>
	/// An endpoint system's visibility is used only when its empire has ghost systems. Otherwise a
	/// null visibility turns off that filter in both checks. The route-wide flags are reset and
	/// then only OR-ed, so one blockaded node is enough to set each one.
	/// </summary>
	public void UpdateBlockade(Empire owner, TradingRoute tradingRoute)
	{
		NodePosition[] path = tradingRoute.Path;
		EntityVisibility headquartersVisibility = null;
		ColonizedStarSystem colonizedStarSystem = tradingRoute.TradingCompanyHeadquartersStructure.GetSupportingEntity() as ColonizedStarSystem;
		if (colonizedStarSystem != null && colonizedStarSystem.Empire.HasGhostSystems)
		{
			headquartersVisibility = colonizedStarSystem.Visibility;
		}
		EntityVisibility subsidiaryVisibility = null;
		ColonizedStarSystem colonizedStarSystem2 = tradingRoute.TradingCompanySubsidiaryStructure.GetSupportingEntity() as ColonizedStarSystem;
		if (colonizedStarSystem2 != null && colonizedStarSystem2.Empire.HasGhostSystems)
		{
			subsidiaryVisibility = colonizedStarSystem2.Visibility;
		}
		this.ResetBlockadeState();
		for (int i = 0; i < path.Length; i++)
		{
			this.NodeInfo[i].IsHeadquarter = (i == 0);
			this.NodeInfo[i].IsSubsidiary = (i == path.Length - 1);
			// Both checks run on every node, so a node can count as hard and soft blockaded at
			// once.
			this.IsBeingHardBlockaded |= this.CheckHardBlockade(owner, path[i], ref this.NodeInfo[i], headquartersVisibility, subsidiaryVisibility);
			if (this.CheckSoftBlockade(owner, path[i], ref this.NodeInfo[i], headquartersVisibility, subsidiaryVisibility))
			{
				this.IsBeingSoftBlockaded = true;
				this.IsBeingSoftBlockadedOnHQ |= this.NodeInfo[i].IsHeadquarter;
				this.IsBeingSoftBlockadedOnSubsidiary |= this.NodeInfo[i].IsSubsidiary;
			}
		}
	}

	/// <summary>
	/// The first colony on the node that belongs to another empire and is in the Colony state
	/// blocks the route, provided that empire does not grant the owner RelayTradingRoutes and,
	/// where visibility applies, sees both endpoint systems at least as Visible. A null or empty
	/// list, or colonies that all fail these tests, let the route through.
	/// </summary>
	private bool CheckHardBlockade(Empire owner, NodePosition position, ref TradingRouteBlockadedNodeInfo blockadeInfo, EntityVisibility headquartersVisibility, EntityVisibility subsidiaryVisibility)
	{
		List<ColonizedStarSystem> valuesAsAList = this.ColonizedSystemRepoService.GetValuesAsAList(position);
		if (valuesAsAList == null)
		{
			return false;
		}
		for (int i = 0; i < valuesAsAList.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = valuesAsAList[i];
			if (colonizedStarSystem.Empire != owner && colonizedStarSystem.State == StarSystemState.Colony)
			{
				if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(colonizedStarSystem.Empire, owner, DiplomaticAbilityDefinition.Names.RelayTradingRoutes))
				{
					if (headquartersVisibility == null || headquartersVisibility[colonizedStarSystem.Empire] >= EntityVisibility.Layer.Visible)
					{
						if (subsidiaryVisibility == null || subsidiaryVisibility[colonizedStarSystem.Empire] >= EntityVisibility.Layer.Visible)
						{
							blockadeInfo.IsBeingHardBlockadedByEmpireIndex = colonizedStarSystem.Empire.Index;
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// A soft blockade needs a guard from another empire, an owner that does not ignore blockades,
	/// BlockTradingRoutes from the displayed guarding empire without an ignored cold war, and sight
	/// of both endpoints. Diplomacy and visibility use the displayed guarding empire, while the
	/// stored index is the actual guard. The leech ratio is the guard's fleet blockade power.
	/// </summary>
	private bool CheckSoftBlockade(Empire owner, NodePosition position, ref TradingRouteBlockadedNodeInfo blockadeInfo, EntityVisibility headquartersVisibility, EntityVisibility subsidiaryVisibility)
	{
		GameNode gameNode = this.PositioningService.GetGameNode(position);
		global::Game.AssertNotNull(gameNode);
		if (!gameNode.IsGuarded || owner.Index == gameNode.GuardingEmpireIndex)
		{
			return false;
		}
		if (owner.IgnoresTradingRouteBlockade)
		{
			return false;
		}
		Empire empire = this.GameService.Empires[gameNode.GuardingDisplayedEmpireIndex];
		if (owner.IgnoresColdWarTradingRouteBlockade && DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, owner, DiplomaticAbilityDefinition.Names.ColdWar))
		{
			return false;
		}
		if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, owner, DiplomaticAbilityDefinition.Names.BlockTradingRoutes))
		{
			return false;
		}
		if (headquartersVisibility != null && headquartersVisibility[empire] < EntityVisibility.Layer.Visible)
		{
			return false;
		}
		if (subsidiaryVisibility != null && subsidiaryVisibility[empire] < EntityVisibility.Layer.Visible)
		{
			return false;
		}
		blockadeInfo.IsBeingSoftBlockadedByEmpireIndex = gameNode.GuardingEmpireIndex;
		blockadeInfo.PotentialSoftBlockadeLeechRatio = gameNode.GuardingEmpireFleetBlockadePower;
		return true;
	}

	/// <summary>
	/// Clears only the route-wide flags; the node infos keep their fields.
	/// </summary>
	private void ResetBlockadeState()
	{
		this.IsBeingHardBlockaded = false;
		this.IsBeingSoftBlockaded = false;
		this.IsBeingSoftBlockadedOnSubsidiary = false;
		this.IsBeingSoftBlockadedOnHQ = false;
	}

	private WeakReference<IPositioningService> privatePositioningService;

	private WeakReference<IColonizedStarSystemRepositoryService> privateColonizedSystemRepoService;

	private WeakReference<global::Game> privateGame;
}
