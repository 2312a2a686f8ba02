/*
 * Guards a game node for the initiating empire: it marks the node's star system as guarded, sorts
 * the colonized systems there into protected or blockaded ones, and intercepts visible foreign
 * fleets that arrive. Load finds the node from the context GUID and subscribes to fleet, node,
 * visibility and diplomacy events. Those handlers only set dirty flags or call RefreshEffects.
 * ClientUpdate then recomputes the flagged values, and ClientEndTurn recomputes all of them while
 * the action is in Main state. The recomputed values are fleet blockade power on the node, siege
 * power on blockaded systems and trading-route leech per fleet. ClientFinalize undoes the
 * descriptors, the node guard fields and any interceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Serialization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Version 1 adds the list of already notified blockaded systems to saved data; SerializeElements
/// skips it when reading older versions.
/// </summary>
[SerializationVersion(1u)]
public class GuardEmpireLocalAction : EmpireLocalAction
{
	/// <summary>
	/// Looked up in the SimulationDescriptor database and added to the star system node between
	/// ClientInitialize and ClientFinalize.
	/// </summary>
	public static readonly StaticString GuardedGameNodeDescriptorName = "GuardedGameNode";

	public static readonly StaticString InitiateActionDefinitionReference = "InitiateGuardFleetAction";

	/// <summary>
	/// Belongs to DisplayedEmpire as it was at Load and is kept so Release can unsubscribe from the
	/// same instance.
	/// </summary>
	private DepartmentOfForeignAffairs departmentOfForeignAffairs;

	/// <summary>
	/// Systems that received protect descriptors; emptied by ApplyEffects whenever at least one
	/// system is blockaded.
	/// </summary>
	private List<ColonizedStarSystem> protectedSystems = new List<ColonizedStarSystem>();

	/// <summary>
	/// Set by Load and by the node's trading-route income refresh; tells UpdateValuesIFN to
	/// recompute the leeched income.
	/// </summary>
	private bool simulationDirty;

	private List<ColonizedStarSystem> blockadedSystems = new List<ColonizedStarSystem>();

	/// <summary>
	/// Persisted, so a blockade that was already announced is not announced again after loading.
	/// </summary>
	private List<GameEntityGUID> systemsForWhichBlockadeEventWasFired = new List<GameEntityGUID>();

	/// <summary>
	/// Set on ClientInitialize, on own fleet arrival or departure, and on a fleet's blockade power
	/// change; drives publishing guard data on the node.
	/// </summary>
	private bool blockadePowerDirty;

	private IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService;

	/// <summary>
	/// Sum, over the routes crossing this node, of each route's raw income scaled by its leech
	/// ratio at this node.
	/// </summary>
	private ResourceIncome leechedIncome = new ResourceIncome();

	/// <summary>
	/// Scratch income reused for each fleet in UpdateTradingRouteLeechSimulation.
	/// </summary>
	private ResourceIncome fleetLeechedIncome = new ResourceIncome();

	/// <summary>
	/// Holds one zero-amount item per trading-route income resource, built in Load.
	/// </summary>
	private ResourceIncome emptyFleetLeechedIncome = new ResourceIncome();

	/// <summary>
	/// Keyed by the index of the empire that owns each route's trading company headquarters;
	/// rebuilt on every UpdateTradingRoutesBlockadeInfo.
	/// </summary>
	private Dictionary<int, RouteBlockadeInfo> routeBlockadeInfos = new Dictionary<int, RouteBlockadeInfo>();

	/// <summary>
	/// Starts true so the first update writes siege power to blockaded systems.
	/// </summary>
	private bool blockadeOrbitingMilitaryPowerDirty = true;

	/// <summary>
	/// Per owner empire, counts of this guard's blockaded routes, reported in the end-of-turn tick
	/// events.
	/// </summary>
	private class RouteBlockadeInfo
	{
		public Empire Empire;

		/// <summary>
		/// Routes whose headquarters or subsidiary node is this node.
		/// </summary>
		public int StructuresBlockadeCount;

		/// <summary>
		/// Routes that only pass through this node, counted only when their leech ratio here is
		/// above zero.
		/// </summary>
		public int RoutesBlockadeCount;

		public RouteBlockadeInfo(Empire empire)
		{
			Empire = empire;
		}
	}

	/// <summary>
	/// Returns the displayed empire of the first fleet that shows a different one from Empire; with
	/// no such fleet, or no fleets, it returns Empire.
	/// </summary>
	public Empire DisplayedEmpire
	{
		get
		{
			foreach (Fleet fleet in Fleets)
			{
				if (fleet.DisplayedEmpire != Empire)
				{
					return fleet.DisplayedEmpire;
				}
			}
			return Empire;
		}
	}

	/// <summary>
	/// Null when the definition is of another type.
	/// </summary>
	protected GuardEmpireLocalActionDefinition GuardEmpireLocalActionDefinition => base.Definition as GuardEmpireLocalActionDefinition;

	public GuardEmpireLocalAction(ulong entityActionID, GuardEmpireLocalActionDefinition definition, Empire initiator, EntityActionContext_InitiatedAction context)
		: base(entityActionID, definition, initiator, context)
	{
	}

	protected GuardEmpireLocalAction()
	{
	}

	/// <summary>
	/// Does nothing when the node is not a star system node or when the descriptor is missing from
	/// the database.
	/// </summary>
	private void ApplyGuardDescriptor()
	{
		Game.AssertNotNull(base.GameNode);
		if (base.StarSystemNode != null)
		{
			IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
			SimulationDescriptor value;
			if (database.TryGetValue(GuardedGameNodeDescriptorName, out value))
			{
				base.StarSystemNode.SimulationObject.AddDescriptor(value);
			}
		}
	}

	/// <summary>
	/// Mirrors ApplyGuardDescriptor and is called from ClientFinalize.
	/// </summary>
	private void RemoveGuardDescriptor()
	{
		Game.AssertNotNull(base.GameNode);
		if (base.StarSystemNode != null)
		{
			IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
			SimulationDescriptor value;
			if (database.TryGetValue(GuardedGameNodeDescriptorName, out value))
			{
				base.StarSystemNode.SimulationObject.RemoveDescriptor(value);
			}
		}
	}

	/// <summary>
	/// Remove before apply so descriptors are never added twice and systems that no longer qualify
	/// lose their effects. A system that stays blockaded keeps its GUID, so its blockade event is not
	/// notified again; one no longer blockaded is forgotten.
	/// </summary>
	private void RefreshEffects()
	{
		List<ColonizedStarSystem> previouslyBlockadedSystems = new List<ColonizedStarSystem>(blockadedSystems);
		// RemoveEffects drops the GUID of each blockaded system, so the list is copied first and
		// restored; ApplyBlockadeEffects then skips systems still listed.
		List<GameEntityGUID> notifiedSystemGUIDs = new List<GameEntityGUID>(systemsForWhichBlockadeEventWasFired);
		RemoveEffects();
		systemsForWhichBlockadeEventWasFired = notifiedSystemGUIDs;
		ApplyEffects();
		// Example: before {A, B}, after {A, C}. The restored list is {A, B}, and applying C adds
		// C. B was blockaded before and not after, so it is removed, leaving {A, C}.
		systemsForWhichBlockadeEventWasFired.RemoveAll(guid => previouslyBlockadedSystems.Exists(system => system.GUID == guid) && !blockadedSystems.Exists(system => system.GUID == guid));
	}

	private void RemoveEffects()
	{
		// Each system's effects are removed while it is still at index 0, then it is taken out,
		// until both lists are empty.
		while (protectedSystems.Count > 0)
		{
			RemoveProtectEffects(protectedSystems[0]);
			protectedSystems.RemoveAt(0);
		}
		while (blockadedSystems.Count > 0)
		{
			RemoveBlockadeEffects(blockadedSystems[0]);
			blockadedSystems.RemoveAt(0);
		}
	}

	private void ApplyEffects()
	{
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		// Only systems at the node position of the initiated action are considered; a null result
		// leaves both lists empty.
		IEnumerable<ColonizedStarSystem> enumerable = colonizedStarSystemRepositoryService.GetValues(Context_InitiatedAction.GameNode.NodePosition);
		if (enumerable == null)
		{
			return;
		}
		foreach (ColonizedStarSystem nodeSystem in enumerable)
		{
			// Lost systems and systems that Empire does not yet know are skipped and are not
			// marked dirty.
			if (nodeSystem.State == StarSystemState.Lost || nodeSystem.Visibility[Empire] < EntityVisibility.Layer.Known)
			{
				continue;
			}
			// The guarding empire's own systems are always protected, whatever the diplomacy.
			if (nodeSystem.Empire == Empire)
			{
				protectedSystems.Add(nodeSystem);
				continue;
			}
			// When the displayed empire is a lesser empire, every other known system is blockaded
			// without a diplomacy check.
			if (DisplayedEmpire is LesserEmpire)
			{
				blockadedSystems.Add(nodeSystem);
				continue;
			}
			// Protect is checked before blockade; a system that grants neither ability is only
			// marked dirty below.
			if (DepartmentOfForeignAffairs.HasDiplomaticAbility(DisplayedEmpire, nodeSystem.Empire, DiplomaticAbilityDefinition.Names.GuardProtect))
			{
				protectedSystems.Add(nodeSystem);
			}
			else if (DepartmentOfForeignAffairs.HasDiplomaticAbility(DisplayedEmpire, nodeSystem.Empire, DiplomaticAbilityDefinition.Names.GuardBlockade))
			{
				blockadedSystems.Add(nodeSystem);
			}
			nodeSystem.SetMigrationDirty();
			nodeSystem.OrbitingFleetEffectsDirty = true;
		}
		// Blockade takes precedence. Example: an own system and a hostile system share the node,
		// so only the hostile one gets blockade descriptors, and the own system gets no protect
		// effects.
		if (blockadedSystems.Count > 0)
		{
			for (int i = 0; i < blockadedSystems.Count; i++)
			{
				ApplyBlockadeEffects(blockadedSystems[i]);
			}
			protectedSystems.Clear();
			return;
		}
		for (int j = 0; j < protectedSystems.Count; j++)
		{
			ApplyProtectEffects(protectedSystems[j]);
		}
	}

	/// <summary>
	/// Marks the orbiting power dirty so RefreshBlockadeOrbitingMilitaryPower writes siege power to
	/// the new system. EventSystemBlockaded is sent only the first time a GUID enters the list.
	/// </summary>
	private void ApplyBlockadeEffects(ColonizedStarSystem colonizedStarSystem)
	{
		if (GuardEmpireLocalActionDefinition.BlockadeDescriptors != null)
		{
			for (int i = 0; i < GuardEmpireLocalActionDefinition.BlockadeDescriptors.Length; i++)
			{
				colonizedStarSystem.AddDescriptor(GuardEmpireLocalActionDefinition.BlockadeDescriptors[i]);
			}
		}
		colonizedStarSystem.Refresh();
		blockadeOrbitingMilitaryPowerDirty = true;
		if (!systemsForWhichBlockadeEventWasFired.Contains(colonizedStarSystem.GUID))
		{
			systemsForWhichBlockadeEventWasFired.Add(colonizedStarSystem.GUID);
			IEventService service = Services.GetService<IEventService>();
			Game.AssertNotNull(service);
			service.Notify(new EventSystemBlockaded(colonizedStarSystem.Empire, DisplayedEmpire, colonizedStarSystem));
		}
	}

	/// <summary>
	/// Forgetting the GUID means a later blockade notifies again, unless RefreshEffects restores
	/// the list.
	/// </summary>
	private void RemoveBlockadeEffects(ColonizedStarSystem colonizedStarSystem)
	{
		if (GuardEmpireLocalActionDefinition.BlockadeDescriptors != null)
		{
			for (int i = 0; i < GuardEmpireLocalActionDefinition.BlockadeDescriptors.Length; i++)
			{
				colonizedStarSystem.RemoveDescriptor(GuardEmpireLocalActionDefinition.BlockadeDescriptors[i]);
			}
		}
		colonizedStarSystem.Refresh();
		blockadeOrbitingMilitaryPowerDirty = true;
		systemsForWhichBlockadeEventWasFired.Remove(colonizedStarSystem.GUID);
	}

	/// <summary>
	/// Every blockaded system gets the same total as a base value. Example: fleets with siege power
	/// 10 and 5 give each blockaded system 15.
	/// </summary>
	private void RefreshBlockadeOrbitingMilitaryPower()
	{
		float totalSiegePower = 0f;
		foreach (Fleet fleet in Fleets)
		{
			totalSiegePower += fleet.GetPropertyValue(SimulationProperties.Fleet.SiegePower);
		}
		for (int i = 0; i < blockadedSystems.Count; i++)
		{
			blockadedSystems[i].SetPropertyBaseValue(SimulationProperties.StarSystem.BlockadeOrbitingMilitaryPower, totalSiegePower);
			blockadedSystems[i].Refresh();
		}
	}

	private void ApplyProtectEffects(ColonizedStarSystem colonizedStarSystem)
	{
		if (GuardEmpireLocalActionDefinition.ProtectDescriptors != null)
		{
			for (int i = 0; i < GuardEmpireLocalActionDefinition.ProtectDescriptors.Length; i++)
			{
				colonizedStarSystem.AddDescriptor(GuardEmpireLocalActionDefinition.ProtectDescriptors[i]);
			}
		}
		colonizedStarSystem.Refresh();
	}

	private void RemoveProtectEffects(ColonizedStarSystem colonizedStarSystem)
	{
		if (GuardEmpireLocalActionDefinition.ProtectDescriptors != null)
		{
			for (int i = 0; i < GuardEmpireLocalActionDefinition.ProtectDescriptors.Length; i++)
			{
				colonizedStarSystem.RemoveDescriptor(GuardEmpireLocalActionDefinition.ProtectDescriptors[i]);
			}
		}
		colonizedStarSystem.Refresh();
	}

	/// <summary>
	/// Only the GuardProtect and GuardBlockade abilities change the classification, so other
	/// ability changes are ignored.
	/// </summary>
	private void DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged(object sender, DiplomaticAbilityChangeEventArgs e)
	{
		if (e.DiplomaticAbilityDefinition != null && (e.DiplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.GuardProtect || e.DiplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.GuardBlockade))
		{
			RefreshEffects();
		}
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		uint versionNumber = versionProvider.GetVersionNumber();
		// Below version 1 the list is not read and keeps its current contents.
		if (versionNumber >= 1)
		{
			systemsForWhichBlockadeEventWasFired = serializer.SerializeElement("SystemsForWhichBlockadeEventWasFired", systemsForWhichBlockadeEventWasFired);
		}
	}

	/// <summary>
	/// Routes are skipped unless Empire has an entry in their leeched income and they carry
	/// blockade data. An owner entry is created before the counting, so it can stay at zero counts.
	/// </summary>
	public void UpdateTradingRoutesBlockadeInfo()
	{
		routeBlockadeInfos.Clear();
		TradingRoute[] allTradingRoutesPassingThroughNode = DepartmentOfCommerce.GetAllTradingRoutesPassingThroughNode(base.GameNode.NodePosition).ToArray();
		foreach (TradingRoute tradingRoute in allTradingRoutesPassingThroughNode)
		{
			if (tradingRoute.LeechedIncomeByEmpireIndex == null || !tradingRoute.LeechedIncomeByEmpireIndex.ContainsKey(Empire.Index) || tradingRoute.Blockade == null)
			{
				continue;
			}
			Empire ownerEmpire = tradingRoute.TradingCompanyHeadquartersStructure.GetOwnerEmpire();
			if (!routeBlockadeInfos.ContainsKey(ownerEmpire.Index))
			{
				routeBlockadeInfos[ownerEmpire.Index] = new RouteBlockadeInfo(ownerEmpire);
			}
			// A route that starts or ends at this node counts as a structure blockade and never
			// also as a route blockade.
			if (tradingRoute.TradingCompanyHeadquarterGameNode == base.GameNode || tradingRoute.TradingCompanySubsidiaryGameNode == base.GameNode)
			{
				routeBlockadeInfos[ownerEmpire.Index].StructuresBlockadeCount++;
				continue;
			}
			// Uses the ratio at the first path position equal to this node; it stays 0 when the
			// node is not on the path.
			float leechRatio = 0f;
			for (int j = 0; j < tradingRoute.Path.Length; j++)
			{
				if (tradingRoute.Path[j] == base.GameNode.NodePosition)
				{
					leechRatio = tradingRoute.Blockade[j].EffectiveSoftBlockadeLeechRatio;
					break;
				}
			}
			if (leechRatio > 0f)
			{
				routeBlockadeInfos[ownerEmpire.Index].RoutesBlockadeCount++;
			}
		}
	}

	public void UpdateTradingRouteLeechSimulation()
	{
		Game.AssertNotNull(base.GameNode);
		TradingRoute[] allTradingRoutesPassingThroughNode = DepartmentOfCommerce.GetAllTradingRoutesPassingThroughNode(base.GameNode.NodePosition).ToArray();
		leechedIncome.ClearItems();
		foreach (TradingRoute tradingRoute in allTradingRoutesPassingThroughNode)
		{
			if (tradingRoute.LeechedIncomeByEmpireIndex == null || !tradingRoute.LeechedIncomeByEmpireIndex.ContainsKey(Empire.Index) || tradingRoute.Blockade == null)
			{
				continue;
			}
			// Blockade node info is indexed in step with Path, so index j refers to the same node
			// in both.
			Game.Assert(tradingRoute.Blockade.NodeInfo.Length == tradingRoute.Path.Length);
			for (int j = 0; j < tradingRoute.Path.Length; j++)
			{
				if (tradingRoute.Path[j] == base.GameNode.NodePosition)
				{
					// Each matching route adds its own share to the leeched income.
					ResourceIncome routeLeechedIncome = new ResourceIncome();
					routeLeechedIncome.Set(tradingRoute.RawResourceIncome, tradingRoute.Blockade[j].EffectiveSoftBlockadeLeechRatio);
					leechedIncome.Add(routeLeechedIncome);
					break;
				}
			}
		}
		// GetLeechPercentage multiplies the summed fleet power by the empire multiplier. Dividing
		// by that multiplier gives back the summed power, so each fleet gets its own share.
		float leechPercentage = GetLeechPercentage();
		float propertyValue = Empire.GetPropertyValue(SimulationProperties.Empire.TradingRouteBlockadePowerMultiplier);
		if (propertyValue > 0f)
		{
			leechPercentage /= propertyValue;
		}
		foreach (Fleet fleet in Fleets)
		{
			fleetLeechedIncome.ClearItems();
			float propertyValue2 = fleet.GetPropertyValue(SimulationProperties.Fleet.TradingRouteBlockadePower);
			// Example: fleet powers 3 and 1 with multiplier 2. GetLeechPercentage gives 8, divided
			// by 2 that is 4, so the fleets receive 0.75 and 0.25 of leechedIncome.
			float percentage = propertyValue2 / leechPercentage;
			fleetLeechedIncome.Set(leechedIncome, percentage);
			// Adds the zero items so the loop below also writes a property for every trading-route
			// resource.
			fleetLeechedIncome.Add(emptyFleetLeechedIncome);
			for (int k = 0; k < fleetLeechedIncome.Items.Count; k++)
			{
				ResourceIncomeItem resourceIncomeItem = fleetLeechedIncome.Items[k];
				// One property per resource, named by the prefix plus the resource definition
				// name.
				fleet.SetPropertyBaseValue("TradingRouteLeech_" + resourceIncomeItem.ResourceDefinitionName, resourceIncomeItem.Amount);
			}
			fleet.Refresh();
		}
		Empire.Refresh();
	}

	/// <summary>
	/// Returns 0 once the action is past Main. Otherwise it returns the fleets' summed blockade
	/// power times the empire multiplier, never below 0.
	/// </summary>
	public float GetLeechPercentage()
	{
		if (State > EntityActionState.Main)
		{
			return 0f;
		}
		float blockadePower = 0f;
		foreach (Fleet fleet in Fleets)
		{
			blockadePower += fleet.GetPropertyValue(SimulationProperties.Fleet.TradingRouteBlockadePower);
		}
		blockadePower *= Empire.GetPropertyValue(SimulationProperties.Empire.TradingRouteBlockadePowerMultiplier);
		return Math.Max(0f, blockadePower);
	}

	/// <summary>
	/// Publishes the guarding empire, the displayed empire and the blockade power on the node;
	/// callers then notify DepartmentOfCommerce.
	/// </summary>
	private void UpdateEmpireFleetBlockadePower()
	{
		base.GameNode.GuardingEmpireIndex = Empire.Index;
		base.GameNode.GuardingDisplayedEmpireIndex = DisplayedEmpire.Index;
		base.GameNode.GuardingEmpireFleetBlockadePower = GetLeechPercentage();
	}

	/// <summary>
	/// Expects the node still to hold this Empire's index. It resets the node to unguarded (-1, -1,
	/// 0) and notifies commerce.
	/// </summary>
	private void RemoveTradingRoutesEffects()
	{
		Game.Assert(base.GameNode.GuardingEmpireIndex == Empire.Index, "Why was the GuardingEmpireIndex of {0} changed?", base.GameNode.LocalizedName);
		base.GameNode.GuardingEmpireIndex = -1;
		base.GameNode.GuardingDisplayedEmpireIndex = -1;
		base.GameNode.GuardingEmpireFleetBlockadePower = 0f;
		DepartmentOfCommerce.NotifyNodeGuardStatusUpdated(base.GameNode, Empire);
	}

	public override bool Load()
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(service);
		colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		GameNode value;
		// The node must be found before base.Load runs; otherwise Load logs a warning and fails.
		if (!service.TryGetValue(Context_InitiatedAction.GUID, out value))
		{
			Game.LogWarning("Could not retrieve entity #{0}", Context_InitiatedAction.GUID);
			return false;
		}
		base.GameNode = value;
		if (!base.Load())
		{
			return false;
		}
		colonizedStarSystemRepositoryService.OnColonizedStarSystemVisibilityChanged += ColonizedStarSystemRepositoryService_OnColonizedStarSystemVisibilityChanged;
		// Built before any leech update so every fleet gets an entry for each trading-route
		// resource.
		emptyFleetLeechedIncome = new ResourceIncome();
		for (int i = 0; i < DepartmentOfCommerce.TradingRouteIncomeResources.Length; i++)
		{
			emptyFleetLeechedIncome.AddItem(new ResourceIncomeItem(DepartmentOfCommerce.TradingRouteIncomeResources[i], 0f));
		}
		Game.AssertNotNull(Empire);
		RefreshEffects();
		base.GameNode.TradingRoutesIncomeRefreshed += GameNode_TradingRoutesIncomeRefreshed;
		// Forces the first ClientUpdate to compute the leech simulation.
		simulationDirty = true;
		foreach (Fleet fleet in Fleets)
		{
			fleet.TradingRouteBlockadePowerChanged += Fleet_TradingRouteBlockadePowerChanged;
			fleet.CompositionChanged += Fleet_CompositionChanged;
		}
		// Diplomacy changes are followed for DisplayedEmpire as it is at this point, which depends
		// on the fleets present at Load.
		departmentOfForeignAffairs = DisplayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(departmentOfForeignAffairs);
		departmentOfForeignAffairs.OnDiplomaticAbilityChanged += DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
		return true;
	}

	/// <summary>
	/// Unsubscribes everything Load and OnFleetArrived attached and empties the lists; descriptors
	/// are removed in ClientFinalize, not here.
	/// </summary>
	public override void Release()
	{
		foreach (Fleet fleet in Fleets)
		{
			fleet.TradingRouteBlockadePowerChanged -= Fleet_TradingRouteBlockadePowerChanged;
			fleet.CompositionChanged -= Fleet_CompositionChanged;
		}
		if (base.GameNode != null)
		{
			base.GameNode.TradingRoutesIncomeRefreshed -= GameNode_TradingRoutesIncomeRefreshed;
		}
		systemsForWhichBlockadeEventWasFired.Clear();
		blockadedSystems.Clear();
		protectedSystems.Clear();
		routeBlockadeInfos.Clear();
		if (colonizedStarSystemRepositoryService != null)
		{
			colonizedStarSystemRepositoryService.OnColonizedStarSystemVisibilityChanged -= ColonizedStarSystemRepositoryService_OnColonizedStarSystemVisibilityChanged;
			colonizedStarSystemRepositoryService = null;
		}
		if (departmentOfForeignAffairs != null)
		{
			departmentOfForeignAffairs.OnDiplomaticAbilityChanged -= DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
			departmentOfForeignAffairs = null;
		}
		base.Release();
	}

	/// <summary>
	/// In Main state it always does a full recompute. No tick events are sent after Main or while
	/// privateering. One trading-route tick is sent per owner empire in routeBlockadeInfos.
	/// </summary>
	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		if (base.State == EntityActionState.Main)
		{
			UpdateValues();
		}
		if (State > EntityActionState.Main)
		{
			return;
		}
		if (Context_InitiatedAction.IsPrivateering)
		{
			return;
		}
		IEventService service = Services.GetService<IEventService>();
		Game.AssertNotNull(service);
		service.Notify(new EventBlockadeTick(Empire, base.GameNode));
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		foreach (KeyValuePair<int, RouteBlockadeInfo> pair in routeBlockadeInfos)
		{
			RouteBlockadeInfo value = pair.Value;
			service.Notify(new EventTradingRouteBlockadeTick(Empire, value.Empire, value.RoutesBlockadeCount, value.StructuresBlockadeCount));
		}
	}

	/// <summary>
	/// Recomputes only what the dirty flags mark between turns.
	/// </summary>
	protected override void ClientUpdate()
	{
		base.ClientUpdate();
		UpdateValuesIFN();
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		ApplyGuardDescriptor();
		// Makes the next ClientUpdate publish the guard data on the node.
		blockadePowerDirty = true;
	}

	/// <summary>
	/// Removes the node descriptor, the system effects and the node guard data. Then it clears the
	/// interception flag on every docked fleet that is not destroyed.
	/// </summary>
	protected override void ClientFinalize()
	{
		RemoveGuardDescriptor();
		RemoveEffects();
		RemoveTradingRoutesEffects();
		foreach (Fleet dockedEntity in base.GameNode.DockedEntities)
		{
			if (dockedEntity.IsDestroyed)
			{
				continue;
			}
			dockedEntity.HasBeenIntercepted = false;
			// Spent movement is reset to 0 only when the node refills movement points.
			if (!base.GameNode.RefillMovementPoints)
			{
				continue;
			}
			foreach (Ship fleetShip in dockedEntity.ShipsIncludingHero)
			{
				fleetShip.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, 0f);
			}
			dockedEntity.Refresh();
		}
		// Empire is read before base.ClientFinalize so that the same empire is refreshed
		// afterwards.
		Empire empire = Empire;
		base.ClientFinalize();
		empire.Refresh();
	}

	protected override void OnFleetArrived(Fleet fleet)
	{
		base.OnFleetArrived(fleet);
		if (fleet.Empire == null)
		{
			return;
		}
		// Own fleets are not intercepted; they add power, so they mark values dirty and get
		// subscribed until they leave.
		if (fleet.Empire == Empire)
		{
			blockadePowerDirty = true;
			blockadeOrbitingMilitaryPowerDirty = true;
			fleet.TradingRouteBlockadePowerChanged += Fleet_TradingRouteBlockadePowerChanged;
			fleet.CompositionChanged += Fleet_CompositionChanged;
			return;
		}
		// Foreign fleets that Empire cannot see are let through.
		if (fleet.Visibility[Empire] < EntityVisibility.Layer.Visible)
		{
			return;
		}
		// Only the first related minigame objective is checked. Differing teams intercept without
		// any diplomacy check.
		Minigame minigame = ((base.GameNode.RelatedMinigameObjectives.Count > 0) ? base.GameNode.RelatedMinigameObjectives[0].Minigame : null);
		if (minigame != null && minigame.GetTeam(Empire) != minigame.GetTeam(fleet.Empire))
		{
			Intercept(fleet);
		}
		else if (DisplayedEmpire != fleet.DisplayedEmpire && DepartmentOfForeignAffairs.HasDiplomaticAbility(DisplayedEmpire, fleet.DisplayedEmpire, DiplomaticAbilityDefinition.Names.CanIntercept))
		{
			Intercept(fleet);
		}
	}

	protected override void OnFleetLeft(Fleet fleet)
	{
		base.OnFleetLeft(fleet);
		if (fleet.Empire == Empire)
		{
			blockadePowerDirty = true;
			blockadeOrbitingMilitaryPowerDirty = true;
			fleet.TradingRouteBlockadePowerChanged -= Fleet_TradingRouteBlockadePowerChanged;
			fleet.CompositionChanged -= Fleet_CompositionChanged;
		}
	}

	/// <summary>
	/// Colonization changes at the node reclassify the systems.
	/// </summary>
	protected override void StarSystemNode_OnColonizationChanged(object sender)
	{
		RefreshEffects();
	}

	/// <summary>
	/// Recomputes everything in order regardless of the flags, then clears all three flags.
	/// </summary>
	private void UpdateValues()
	{
		UpdateEmpireFleetBlockadePower();
		DepartmentOfCommerce.NotifyNodeGuardStatusUpdated(base.GameNode, Empire);
		RefreshBlockadeOrbitingMilitaryPower();
		UpdateTradingRouteLeechSimulation();
		UpdateTradingRoutesBlockadeInfo();
		blockadeOrbitingMilitaryPowerDirty = false;
		simulationDirty = false;
		blockadePowerDirty = false;
	}

	private void UpdateValuesIFN()
	{
		if (blockadePowerDirty)
		{
			UpdateEmpireFleetBlockadePower();
			DepartmentOfCommerce.NotifyNodeGuardStatusUpdated(base.GameNode, Empire);
		}
		if (blockadeOrbitingMilitaryPowerDirty)
		{
			RefreshBlockadeOrbitingMilitaryPower();
		}
		if (simulationDirty)
		{
			UpdateTradingRouteLeechSimulation();
		}
		// Blockade info depends on all three values, so any set flag rebuilds it.
		if (blockadePowerDirty || blockadeOrbitingMilitaryPowerDirty || simulationDirty)
		{
			UpdateTradingRoutesBlockadeInfo();
		}
		blockadeOrbitingMilitaryPowerDirty = false;
		simulationDirty = false;
		blockadePowerDirty = false;
	}

	private void Intercept(Fleet fleet)
	{
		DepartmentOfLabour agency = fleet.Empire.GetAgency<DepartmentOfLabour>();
		Game.AssertNotNull(agency);
		fleet.HasBeenIntercepted = true;
		agency.OnFleetIntercepted(fleet);
		foreach (Ship fleetShip in fleet.ShipsIncludingHero)
		{
			// Sets spent movement to float.MaxValue on every ship, which leaves no movement;
			// ClientFinalize can reset it to 0.
			fleetShip.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, float.MaxValue);
		}
		fleet.Refresh();
		IEventService service = Services.GetService<IEventService>();
		Game.AssertNotNull(service);
		service.Notify(new EventFleetHasInterceptedAnEnemy(Empire, fleet, this));
		service.Notify(new EventFleetGotInterceptedByAnEnemy(fleet.Empire, fleet, this));
		Game.AssertNotNull(base.GameNode);
		base.GameNode.NotifyFleetIntercepted(Empire, fleet);
	}

	private void GameNode_TradingRoutesIncomeRefreshed(object sender, EventArgs args)
	{
		simulationDirty = true;
	}

	private void Fleet_TradingRouteBlockadePowerChanged(object sender, EventArgs args)
	{
		blockadePowerDirty = true;
	}

	private void Fleet_CompositionChanged(object sender, EventArgs e)
	{
		blockadeOrbitingMilitaryPowerDirty = true;
	}

	private void ColonizedStarSystemRepositoryService_OnColonizedStarSystemVisibilityChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		ColonizedStarSystem colonizedStarSystem = e.GameEntity as ColonizedStarSystem;
		Game.AssertNotNull(colonizedStarSystem);
		// Reacts only when visibility changes for Empire and the system lies at this node's star
		// system node.
		if (colonizedStarSystem != null && e.MajorEmpire == Empire && colonizedStarSystem.Node == base.StarSystemNode)
		{
			RefreshEffects();
		}
	}
}
