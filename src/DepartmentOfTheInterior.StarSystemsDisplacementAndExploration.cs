/*
 * Manages how an empire's colonized star systems change state and place: moving a system between
 * Colony and Lost, relocating a home system to a special node, and keeping the best system and the
 * colonized-systems collection in step. Relocation runs through DisplaceSystem, which moves the
 * node's home descriptors and builds the replacement system in CreateDisplacedSystemFromModel.
 * That method remaps planets, populations, effects and constructions from the old system to the
 * new one by shared index. Displacement effects add empire descriptors when added; the turn-begin
 * coroutine removes them again once their duration has passed. Exploration progress is derived
 * from the per-state node counts in nodeExplorationStatesProgress.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Path = System.IO.Path;
using UnityEngine;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
	/// <summary>
	/// Turn number recorded from the end-turn service each time DisplaceSystem runs.
	/// </summary>
	public int LastDisplacementTurn
	{
		get
		{
			return lastDisplacementTurn;
		}
	}

	/// <summary>
	/// Returns the backing list itself. AddDisplacementEffect and RemoveDisplacementEffectAt also
	/// add and remove the empire descriptors, which editing this list directly does not.
	/// </summary>
	public List<DisplacementEffect> DisplacementEffects
	{
		get
		{
			return displacementEffects;
		}
	}

	/// <summary>
	/// Requires a non-null system in Colony state. Any other state throws before anything changes.
	/// The node is read first and used for the final colonization notification.
	/// </summary>
	private void SetColonizedStarSystemInLostState(ColonizedStarSystem colonizedStarSystem)
	{
		if (colonizedStarSystem == null)
		{
			throw new NullReferenceException("colonizedStarSystem");
		}
		if (colonizedStarSystem.State != StarSystemState.Colony)
		{
			throw new Exception("The colonized star system must be in colony state.");
		}
		colonizedStarSystem.SetMigrationDirty();
		StarSystemNode node = colonizedStarSystem.Node;
		starSystemsLost.Add(colonizedStarSystem);
		lostSystemsSimulationWrapper.AddChild(colonizedStarSystem);
		colonizedStarSystem.SetState(StarSystemState.Lost);
		// Walks planets from last to first, so a removal from PlanetsColonized during the loop
		// cannot shift entries still to be visited.
		for (int colonizedPlanetIndex = colonizedStarSystem.PlanetsColonized.Count - 1; colonizedPlanetIndex >= 0; colonizedPlanetIndex--)
		{
			ColonizedPlanet colonizedPlanet = colonizedStarSystem.PlanetsColonized[colonizedPlanetIndex];
			colonizedPlanet.Decolonize();
		}
		// Only non-exploited systems have their industry construction queue removed here.
		if (!(colonizedStarSystem is ExploitedStarSystem))
		{
			departmentOfIndustry.RemoveQueueFrom(colonizedStarSystem);
		}
		// The commerce and defense agencies may be absent from this empire, so each call is
		// guarded.
		DepartmentOfCommerce agency = empire.GetAgency<DepartmentOfCommerce>();
		if (agency != null)
		{
			agency.NotifyColonizedStarSystemLost(colonizedStarSystem);
		}
		DepartmentOfDefense agency2 = empire.GetAgency<DepartmentOfDefense>();
		if (agency2 != null)
		{
			agency2.RemoveHangarFrom(colonizedStarSystem);
		}
		// A destroyed system is not refreshed, but the empire and node notifications still run.
		if (!colonizedStarSystem.Destroyed)
		{
			colonizedStarSystem.Refresh();
		}
		base.Empire.Refresh();
		node.NotifyColonizationChanged();
	}

	/// <summary>
	/// Reverse of SetColonizedStarSystemInLostState and requires Lost state. The state is set to
	/// Colony before AddStarSystem, because the collection-change handler checks BestSystem.State
	/// against Colony.
	/// </summary>
	private void SetColonizedStarSystemFromLostStateToColony(ColonizedStarSystem colonizedStarSystem, GameEntityGUID hangarGUID)
	{
		if (colonizedStarSystem == null)
		{
			throw new NullReferenceException("colonizedStarSystem");
		}
		if (colonizedStarSystem.State != StarSystemState.Lost)
		{
			throw new Exception("The colonized star system must be in lost state.");
		}
		colonizedStarSystem.SetState(StarSystemState.Colony);
		starSystemsLost.Remove(colonizedStarSystem);
		AddStarSystem(colonizedStarSystem);
		lostSystemsSimulationWrapper.RemoveChild(colonizedStarSystem);
		empire.AddChild(colonizedStarSystem);
		base.Empire.Refresh();
		colonizedStarSystem.Node.NotifyColonizationChanged();
		// Reverse order is required: RemovePlanetColonized shrinks the list being walked. With
		// three entries, removing index 2 leaves indices 1 and 0 unchanged. A planet whose Planet
		// is already colonized has its stale entry unregistered, removed, released and disposed;
		// any other planet is colonized again.
		for (int colonizedPlanetIndex = colonizedStarSystem.PlanetsColonized.Count - 1; colonizedPlanetIndex >= 0; colonizedPlanetIndex--)
		{
			ColonizedPlanet colonizedPlanet = colonizedStarSystem.PlanetsColonized[colonizedPlanetIndex];
			if (colonizedPlanet.Planet.IsColonized)
			{
				gameEntityRepository.Target.Unregister(colonizedPlanet);
				colonizedStarSystem.RemovePlanetColonized(colonizedPlanet);
				colonizedPlanet.Release();
				colonizedPlanet.Dispose();
			}
			else
			{
				colonizedPlanet.Colonize();
			}
		}
		DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
		Hangar hangar = agency.GetHangar(colonizedStarSystem);
		// A hangar is created with the given GUID only when the system has none.
		if (hangar == null)
		{
			agency.AddHangarTo(colonizedStarSystem, hangarGUID);
		}
		Game.Assert(eternalService != null && eternalService.IsAlive);
		// Eternal improvements tied to the node are applied again to the restored system.
		foreach (StarSystemImprovement eternalImprovement in eternalService.Target.GetEternalImprovements(colonizedStarSystem.Node))
		{
			AddStarSystemImprovement(colonizedStarSystem, eternalImprovement);
		}
		colonizedStarSystem.SetVisionActive(true, true);
		colonizedStarSystem.SetVisionAndFogOfWarDirty();
		departmentOfIndustry.AddQueueTo(colonizedStarSystem);
		DepartmentOfCommerce agency2 = empire.GetAgency<DepartmentOfCommerce>();
		if (agency2 != null)
		{
			agency2.NotifyColonizedStarSystemRetrieved(colonizedStarSystem);
		}
		colonizedStarSystem.SetMigrationDirty();
		// Hidden systems also get their visibility reset after vision is reactivated.
		if (colonizedStarSystem.IsHiddenSystem)
		{
			colonizedStarSystem.ResetVisibility();
		}
	}

	/// <summary>
	/// Adds and raises the collection-change notification together; RemoveStarSystem mirrors it.
	/// Using these keeps starSystems and the best-system check in step.
	/// </summary>
	private void AddStarSystem(ColonizedStarSystem colonizedStarSystem)
	{
		starSystems.Add(colonizedStarSystem);
		OnColonizedStarSystemsCollectionChange(CollectionChangeAction.Add, colonizedStarSystem);
	}

	private void RemoveStarSystem(ColonizedStarSystem colonizedStarSystem)
	{
		starSystems.Remove(colonizedStarSystem);
		OnColonizedStarSystemsCollectionChange(CollectionChangeAction.Remove, colonizedStarSystem);
	}

	private void ShowColonizationVideo(ColonizedPlanet colonizedPlanet)
	{
		IGameplayOptionsService service = Services.GetService<IGameplayOptionsService>();
		// Returns only when the options service exists and cutscenes are off or the NoVideo
		// argument is set. Without the service, playback continues.
		if (service != null && (!service.EnableColonizationCutscenes || GameApplication.CommandLineArguments.NoVideo))
		{
			return;
		}
		Game.AssertNotNull(colonizedPlanet);
		IPlayerControllerRepositoryService service2 = Services.GetService<IPlayerControllerRepositoryService>();
		if (service2 == null || service2.ActivePlayerController == null)
		{
			return;
		}
		Empire empire = service2.ActivePlayerController.Empire as Empire;
		// Plays only for the empire of the local active player controller.
		if (empire == null || empire != colonizedPlanet.Empire)
		{
			return;
		}
		string planetTypeName = (string)colonizedPlanet.Planet.Type;
		ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(planetTypeName);
		if (extendedGuiElement == null)
		{
			Data.LogError("Missing gui element for planet type {0}", new object[1] { planetTypeName });
			return;
		}
		if (extendedGuiElement.Movies == null)
		{
			return;
		}
		// The movie path is the streaming assets folder joined with the planet type's default
		// movie entry. Playback also requires that file to exist.
		string moviePath = Path.Combine(UnityEngine.Application.streamingAssetsPath, extendedGuiElement.Movies[Gui.MovieType.Default]);
		ColonizationCutsceneModalWindow window = Gui.GuiService.GetWindow<ColonizationCutsceneModalWindow>();
		if (null != window && File.Exists(moviePath))
		{
			Diagnostics.Log("Playing colonization video '{0}'...", new object[1] { moviePath });
			if (window != null)
			{
				IMouseCursorService service3 = Services.GetService<IMouseCursorService>();
				if (service3 != null)
				{
					// A "Video" cursor key is added before showing. The window receives
					// CutsceneModalWindow.RemoveCursorKeyVideo together with the path.
					service3.AddKey("Video");
				}
				window.Bind(colonizedPlanet.Planet);
				window.ShowWindow(moviePath, CutsceneModalWindow.RemoveCursorKeyVideo, isModal: true);
				MinorFactionDiplomacyModalWindow window2 = Gui.GuiService.GetWindow<MinorFactionDiplomacyModalWindow>();
				window2.RemoveFromModalWindowsStack();
			}
		}
	}

	private void AddColonizedPlanetTypesFromSystem(ColonizedStarSystem colonizedStarSystem)
	{
		for (int i = 0; i < colonizedStarSystem.PlanetsColonized.Count; i++)
		{
			Planet planet = colonizedStarSystem.PlanetsColonized[i].Planet;
			Game.AssertNotNull(planet);
			// Contains check keeps each planet type at most once in colonizedPlanetTypes.
			if (!colonizedPlanetTypes.Contains(planet.Type))
			{
				colonizedPlanetTypes.Add(planet.Type);
			}
		}
	}

	private void SetHomeSystemNode(StarSystemNode node)
	{
		HomeSystemNode = node;
		// Only minor empires subscribe to the home node's influence-change event.
		if (empire is MinorEmpire)
		{
			HomeSystemNode.SystemWhichInfluencesChanged += MinorHomeSystemNode_SystemWhichInfluencesChanged;
		}
	}

	private void SetBestSystem(ColonizedStarSystem colonizedStarSystem)
	{
		// The best-system descriptor is moved from the previous system, unless that one is
		// destroyed, to the new one. A null argument clears it and stores GameEntityGUID.Zero.
		if (BestSystem != null && !BestSystem.Destroyed)
		{
			BestSystem.RemoveDescriptor(BestSystemDescriptor);
		}
		BestSystem = colonizedStarSystem;
		bestSystemGUID = ((colonizedStarSystem != null) ? colonizedStarSystem.GUID : GameEntityGUID.Zero);
		if (BestSystem != null)
		{
			BestSystem.AddDescriptor(BestSystemDescriptor);
		}
		// Raised on every call with listeners, even when the same system is set again.
		if (BestSystemChanged != null)
		{
			BestSystemChanged(this, null);
		}
	}

	private void OnColonizedStarSystemsCollectionChange(CollectionChangeAction action, ColonizedStarSystem colonizedStarSystem)
	{
		// Server side only. A best-system update is considered when there is no best system, it is
		// no longer a colony, it was the one removed, or the home system was just added while it
		// is not the best system.
		if (empire.PlayerControllers.Server != null && (BestSystem == null || BestSystem.State != StarSystemState.Colony || (action == CollectionChangeAction.Remove && BestSystem == colonizedStarSystem) || (action == CollectionChangeAction.Add && BestSystem != colonizedStarSystem && HomeSystem == colonizedStarSystem)))
		{
			IEndTurnControl endTurnControl = endTurnService.Target as IEndTurnControl;
			Game.AssertNotNull(endTurnControl);
			// No order is posted while the last client state is Turn_Main or Turn_Finished.
			if (!(endTurnControl.LastGameClientState is GameClientState_Turn_Main) && !(endTurnControl.LastGameClientState is GameClientState_Turn_Finished))
			{
				OrderUpdateBestSystem order = new OrderUpdateBestSystem(empire.Index);
				empire.PlayerControllers.Server.PostOrder(order);
			}
		}
		// The collection event is raised for every change, whether or not an order was posted.
		if (ColonizedStarSystemCollectionChange != null)
		{
			ColonizedStarSystemCollectionChange(this, new CollectionChangeEventArgs(action, colonizedStarSystem));
		}
	}

	private void OnMothershipAttachedOnHomeSystem(object sender, TicketRaisedEventArgs args)
	{
		// Posts an order to run the commands that were waiting for a home system.
		Game.Assert(empire.PlayerControllers.Server != null, "Server-only function.");
		Order order = new OrderExecuteCommandsWaitingForHomeSystem(empire.Index);
		empire.PlayerControllers.Server.PostOrder(order);
	}

	public void AddDisplacementEffect(DisplacementEffectDefinition definition, int duration)
	{
		displacementEffects.Add(new DisplacementEffect(definition, duration));
		// Descriptors are added and the empire refreshed only when the definition has any.
		if (definition.Descriptors != null)
		{
			for (int i = 0; i < definition.Descriptors.Length; i++)
			{
				empire.AddDescriptor(definition.Descriptors[i]);
			}
			empire.Refresh();
		}
	}

	public ColonizedStarSystem DisplaceSystem(ColonizedStarSystem oldSystem, SpecialNode targetNode, HackingBeacon beacon, GameEntityGUID newColonizedStarSystemGUID, GameEntityGUID[] newPlanetsGUIDs, GameEntityGUID[] newColonizedPlanetsGUIDs)
	{
		IEndTurnService service = Services.GetService<IEndTurnService>();
		Game.AssertNotNull(service);
		lastDisplacementTurn = service.Turn;
		// The loop variable shadows the field; comparing with this.empire makes the target node's
		// planets visible only to the displacing empire.
		for (int i = 0; i < Game.EmpiresCount; i++)
		{
			Empire empire = Game.Empires[i];
			targetNode.SetPlanetsVisibility(empire == this.empire, empire);
		}
		targetNode.CopyPlanetsFromOtherSystem(oldSystem.Node, newPlanetsGUIDs);
		SpecialNode specialNode = oldSystem.Node as SpecialNode;
		Game.AssertNotNull(specialNode);
		List<SimulationDescriptor> homeSystemDescriptors = new List<SimulationDescriptor>();
		// HomeSystem and MajorHomeSystem descriptors move from the old special node to the target.
		// The home-empire index moves too, and the old node is reset to -1.
		specialNode.SimulationObject.FillDescriptorListFromType("HomeSystem", ref homeSystemDescriptors);
		specialNode.SimulationObject.FillDescriptorListFromType("MajorHomeSystem", ref homeSystemDescriptors);
		for (int j = 0; j < homeSystemDescriptors.Count; j++)
		{
			targetNode.SimulationObject.AddDescriptor(homeSystemDescriptors[j]);
			specialNode.SimulationObject.RemoveDescriptor(homeSystemDescriptors[j]);
		}
		targetNode.HomeSystemEmpireIndex = specialNode.HomeSystemEmpireIndex;
		specialNode.HomeSystemEmpireIndex = -1;
		// Must run after CopyPlanetsFromOtherSystem, because the new system indexes
		// targetNode.Planets by the old node's planet positions.
		ColonizedStarSystem colonizedStarSystem = CreateDisplacedSystemFromModel(oldSystem, targetNode, newColonizedStarSystemGUID, GameEntityGUID.Zero, newColonizedPlanetsGUIDs);
		IColonizedStarSystemRepositoryService service2 = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(service2);
		// Snapshot of every empire's system at the old position, taken before removals, so the
		// loop walks a fixed list.
		List<ColonizedStarSystem> oldNodeSystems = new List<ColonizedStarSystem>(service2.GetValues(oldSystem.NodePosition));
		for (int k = 0; k < oldNodeSystems.Count; k++)
		{
			ColonizedStarSystem oldNodeSystem = oldNodeSystems[k];
			Empire oldNodeSystemEmpire = oldNodeSystem.Empire;
			Game.AssertNotNull(oldNodeSystemEmpire);
			DepartmentOfTheInterior agency = oldNodeSystemEmpire.GetAgency<DepartmentOfTheInterior>();
			Game.AssertNotNull(agency);
			agency.RemoveColonizedStarSystemAndPlanets(oldNodeSystem);
		}
		specialNode.RemovePlanets();
		// Assigned directly rather than through SetHomeSystemNode, so the minor-empire event
		// subscription is not made here.
		HomeSystemNode = targetNode;
		SetBestSystem(colonizedStarSystem);
		specialNode.Refresh();
		targetNode.Refresh();
		specialNode.NotifyDisplacementSource();
		targetNode.NotifyDisplacementTarget();
		for (int l = 0; l < Game.EmpiresCount; l++)
		{
			Empire viewingEmpire = Game.Empires[l];
			// After displacement the old node's planets are visible to every empire.
			specialNode.SetPlanetsVisibility(visible: true, viewingEmpire);
		}
		StaticString name = targetNode.SpecialNodeDefinition.Name;
		// Records each special node type displaced onto once, for HasDisplacedOnNodeType.
		if (!allDisplaceSpecialNodeTypes.Contains(name))
		{
			allDisplaceSpecialNodeTypes.Add(name);
		}
		return colonizedStarSystem;
	}

	/// <summary>
	/// Builds a new colonized system on targetNode from the model system. sourceEntities and destinationEntities are kept
	/// index-aligned, old entity at index i and its replacement at index i, so temporary effects
	/// and constructions can be remapped by position. The model must be in Colony state and
	/// colonizedPlanetGUIDs must hold one GUID per colonized planet.
	/// </summary>
	private ColonizedStarSystem CreateDisplacedSystemFromModel(ColonizedStarSystem modelColonizedStarSystem, StarSystemNode targetNode, GameEntityGUID newColonizedStarSystemGUID, GameEntityGUID hangarGUID, GameEntityGUID[] colonizedPlanetGUIDs)
	{
		List<IGameEntity> sourceEntities = new List<IGameEntity>();
		List<IGameEntity> destinationEntities = new List<IGameEntity>();
		Game.Assert(modelColonizedStarSystem.State == StarSystemState.Colony);
		ColonizedStarSystem colonizedStarSystem = CreateColonizedStarSystem(newColonizedStarSystemGUID, targetNode.NodePosition, GameEntityGUID.Zero, modelColonizedStarSystem.State);
		Game.AssertNotNull(colonizedStarSystem);
		sourceEntities.Add(modelColonizedStarSystem);
		destinationEntities.Add(colonizedStarSystem);
		// Relies on targetNode.Planets matching the model node's planets index for index, with at
		// least as many entries.
		for (int i = 0; i < modelColonizedStarSystem.Node.Planets.Count; i++)
		{
			sourceEntities.Add(modelColonizedStarSystem.Node.Planets[i]);
			destinationEntities.Add(targetNode.Planets[i]);
		}
		Game.Assert(colonizedPlanetGUIDs.Length == modelColonizedStarSystem.PlanetsColonized.Count);
		for (int j = 0; j < modelColonizedStarSystem.PlanetsColonized.Count; j++)
		{
			ColonizedPlanet colonizedPlanet = modelColonizedStarSystem.PlanetsColonized[j];
			// The new colonized planet sits on the target planet with the same orbit index as the
			// old one.
			Planet planet = targetNode.Planets[colonizedPlanet.Orbit];
			ColonizedPlanet newColonizedPlanet = new ColonizedPlanet(colonizedPlanetGUIDs[j], colonizedStarSystem, planet);
			newColonizedPlanet.Bind(colonizedStarSystem);
			sourceEntities.Add(colonizedPlanet);
			destinationEntities.Add(newColonizedPlanet);
			gameEntityRepository.Target.Register(newColonizedPlanet);
			newColonizedPlanet.Load();
			colonizedStarSystem.AddColonizedPlanet(newColonizedPlanet);
			// Snapshot of populations, then each count moves over: for five of one affinity, the
			// old system gets -5 and the new system +5.
			List<Population> planetPopulations = new List<Population>(colonizedPlanet.PopulationsByAffinity.Values);
			for (int k = 0; k < planetPopulations.Count; k++)
			{
				Population population = planetPopulations[k];
				StaticString affinity = population.Affinity;
				int count = population.Count;
				TransferPopulationOnStarSystem(colonizedPlanet.ColonizedStarSystem, affinity, -count, colonizedPlanet);
				TransferPopulationOnStarSystem(newColonizedPlanet.ColonizedStarSystem, affinity, count, newColonizedPlanet);
			}
			colonizedPlanet.TransferImprovementsToOtherPlanet(newColonizedPlanet);
		}
		AddColonizedPlanetTypesFromSystem(colonizedStarSystem);
		// Improvements move system-wide with forceTransfer; planet improvements moved per planet
		// above.
		modelColonizedStarSystem.TransferImprovementsToOtherSystem(colonizedStarSystem, forceTransfer: true);
		Citadel citadel = modelColonizedStarSystem.Citadel;
		if (citadel != null)
		{
			// The citadel is unbound without disposal so the same instance can be bound to the new
			// system.
			modelColonizedStarSystem.UnbindCitadel(dispose: false);
			colonizedStarSystem.BindCitadel(citadel);
		}
		DepartmentOfDevelopment agency = base.Empire.GetAgency<DepartmentOfDevelopment>();
		if (agency != null)
		{
			for (int l = 0; l < agency.ActiveTemporaryEffects.Count; l++)
			{
				TemporaryEffect temporaryEffect = agency.ActiveTemporaryEffects[l];
				for (int m = 0; m < sourceEntities.Count; m++)
				{
					// Only the first matching entity is used for each effect, and the effect moves
					// to the entity at the same index in destinationEntities.
					if (sourceEntities[m] is SimulationObjectWrapper && temporaryEffect.Context == (SimulationObjectWrapper)sourceEntities[m])
					{
						SimulationObjectWrapper newContext = destinationEntities[m] as SimulationObjectWrapper;
						temporaryEffect.SwitchContext(newContext);
						break;
					}
				}
			}
		}
		DepartmentOfDefense agency2 = base.Empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(agency2);
		agency2.TransferHangar(modelColonizedStarSystem, colonizedStarSystem);
		Hero assignedHero = modelColonizedStarSystem.AssignedHero;
		if (assignedHero != null)
		{
			assignedHero.SetRole(new HeroRole(colonizedStarSystem));
		}
		DepartmentOfIndustry agency3 = empire.GetAgency<DepartmentOfIndustry>();
		ConstructionQueue sourceQueue = agency3.GetConstructionQueue(modelColonizedStarSystem);
		ConstructionQueue destinationQueue = agency3.GetConstructionQueue(colonizedStarSystem);
		// Constructions are remapped with the same index-aligned entity lists used for temporary
		// effects.
		agency3.TransferConstructions(sourceQueue, destinationQueue, sourceEntities, destinationEntities);
		// Ensures a population entry exists at empire and system level for each affinity on the
		// new planets and on the model system.
		for (int n = 0; n < colonizedStarSystem.PlanetsColonized.Count; n++)
		{
			ColonizedPlanet displacedPlanet = colonizedStarSystem.PlanetsColonized[n];
			foreach (Population displacedPopulation in displacedPlanet.PopulationsByAffinity.Values)
			{
				CreatePopulation(displacedPopulation.Affinity);
				colonizedStarSystem.AddPopulation(displacedPopulation.Affinity);
			}
		}
		foreach (Population modelPopulation in modelColonizedStarSystem.PopulationsByAffinity.Values)
		{
			CreatePopulation(modelPopulation.Affinity);
			colonizedStarSystem.AddPopulation(modelPopulation.Affinity);
		}
		colonizedStarSystem.RefreshPopulationsRelationToEmpire();
		// Level and growth stock are read before copying the model's sealed properties and written
		// back after. If the new system has level 1 and the model 4, it ends with 1.
		float keptSystemLevel = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemLevel);
		float keptGrowthStock = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock);
		colonizedStarSystem.SimulationObject.CopySealedPropertiesValues(modelColonizedStarSystem);
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemLevel, keptSystemLevel);
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, keptGrowthStock);
		// Each leeched resource property on the new system starts at zero.
		for (int leechedResourceIndex = 0; leechedResourceIndex < modelColonizedStarSystem.LeechedResources.Count; leechedResourceIndex++)
		{
			colonizedStarSystem.SetPropertyBaseValue(modelColonizedStarSystem.LeechedResources[leechedResourceIndex], 0f);
		}
		IHackingService service = Services.GetService<IHackingService>();
		Game.AssertNotNull(service);
		service.NotifyTraitorsChanged();
		base.Empire.Refresh();
		RefreshPopulationsAspirations();
		colonizedStarSystem.Node.NotifyColonizationChanged();
		colonizedStarSystem.Node.NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction.Add, colonizedStarSystem);
		return colonizedStarSystem;
	}

	private IEnumerator GameClientState_Turn_Begin_UpdateDisplacementEffects(string context, string name)
	{
		IEndTurnService service = Services.GetService<IEndTurnService>();
		Game.AssertNotNull(service);
		int turn = service.Turn;
		// Walks backwards because RemoveDisplacementEffectAt removes by index. An effect starting
		// on turn 10 with duration 3 is removed from turn 13 onward.
		for (int index = displacementEffects.Count - 1; index >= 0; index--)
		{
			DisplacementEffect displacementEffect = displacementEffects[index];
			int expirationTurn = displacementEffect.StartTurn + displacementEffect.Duration;
			if (expirationTurn <= turn)
			{
				RemoveDisplacementEffectAt(index);
			}
		}
		yield break;
	}

	private void RemoveDisplacementEffectAt(int effectIndex)
	{
		// Removes the entry, then its empire descriptors; refresh happens only if the definition
		// has descriptors.
		Game.Assert(effectIndex >= 0 && effectIndex < displacementEffects.Count);
		DisplacementEffect displacementEffect = displacementEffects[effectIndex];
		displacementEffects.RemoveAt(effectIndex);
		if (displacementEffect.Definition.Descriptors != null)
		{
			for (int i = 0; i < displacementEffect.Definition.Descriptors.Length; i++)
			{
				empire.RemoveDescriptor(displacementEffect.Definition.Descriptors[i]);
			}
			empire.Refresh();
		}
	}

	public bool HasDisplacedOnNodeType(StaticString nodeType)
	{
		return allDisplaceSpecialNodeTypes.Contains(nodeType);
	}

	public float GetNodesExplorationProgressRatio(EntityExploration.State state)
	{
		Game game = gameService.Target.Game as Game;
		Game.AssertNotNull(game);
		int discoverableNodeCount = 0;
		// Counts nodes not flagged IgnoreForGalaxyDiscovery as the ratio's denominator.
		for (int i = 0; i < game.Galaxy.GameNodes.Length; i++)
		{
			if (!game.Galaxy.GameNodes[i].IgnoreForGalaxyDiscovery)
			{
				discoverableNodeCount++;
			}
		}
		// Returns 0 and logs when there are no discoverable nodes or the exploration data is still
		// null. This also avoids dividing by zero.
		if (discoverableNodeCount == 0 || nodeExplorationStates == null || nodeExplorationStatesProgress == null)
		{
			Game.LogError("Empire exploration data queried before it is loaded!");
			return 0f;
		}
		int exploredNodeCount = GetExploredNodeCount(state);
		// Example: 10 matching nodes out of 40 discoverable gives 0.25.
		return (float)exploredNodeCount / (float)discoverableNodeCount;
	}

	/// <summary>
	/// Sums the counts of every state at or above minimumState, so it depends on the enum order. It
	/// does not check nodeExplorationStatesProgress for null; GetNodesExplorationProgressRatio
	/// checks before calling.
	/// </summary>
	public int GetExploredNodeCount(EntityExploration.State minimumState)
	{
		int matchingNodeCount = 0;
		foreach (KeyValuePair<EntityExploration.State, int> stateProgress in nodeExplorationStatesProgress)
		{
			if (stateProgress.Key >= minimumState)
			{
				matchingNodeCount += stateProgress.Value;
			}
		}
		return matchingNodeCount;
	}
}
