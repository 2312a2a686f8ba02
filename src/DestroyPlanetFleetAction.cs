/*
 * Carries out a fleet's destruction of a planet when the action initializes on the client.
 * Colonies on the planet are removed and the first matching descriptor set rewrites the planet. A
 * cutscene may play for the acting player, and events go out to the destroyer and to other empires
 * with live colonies at the node. On finalize, the targeting tags are taken off the planet and
 * fleet, and one ship's destruction charge is refreshed. Instances that went through attribute
 * serialization are flagged and, on Load, set to wait for a termination signal.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;
using Cyrotor.Unity.Simulation.Advanced;

public class DestroyPlanetFleetAction : FleetAction
{
	/// <summary>
	/// Set by SerializeAttributes and read by Load; nothing in this class clears it.
	/// </summary>
	private bool isObsolete;

	public EntityActionContext_Planet Context_Planet
	{
		get
		{
			return Context as EntityActionContext_Planet;
		}
	}

	public DestroyPlanetFleetActionDefinition DestroyPlanetFleetActionDefinition
	{
		get
		{
			return base.Definition as DestroyPlanetFleetActionDefinition;
		}
	}

	public DestroyPlanetFleetAction(ulong entityActionID, DestroyPlanetFleetActionDefinition definition, Fleet initiator, EntityActionContext_Planet context) : base(entityActionID, definition, initiator, context)
	{
	}

	protected DestroyPlanetFleetAction()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Any instance that passes through attribute serialization is flagged here, after the base
		// call. A later Load then marks it as waiting for a termination signal.
		this.isObsolete = true;
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		// Checked only after the base load succeeds; a failed base load returns false without
		// touching the termination state.
		if (this.isObsolete)
		{
			base.SetAsWaitingForTerminationSignal();
		}
		return true;
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		this.DestroyPlanet();
	}

	protected override void ClientFinalize()
	{
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(database);
		SimulationDescriptor item = null;
		Planet planet = this.Context_Planet.Planet;
		// Each descriptor is removed only if the database has it and the object still carries its
		// tag, so an object without the tag is left alone.
		if (planet != null && database.TryGetValue(DestroyPlanetFleetActionDefinition.TargetedForDestructionDescriptorName, out item) && planet.SimulationObject.Tags.Contains(DestroyPlanetFleetActionDefinition.TargetedForDestructionDescriptorName))
		{
			planet.SimulationObject.RemoveDescriptor(item);
		}
		if (base.Fleet != null && database.TryGetValue(DestroyPlanetFleetActionDefinition.TargetingPlanetForDestructionDescriptorName, out item) && base.Fleet.SimulationObject.Tags.Contains(DestroyPlanetFleetActionDefinition.TargetingPlanetForDestructionDescriptorName))
		{
			base.Fleet.SimulationObject.RemoveDescriptor(item);
		}
		IEndTurnService service = Services.GetService<IEndTurnService>();
		if (service != null && base.Fleet != null)
		{
			// Stops at the first ship, hero included, that has a charged destruction weapon; only
			// that ship's charge is refreshed against the current turn.
			foreach (Ship ship in base.Fleet.ShipsIncludingHero)
			{
				if (ship.HasAChargedDestructionWeapon())
				{
					ship.RefreshDestructionCharge(service.Turn);
					ship.Refresh(false);
					break;
				}
			}
		}
		base.ClientFinalize();
	}

	private void DestroyPlanet()
	{
		Planet planet = this.Context_Planet.Planet;
		if (planet != null)
		{
			// Collects the owners of colonies at the planet's node that are not lost, so each can
			// get a warning event. The destroyer's own empire is left out, and an empire is added
			// once per such colony.
			List<Empire> list = new List<Empire>();
			IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
			if (service != null)
			{
				foreach (ColonizedStarSystem colonizedStarSystem in service.GetValues(planet.StarSystemNode.NodePosition))
				{
					if (colonizedStarSystem.State != StarSystemState.Lost && colonizedStarSystem.Empire != base.Fleet.Empire)
					{
						list.Add(colonizedStarSystem.Empire);
					}
				}
			}
			ColonizedPlanet mainColonizedPlanet = planet.MainColonizedPlanet;
			// GUID of the empire owning the main colony, or 0 when the planet had none; read
			// before the colonies are destroyed below.
			ulong value = (mainColonizedPlanet != null) ? (ulong)mainColonizedPlanet.ColonizedStarSystem.Empire.GUID : 0UL;
			// Both the real and the ghost colony are handled; either may be null, which
			// DestroyColonizedPlanet returns from at once.
			this.DestroyColonizedPlanet(planet.ColonizedPlanet);
			this.DestroyColonizedPlanet(planet.GhostColonizedPlanet);
			// Captured before the descriptor sets run, so the events carry the values the planet
			// had beforehand.
			StaticString type = planet.Type;
			StaticString gameplayType = planet.GameplayType;
			DestroyPlanetFleetActionDefinition.SimulationDescriptorSet simulationDescriptorSet = null;
			// Sets are tried in order, and the first whose ApplyEffects returns true is kept. If
			// none does, an error is logged and no refresh or event follows, though the colonies
			// above are already removed.
			for (int i = 0; i < this.DestroyPlanetFleetActionDefinition.DescriptorSets.Length; i++)
			{
				DestroyPlanetFleetActionDefinition.SimulationDescriptorSet simulationDescriptorSet2 = this.DestroyPlanetFleetActionDefinition.DescriptorSets[i];
				if (simulationDescriptorSet2.ApplyEffects(planet))
				{
					simulationDescriptorSet = simulationDescriptorSet2;
					break;
				}
			}
			if (simulationDescriptorSet == null)
			{
				Game.LogError("Failed to destroy planet {0}", new object[]
				{
					planet
				});
				return;
			}
			planet.Refresh(false);
			planet.OnDestructionApplied(false);
			IPlayerControllerRepositoryService service2 = Services.GetService<IPlayerControllerRepositoryService>();
			Game.AssertNotNull(service2);
			Game.AssertNotNull(service2.ActivePlayerController);
			// The cutscene path runs only where the active player controller's empire owns the
			// destroying fleet.
			if (service2.ActivePlayerController.Empire == base.Fleet.Empire)
			{
				Fleet fleet = base.Fleet;
				Ship ship = null;
				int shipsCount = fleet.ShipsCount;
				// First ship, hero excluded, able to destroy planets; it stays null if there is
				// none and is passed as is to the cutscene.
				for (int j = 0; j < shipsCount; j++)
				{
					Ship ship2 = fleet.Ships[j];
					if (ship2.CanDestroyPlanets())
					{
						ship = ship2;
						break;
					}
				}
				IGalaxyEntityFactoryService service3 = Services.GetService<IGalaxyEntityFactoryService>();
				Game.AssertNotNull(service3);
				IGameplayOptionsService service4 = Services.GetService<IGameplayOptionsService>();
				Game.AssertNotNull(service4);
				if (service4.EnablePlanetDestructionCutscenes)
				{
					GameObject gameObject;
					if (service3.TryGetValue(planet.GUID, out gameObject))
					{
						GalaxyPlanet component = gameObject.GetComponent<GalaxyPlanet>();
						IViewService service5 = Services.GetService<IViewService>();
						Game.AssertNotNull(service5);
						GalaxyView galaxyView = service5.CurrentView as GalaxyView;
						if (galaxyView != null)
						{
							galaxyView.PlayPlanetDestruction(component, ship);
						}
						Gui.GuiGameWindowService.DisableNotificationAutoPopupUntilNextGalaxyViewLevelChange();
					}
				}
			}
			IEventService service6 = Services.GetService<IEventService>();
			Game.AssertNotNull(service6);
			service6.Notify(new EventPlanetDestroyed(base.Fleet.Empire, base.Fleet, planet, type, gameplayType, mainColonizedPlanet != null, value));
			// One warning per collected entry, sent after the destroyer's own event.
			for (int k = 0; k < list.Count; k++)
			{
				service6.Notify(new EventPlanetDestroyedWarning(list[k], base.Fleet, planet, type));
			}
		}
	}

	/// <summary>
	/// Removes one colony according to what else its system holds. With more than one colonized
	/// planet, only this planet is decolonized. As the sole planet of an exploited system, the
	/// empire's attach-mothership actions initiated by the mothership's garrison are cancelled.
	/// Otherwise the whole colonized system and its planets are removed.
	/// </summary>
	private void DestroyColonizedPlanet(ColonizedPlanet colonizedPlanet)
	{
		if (colonizedPlanet == null)
		{
			return;
		}
		ColonizedStarSystem colonizedStarSystem = colonizedPlanet.ColonizedStarSystem;
		Game.AssertNotNull(colonizedStarSystem);
		if (colonizedStarSystem.PlanetsColonized.Count > 1)
		{
			colonizedPlanet.Planet.Decolonize();
			return;
		}
		ExploitedStarSystem exploitedStarSystem = colonizedStarSystem as ExploitedStarSystem;
		if (exploitedStarSystem != null)
		{
			DepartmentOfLabour agency = exploitedStarSystem.Empire.GetAgency<DepartmentOfLabour>();
			Game.AssertNotNull(agency);
			GameEntityGUID guid = exploitedStarSystem.Mothership.Garrison.GUID;
			// The garrison GUID is read into a local before the lambda, so the filter compares
			// against the value at this moment.
			agency.ClientCancelActions((EntityAction match) => match is AttachMothershipFleetAction && match.Initiator.GUID == guid);
			return;
		}
		DepartmentOfTheInterior agency2 = colonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(agency2);
		agency2.RemoveColonizedStarSystemAndPlanets(colonizedStarSystem);
	}
}
