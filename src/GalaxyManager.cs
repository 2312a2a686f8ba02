/*
 * At the client's end of turn, advances each planet's resource reserves for every
 * PlanetReserveDefinition. The stock gains its per-turn amount and is clamped to the minimum and
 * then the maximum. The result is copied to the colonized, base and ghost planet objects, and the
 * planet's reserve-level descriptors are then recomputed. Star system nodes are captured once in
 * LoadGame, and reserve definitions are read lazily from the database. Update refreshes
 * orbiting-fleet depletion, during the main or finished turn states only, for nodes flagged dirty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class GalaxyManager : GameAncillary, IGalaxyManagementService, IService
{
	private StarSystemNode[] starSystemNodes;

	private PlanetReserveDefinition[] planetReserveDefinitions;

	/// <summary>
	/// Scratch list reused by every ComputePlanetReserveLevels call and emptied at its end.
	/// </summary>
	private List<SimulationDescriptor> validatedDescriptorsCache = new List<SimulationDescriptor>();

	private IEndTurnControl endTurnControl;

	private PlanetReserveDefinition[] PlanetReserveDefinitions
	{
		get
		{
			if (planetReserveDefinitions == null)
			{
				IDatabase<PlanetReserveDefinition> database = Databases.GetDatabase<PlanetReserveDefinition>(false);
				global::Game.AssertNotNull(database);
				planetReserveDefinitions = database.GetValues();
			}
			return planetReserveDefinitions;
		}
	}

	public void ClientEndTurn()
	{
		for (int i = 0; i < starSystemNodes.Length; i++)
		{
			StarSystemNode starSystemNode = starSystemNodes[i];
			starSystemNode.RefreshDepletionFromOrbitingFleets();
			for (int j = 0; j < starSystemNode.Planets.Count; j++)
			{
				// On a colonized planet the colonized object is the source of the stock values and
				// the base planet receives copies; otherwise the planet itself is the source.
				SimulationObjectWrapper reserveSource = null;
				SimulationObjectWrapper basePlanet = null;
				SimulationObjectWrapper ghostColonizedPlanet = null;
				if (starSystemNode.Planets[j].ColonizedPlanet != null)
				{
					reserveSource = starSystemNode.Planets[j].ColonizedPlanet;
					basePlanet = starSystemNode.Planets[j];
				}
				else
				{
					reserveSource = starSystemNode.Planets[j];
				}
				if (starSystemNode.Planets[j].GhostColonizedPlanet != null)
				{
					ghostColonizedPlanet = starSystemNode.Planets[j].GhostColonizedPlanet;
				}
				bool stockChanged = false;
				for (int k = 0; k < PlanetReserveDefinitions.Length; k++)
				{
					PlanetReserveDefinition planetReserveDefinition = PlanetReserveDefinitions[k];
					if (!reserveSource.HasProperty(planetReserveDefinition.StockPropertyName))
					{
						continue;
					}
					// Example: stock 10, per turn -4, minimum 0, maximum 20 gives 6; stock 2 with
					// the same rates gives max(0, -2) = 0. The maximum is applied last, so it wins
					// if it is below the minimum.
					float currentStock = reserveSource.GetPropertyValue(planetReserveDefinition.StockPropertyName);
					float newStock = currentStock;
					if (reserveSource.HasProperty(planetReserveDefinition.PerTurnPropertyName))
					{
						newStock += reserveSource.GetPropertyValue(planetReserveDefinition.PerTurnPropertyName);
					}
					if (reserveSource.HasProperty(planetReserveDefinition.MinimumPropertyName))
					{
						newStock = Math.Max(reserveSource.GetPropertyValue(planetReserveDefinition.MinimumPropertyName), newStock);
					}
					if (reserveSource.HasProperty(planetReserveDefinition.MaximumPropertyName))
					{
						newStock = Math.Min(reserveSource.GetPropertyValue(planetReserveDefinition.MaximumPropertyName), newStock);
					}
					// Only changed stocks are written, and only then are the objects refreshed.
					if (!(currentStock == newStock))
					{
						stockChanged = true;
						reserveSource.SimulationObject.SetPropertyBaseValue(planetReserveDefinition.StockPropertyName, newStock);
						if (basePlanet != null)
						{
							basePlanet.SetPropertyBaseValue(planetReserveDefinition.StockPropertyName, newStock);
						}
						if (ghostColonizedPlanet != null)
						{
							ghostColonizedPlanet.SetPropertyBaseValue(planetReserveDefinition.StockPropertyName, newStock);
						}
					}
				}
				if (stockChanged)
				{
					reserveSource.Refresh(silent: true);
					if (basePlanet != null)
					{
						basePlanet.Refresh(silent: false);
					}
					if (ghostColonizedPlanet != null)
					{
						ghostColonizedPlanet.Refresh(silent: false);
					}
				}
				// Runs for every planet, whether or not a stock changed this turn.
				ComputePlanetReserveLevels(reserveSource, basePlanet);
			}
			starSystemNode.RefreshDepletionFromOrbitingFleets();
		}
	}

	public void ComputePlanetReserveLevels(SimulationObjectWrapper mainPlanet, SimulationObjectWrapper optionalPlanet)
	{
		for (int i = 0; i < PlanetReserveDefinitions.Length; i++)
		{
			PlanetReserveDefinition planetReserveDefinition = PlanetReserveDefinitions[i];
			for (int j = 0; j < planetReserveDefinition.ReserveLevels.Length; j++)
			{
				PlanetReserveDefinition.ReserveLevelDefinition reserveLevelDefinition = planetReserveDefinition.ReserveLevels[j];
				// The condition is evaluated on mainPlanet only, and its result is applied to both
				// planets.
				bool enableDescriptor = reserveLevelDefinition.CanEnableDescriptor(mainPlanet);
				for (int k = 0; k < reserveLevelDefinition.Descriptors.Length; k++)
				{
					SimulationDescriptor simulationDescriptor = reserveLevelDefinition.Descriptors[k];
					// Every level's descriptors are removed first and only the enabled ones are
					// collected. Example: a stock that falls from a high level to a low one loses
					// the high descriptor and gains the low one.
					mainPlanet.RemoveDescriptor(simulationDescriptor);
					if (optionalPlanet != null)
					{
						optionalPlanet.RemoveDescriptor(simulationDescriptor);
					}
					if (enableDescriptor)
					{
						validatedDescriptorsCache.Add(simulationDescriptor);
					}
				}
			}
		}
		// Adding only after all removals keeps a descriptor shared by an enabled level and a
		// disabled level: removing inline would drop it after it had been added.
		for (int l = 0; l < validatedDescriptorsCache.Count; l++)
		{
			SimulationDescriptor descriptor = validatedDescriptorsCache[l];
			mainPlanet.AddDescriptor(descriptor, false);
			if (optionalPlanet != null)
			{
				optionalPlanet.AddDescriptor(descriptor, false);
			}
		}
		mainPlanet.Refresh(silent: false);
		if (optionalPlanet != null)
		{
			optionalPlanet.Refresh(silent: false);
		}
		validatedDescriptorsCache.Clear();
	}

	public override System.Collections.IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		IEndTurnService endTurnService = null;
		// Waits for the end-turn service to be bound, then requires it to also be an
		// IEndTurnControl, which Update reads.
		yield return BindService((IEndTurnService service) => endTurnService = service);
		endTurnControl = (endTurnService as IEndTurnControl);
		global::Game.AssertNotNull(endTurnControl);
		serviceContainer.AddService<IGalaxyManagementService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IGalaxyManagementService>();
		endTurnControl = null;
		base.UnbindServices(serviceContainer);
	}

	public override System.Collections.IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		// Snapshot used by ClientEndTurn and Update; it is null before LoadGame and after
		// Releasing.
		List<StarSystemNode> starSystemNodeList = new List<StarSystemNode>(this.Game.Galaxy.StarSystemNodes);
		starSystemNodes = starSystemNodeList.ToArray();
	}

	protected override void Releasing()
	{
		starSystemNodes = null;
		planetReserveDefinitions = null;
		base.Releasing();
	}

	private void Update()
	{
		// Outside these two client states no depletion is refreshed.
		if (!(endTurnControl.LastGameClientState is GameClientState_Turn_Main) && !(endTurnControl.LastGameClientState is GameClientState_Turn_Finished))
		{
			return;
		}
		for (int i = 0; i < starSystemNodes.Length; i++)
		{
			StarSystemNode starSystemNode = starSystemNodes[i];
			if (starSystemNode.DepletionFromOrbitingFleetsDirty)
			{
				starSystemNode.RefreshDepletionFromOrbitingFleets();
				// Clearing the flag after the refresh means each dirty node is refreshed once
				// until it is flagged again.
				starSystemNode.DepletionFromOrbitingFleetsDirty = false;
			}
		}
	}
}
