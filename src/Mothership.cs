/*
 * Models a mothership: a ship that can attach to a star system, after which an ExploitedStarSystem
 * stands in for it on the map, and that can be wrecked and later reclaimed. Attaching moves the
 * ship's improvements, recipe improvements, citadel, construction queue and rebellion value onto
 * the system, and detaching moves them back, so each item has one holder at a time. Populations
 * are kept per affinity on the ship and capped by MaximumPopulationCountOnShip, and every change
 * is pushed to the attached system's properties. Traitor populations live on the ship and are
 * mirrored onto the system's colonized planets. Happiness is delegated to the attached system.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Path;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UnityEngine.Serialization;

/// <summary>
/// Version 2 is checked in SerializeElements: the Citadel element is read or written from version 1
/// on, and TraitorPopulations from version 2 on.
/// </summary>
[SerializationVersion(2u)]
public class Mothership : Ship, IHappinessProvider, ITraitorPopulationOwner, ICouncilOwner, IHackingOperationTarget, IHackingProgramTarget, IGameEntity, IPopulationOwner<Population>, ISimulationObjectProvider, IHackingOperationEntity, IGameEntityWithPosition, ILocalizedNameProvider, IGameEntityWithGalaxyPosition, INodePositionProvider
{
	public event EventHandler<HappinessStatusChangedEventArgs> OnHappinessStatusChanged;

	/// <summary>
	/// Each happiness member forwards to HappinessProvider, which is the attached system; when
	/// detached they return null, 0 or false.
	/// </summary>
	public HappinessStatusSetDefinition CurrentHappinessStatusSet
	{
		get
		{
			if (this.HappinessProvider != null)
			{
				return this.HappinessProvider.CurrentHappinessStatusSet;
			}
			return null;
		}
	}

	public HappinessStatusDefinition CurrentHappinessStatus
	{
		get
		{
			if (this.HappinessProvider != null)
			{
				return this.HappinessProvider.CurrentHappinessStatus;
			}
			return null;
		}
	}

	public string HappinessTag
	{
		get
		{
			if (this.HappinessProvider != null)
			{
				return this.HappinessProvider.HappinessTag;
			}
			return null;
		}
	}

	public float HappinessValue
	{
		get
		{
			if (this.HappinessProvider != null)
			{
				return this.HappinessProvider.HappinessValue;
			}
			return 0f;
		}
	}

	bool IHappinessProvider.CanUseHonor
	{
		get
		{
			if (this.HappinessProvider != null)
			{
				return this.HappinessProvider.CanUseHonor;
			}
			return false;
		}
	}

	/// <summary>
	/// The rebellion value is kept here while detached. AttachToSystem copies it to the system,
	/// DetachFromSystem copies it back, and SerializeAttributes saves it.
	/// </summary>
	public float RebellionValue { get; private set; }

	private IHappinessProvider HappinessProvider
	{
		get
		{
			return this.ExploitedStarSystem;
		}
	}

	/// <summary>
	/// Returns the fleet's only mothership, or the one with the highest AttachmentPriority when
	/// there are several. The comparison is strict, so on a tie the earlier ship wins: priorities
	/// 2, 5, 5 select the second ship. Returns null for a null or empty fleet, or one holding no
	/// mothership.
	/// </summary>
	public static Mothership GetMothershipInFleet(Fleet fleet)
	{
		if (fleet == null || fleet.Ships == null || fleet.Ships.Count == 0)
		{
			return null;
		}
		List<Mothership> list = new List<Mothership>();
		for (int i = 0; i < fleet.Ships.Count; i++)
		{
			Mothership mothershipInFleet = fleet.Ships[i] as Mothership;
			if (mothershipInFleet != null)
			{
				list.Add(mothershipInFleet);
			}
		}
		if (list.Count == 0)
		{
			return null;
		}
		if (list.Count == 1)
		{
			return list[0];
		}
		// Seeded with float.MinValue so the first candidate's priority replaces it.
		float highestAttachmentPriority = float.MinValue;
		Mothership result = null;
		for (int j = 0; j < list.Count; j++)
		{
			Mothership candidateMothership = list[j];
			float attachmentPriority = candidateMothership.GetPropertyValue(SimulationProperties.Mothership.AttachmentPriority);
			if (attachmentPriority > highestAttachmentPriority)
			{
				highestAttachmentPriority = attachmentPriority;
				result = candidateMothership;
			}
		}
		return result;
	}

	/// <summary>
	/// True whenever GetMothershipInFleet finds any mothership in the fleet.
	/// </summary>
	public static bool FleetContainsMothership(Fleet fleet)
	{
		return !(Mothership.GetMothershipInFleet(fleet) == null);
	}

	/// <summary>
	/// Evaluates a registry formula with EmpireCount (number of starting positions) and
	/// GameNodeCount as variables. If the formula fails to tokenize or execute, it logs a warning
	/// and falls back to 1.
	/// </summary>
	public static int GetStartingNumberOfMotherships(Galaxy galaxy)
	{
		string value = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfDefense/StartingMothershipCountFormula");
		object[] pattern;
		try
		{
			pattern = Interpreter.TokenizeToReversePolishNotation(value);
		}
		catch (Exception ex)
		{
			Diagnostics.LogWarning("An exception has been raised while parsing the StartingMothershipCountFormula : {0}", new object[]
			{
				ex.ToString()
			});
			return 1;
		}
		InterpreterContext interpreterContext = new InterpreterContext();
		interpreterContext.Register("EmpireCount", galaxy.StartingPositions.Length);
		interpreterContext.Register("GameNodeCount", galaxy.GameNodes.Length);
		try
		{
			// The boxed result is unboxed as float, so a result of another boxed type throws and
			// ends in the fallback below. Math.Round rounds halves to even: 2.5 gives 2 and 3.5
			// gives 4.
			return (int)Math.Round((double)((float)Interpreter.Execute(pattern, interpreterContext)));
		}
		catch (Exception ex2)
		{
			Diagnostics.LogWarning("An exception has been raised while executing the StartingMothershipCountFormula : {0}", new object[]
			{
				ex2.ToString()
			});
		}
		return 1;
	}

	/// <summary>
	/// Finds the first available design marked as a mothership design and returns the latest design
	/// of that model. Returns null when the empire has none.
	/// </summary>
	public static ShipDesign GetLatestMothershipShipDesign(Empire empire)
	{
		DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(agency);
		for (int i = 0; i < agency.AvailableShipDesigns.Count; i++)
		{
			ShipDesign shipDesign = agency.AvailableShipDesigns[i];
			if (shipDesign.IsMothershipDesign)
			{
				return agency.GetLatestShipDesignOfModel(shipDesign.Model);
			}
		}
		return null;
	}

	/// <summary>
	/// Writes, or reads back, the wrecker's empire index and the rebellion value after the base
	/// ship attributes.
	/// </summary>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.EmpireWhichWreckedIndex = serializer.SerializeAttribute<int>("EmpireWhichWreckedIndex", this.EmpireWhichWreckedIndex);
		this.RebellionValue = serializer.SerializeAttribute<float>("RebellionValue", this.RebellionValue);
	}

	/// <summary>
	/// The element sequence must stay identical for reading and writing. Each boolean flag comes
	/// before its optional element so a reader knows whether the element follows. Version checks
	/// gate elements added in later versions.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.serializableExploitedStarSystemGUID = serializer.SerializeElement<GameEntityGUID>("ExploitedStarSystemGUID", this.serializableExploitedStarSystemGUID);
		this.starSystemImprovements = serializer.SerializeElement<StarSystemImprovement>("StarSystemImprovements", this.starSystemImprovements, "StarSystemImprovement");
		serializer.SerializeElement<StaticString, Population>("PopulationsByAffinity", this.populationsByAffinity, SerializationOption.UnitySerializable);
		// When writing, the flag records whether a queue exists; when reading, the stored flag
		// decides whether a queue element is read.
		bool hasConstructionQueue = serializer.SerializeElement<bool>("HasConstructionQueue", this.constructionQueue != null);
		if (hasConstructionQueue)
		{
			this.constructionQueue = serializer.SerializeElement<ConstructionQueue>("ConstructionQueue", this.constructionQueue);
		}
		this.recipeImprovements = serializer.SerializeElement<RecipeImprovement>("RecipeImprovements", this.recipeImprovements);
		this.InstanceIndex = serializer.SerializeElement<uint>("InstanceIndex", this.InstanceIndex);
		bool hasCouncil = serializer.SerializeElement<bool>("HasACouncil", this.empirelessCouncil != null);
		if (hasCouncil)
		{
			this.empirelessCouncil = serializer.SerializeElement<Council>("Council", this.empirelessCouncil);
		}
		this.WreckageNodePosition = serializer.SerializeElement<NodePosition>("WreckageNodePosition", this.WreckageNodePosition);
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.citadel = serializer.SerializeElement<Citadel>("Citadel", this.citadel);
		}
		if (versionNumber >= 2u)
		{
			this.traitorPopulations = serializer.SerializeElement<TraitorPopulation>("TraitorPopulations", this.traitorPopulations);
		}
	}

	/// <summary>
	/// Takes the game's running counter as InstanceIndex and then increments it: a counter of 3
	/// gives index 3 and leaves 4. An invalid wreckage position together with index -1 marks a ship
	/// that has not been wrecked.
	/// </summary>
	public Mothership(GameEntityGUID guid, Empire empire) : base(guid, default(ModifierForwardType))
	{
		this.creatorEmpire = empire;
		IGameService service = Services.GetService<IGameService>();
		Game.AssertNotNull(service);
		Game game = service.Game as Game;
		Game.AssertNotNull(game);
		this.InstanceIndex = game.MothershipsDesignsCreated;
		game.MothershipsDesignsCreated += 1u;
		this.WreckageNodePosition = NodePosition.Invalid;
		this.EmpireWhichWreckedIndex = -1;
	}

	/// <summary>
	/// Leaves fields at their initializers and does not advance the game's instance counter.
	/// </summary>
	protected Mothership()
	{
	}

	/// <summary>
	/// The read-only wrapper is built on first access and cached. Because it wraps the list, later
	/// additions and removals show through it.
	/// </summary>
	public ReadOnlyCollection<TraitorPopulation> TraitorPopulations
	{
		get
		{
			if (this.readOnlyTraitorPopulations == null)
			{
				this.readOnlyTraitorPopulations = this.traitorPopulations.AsReadOnly();
			}
			return this.readOnlyTraitorPopulations;
		}
	}

	/// <summary>
	/// Adds the population, binds it to this ship and mirrors it onto every colonized planet of the
	/// attached system. Unless silent is set, traitor state is refreshed on the node's colonized
	/// systems when attached, and on the carrying fleet.
	/// </summary>
	public void AddTraitorPopulation(TraitorPopulation population, bool silent = false)
	{
		this.traitorPopulations.Add(population);
		population.BindOwner(this);
		if (this.ExploitedStarSystem != null)
		{
			for (int i = 0; i < this.ExploitedStarSystem.PlanetsColonized.Count; i++)
			{
				ColonizedPlanet colonizedPlanet = this.ExploitedStarSystem.PlanetsColonized[i];
				// Only the first population with a non-zero count on each planet receives the
				// traitor, hence the break. A planet with no such population gets none.
				foreach (KeyValuePair<StaticString, Population> keyValuePair in colonizedPlanet.PopulationsByAffinity)
				{
					if (keyValuePair.Value.Count > 0)
					{
						PopulationPlanet populationPlanet = keyValuePair.Value as PopulationPlanet;
						Game.AssertNotNull(populationPlanet);
						populationPlanet.AddMothershipTraitorPopulation(population);
						break;
					}
				}
			}
		}
		if (!silent)
		{
			if (this.IsAttached)
			{
				IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
				Game.AssertNotNull(service);
				service.RefreshTraitors(this.ExploitedStarSystem.Node);
			}
			Fleet fleet = this.Garrison as Fleet;
			if (fleet != null)
			{
				fleet.RefreshTraitors();
			}
		}
	}

	/// <summary>
	/// Undoes AddTraitorPopulation in the same order: unbind, drop from the list, remove from
	/// planets, refresh unless silent. With destroy, the population is also unregistered from the
	/// entity repository and released.
	/// </summary>
	public void RemoveTraitorPopulation(TraitorPopulation population, bool silent = false, bool destroy = false)
	{
		population.BindOwner(null);
		this.traitorPopulations.Remove(population);
		if (this.ExploitedStarSystem != null)
		{
			for (int i = 0; i < this.ExploitedStarSystem.PlanetsColonized.Count; i++)
			{
				ColonizedPlanet colonizedPlanet = this.ExploitedStarSystem.PlanetsColonized[i];
				foreach (KeyValuePair<StaticString, Population> keyValuePair in colonizedPlanet.PopulationsByAffinity)
				{
					if (keyValuePair.Value.Count > 0)
					{
						PopulationPlanet populationPlanet = keyValuePair.Value as PopulationPlanet;
						Game.AssertNotNull(populationPlanet);
						populationPlanet.RemoveMothershipTraitorPopulation(population);
						break;
					}
				}
			}
		}
		if (!silent)
		{
			if (this.IsAttached)
			{
				IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
				Game.AssertNotNull(service);
				service.RefreshTraitors(this.ExploitedStarSystem.Node);
			}
			Fleet fleet = this.Garrison as Fleet;
			if (fleet != null)
			{
				fleet.RefreshTraitors();
			}
		}
		if (destroy)
		{
			this.entityRepositoryService.Unregister(population);
			population.Release();
		}
	}

	/// <summary>
	/// Takes traitors from the front of the list until count is used up or the list is empty, and
	/// appends each to traitorsList. Every removal except the last is forced silent so refreshes
	/// happen once. With count 3 and 5 traitors, the first two removals are silent and the third
	/// refreshes. The result is true whenever traitorsList is non-empty, including entries it held
	/// before the call.
	/// </summary>
	public bool RemoveTraitors(int count, List<TraitorPopulation> traitorsList, bool silent = false)
	{
		while (count > 0 && this.traitorPopulations.Count > 0)
		{
			TraitorPopulation traitorPopulation = this.traitorPopulations[0];
			this.RemoveTraitorPopulation(traitorPopulation, silent || (count > 1 && this.traitorPopulations.Count > 1), false);
			traitorsList.Add(traitorPopulation);
			count--;
		}
		return traitorsList.Count > 0;
	}

	/// <summary>
	/// Walks backward so removal does not shift the indices still to visit. Each removal is silent
	/// and destroys the population, so no refresh is raised.
	/// </summary>
	public void RemoveAllTraitors()
	{
		for (int i = this.traitorPopulations.Count - 1; i >= 0; i--)
		{
			TraitorPopulation population = this.traitorPopulations[i];
			this.RemoveTraitorPopulation(population, true, true);
		}
	}

	/// <summary>
	/// True when any traitor population lists the empire among its Empires.
	/// </summary>
	public bool HasTraitors(Empire empire)
	{
		for (int i = 0; i < this.traitorPopulations.Count; i++)
		{
			TraitorPopulation traitorPopulation = this.traitorPopulations[i];
			if (traitorPopulation.Empires.Contains(empire))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts traitor populations that list the empire, not the individuals in them.
	/// </summary>
	public int GetTraitorsCount(Empire empire)
	{
		int traitorsCount = 0;
		for (int i = 0; i < this.traitorPopulations.Count; i++)
		{
			TraitorPopulation traitorPopulation = this.traitorPopulations[i];
			if (traitorPopulation.Empires.Contains(empire))
			{
				traitorsCount++;
			}
		}
		return traitorsCount;
	}

	public TraitorPopulation GetTraitorPopulation(GameEntityGUID guid)
	{
		for (int i = 0; i < this.traitorPopulations.Count; i++)
		{
			TraitorPopulation traitorPopulation = this.traitorPopulations[i];
			if (traitorPopulation.GUID == guid)
			{
				return traitorPopulation;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first traitor population not yet linked to the empire, or null when every one
	/// is.
	/// </summary>
	public TraitorPopulation GetTraitorPopulationSuitableForEmpire(Empire empire)
	{
		for (int i = 0; i < this.traitorPopulations.Count; i++)
		{
			TraitorPopulation traitorPopulation = this.traitorPopulations[i];
			if (!traitorPopulation.Empires.Contains(empire))
			{
				return traitorPopulation;
			}
		}
		return null;
	}

	/// <summary>
	/// Mirrors every traitor population onto one planet, using the same first-non-empty-population
	/// rule as AddTraitorPopulation. Neither the list nor the owner binding changes. LoadGame calls
	/// this for each colonized planet.
	/// </summary>
	public void AddTraitorsOnColonizedPlanet(ColonizedPlanet colonizedPlanet)
	{
		for (int i = 0; i < this.traitorPopulations.Count; i++)
		{
			TraitorPopulation population = this.traitorPopulations[i];
			foreach (KeyValuePair<StaticString, Population> keyValuePair in colonizedPlanet.PopulationsByAffinity)
			{
				if (keyValuePair.Value.Count > 0)
				{
					PopulationPlanet populationPlanet = keyValuePair.Value as PopulationPlanet;
					Game.AssertNotNull(populationPlanet);
					populationPlanet.AddMothershipTraitorPopulation(population);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Returns a new read-only wrapper on each call.
	/// </summary>
	public ReadOnlyCollection<StarSystemImprovement> StarSystemImprovements
	{
		get
		{
			return this.starSystemImprovements.AsReadOnly();
		}
	}

	public bool HasACitadel
	{
		get
		{
			return this.citadel != null;
		}
	}

	/// <summary>
	/// Sets the level to the system level minus one when attached, or to the number of recipe
	/// improvements held when detached. A level 3 system gives 2; a detached ship holding 2 recipe
	/// improvements gives 2. The fleet visual and the system's population values are then updated.
	/// </summary>
	public void UpdateMothershipLevel()
	{
		float value;
		if (this.ExploitedStarSystem != null)
		{
			value = (float)(this.ExploitedStarSystem.Level - 1);
		}
		else
		{
			value = (float)this.recipeImprovements.Count;
		}
		base.SetPropertyBaseValue(SimulationProperties.Mothership.MothershipLevel, value);
		base.Refresh(false);
		Fleet fleet = this.Garrison as Fleet;
		if (fleet != null)
		{
			fleet.OnVisualChanged();
		}
		this.UpdateSystemPopulation();
	}

	/// <summary>
	/// Walks backward so RemoveAt does not skip the entry after a match. Each match is detached as
	/// a child and disposed.
	/// </summary>
	public void RemoveSystemImprovementByGUID(GameEntityGUID guid)
	{
		for (int i = this.starSystemImprovements.Count - 1; i >= 0; i--)
		{
			StarSystemImprovement starSystemImprovement = this.starSystemImprovements[i];
			if (starSystemImprovement.GUID == guid)
			{
				this.starSystemImprovements.RemoveAt(i);
				base.RemoveChild(starSystemImprovement);
				starSystemImprovement.Dispose();
			}
		}
	}

	/// <summary>
	/// Moves improvements in one direction. Toward the system, the ship's lists are drained and the
	/// citadel is rebound there. From the system, its lists are drained onto the ship, with eternal
	/// star system improvements dropped rather than kept. The citadel field is non-null only while
	/// detached.
	/// </summary>
	private void CopyImprovements(ExploitedStarSystem exploitedStarSystem, bool fromMothershipToSystem)
	{
		if (fromMothershipToSystem)
		{
			// Each pass takes index 0 and removes it, so the loop ends only because Remove shrinks
			// the list every time.
			while (this.starSystemImprovements.Count > 0)
			{
				StarSystemImprovement mothershipImprovement = this.starSystemImprovements[0];
				exploitedStarSystem.AddStarSystemImprovement(mothershipImprovement);
				this.starSystemImprovements.Remove(mothershipImprovement);
			}
			while (this.recipeImprovements.Count > 0)
			{
				RecipeImprovement improvement = this.recipeImprovements[0];
				exploitedStarSystem.AddRecipeImprovement(improvement, false);
				this.recipeImprovements.Remove(improvement);
			}
			if (this.citadel != null)
			{
				base.RemoveChild(this.citadel);
				exploitedStarSystem.BindCitadel(this.citadel);
			}
			this.citadel = null;
		}
		else
		{
			// These loops end only if the system's remove methods take the item out of the
			// collection read here.
			while (exploitedStarSystem.StarSystemImprovements.Count > 0)
			{
				StarSystemImprovement systemImprovement = exploitedStarSystem.StarSystemImprovements[0];
				if (!systemImprovement.IsEternal)
				{
					this.starSystemImprovements.Add(systemImprovement);
					base.AddChild(systemImprovement);
				}
				exploitedStarSystem.RemoveStarSystemImprovement(systemImprovement, false);
			}
			while (exploitedStarSystem.RecipeImprovements.Count > 0)
			{
				RecipeImprovement recipeImprovement = exploitedStarSystem.RecipeImprovements[0];
				this.recipeImprovements.Add(recipeImprovement);
				base.AddChild(recipeImprovement);
				exploitedStarSystem.RemoveRecipeImprovement(recipeImprovement, false);
			}
			// The system's citadel, possibly null, is taken over as a child; UnbindCitadel runs
			// either way.
			this.citadel = exploitedStarSystem.Citadel;
			if (this.citadel != null)
			{
				base.AddChild(this.citadel);
			}
			exploitedStarSystem.UnbindCitadel(false);
		}
	}

	/// <summary>
	/// Keeps the system's population values current when its improvements change while attached.
	/// </summary>
	private void ExploitedStarSystem_StarSystemImprovementCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.UpdateSystemPopulation();
	}

	/// <summary>
	/// Also copies the system's Quality back to the ship, so the ship keeps it after detaching.
	/// </summary>
	private void ExploitedStarSystem_RecipeImprovementCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.UpdateSystemPopulation();
		base.SetPropertyBaseValue(SimulationProperties.StarSystem.Quality, this.ExploitedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.Quality));
	}

	public event EventHandler<PoliticalScoreChangedEventArgs> OnPoliticalScoreChanged;

	/// <summary>
	/// Read from the simulation property and rounded to the nearest integer, so it reflects the
	/// last Refresh.
	/// </summary>
	public int PopulationCount
	{
		get
		{
			return UnityEngine.Mathf.RoundToInt(base.GetPropertyValue(SimulationProperties.Population.PopulationCount));
		}
	}

	public int MaximumPopulationCountOnShip
	{
		get
		{
			return UnityEngine.Mathf.RoundToInt(base.GetPropertyValue(SimulationProperties.Mothership.MaximumPopulationCountOnShip));
		}
	}

	public float SystemGrowthStock
	{
		get
		{
			return base.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock);
		}
	}

	public bool DebugDisplayRepresentatives { get; set; }

	/// <summary>
	/// Returns the live dictionary, not a copy; callers can change the ship's populations through
	/// it.
	/// </summary>
	public Dictionary<StaticString, Population> PopulationsByAffinity
	{
		get
		{
			return this.populationsByAffinity;
		}
	}

	/// <summary>
	/// Filled in Load from the registry, with "300" when the key is absent, and passed to the
	/// growth limit calculation.
	/// </summary>
	private string GrowthFormula { get; set; }

	/// <summary>
	/// Looks up the council through the current empire. While wrecked, the council is held in
	/// empirelessCouncil instead.
	/// </summary>
	public Council GetCouncil()
	{
		Council council = this.Empire.GetAgency<DepartmentOfDomesticAffairs>().GetCouncil(this);
		return council;
	}

	/// <summary>
	/// Gets or creates the affinity's population, asks SetPopulationCount for the new total and
	/// returns how many were actually added. With a cap of 10, other populations at 4 and this one
	/// at 3, adding 5 leaves room for 6, so overflow is 2 and 3 is returned. If creation fails, it
	/// logs and returns toAddCount.
	/// </summary>
	public int AddPopulation(StaticString affinity, int toAddCount, bool updateGrowth = false)
	{
		bool isNewPopulation = false;
		Population population = this.GetPopulationByAffinity(affinity);
		if (population == null)
		{
			population = this.CreateMothershipPopulation(affinity);
			isNewPopulation = true;
			if (population == null)
			{
				Game.LogError("Cannot create population '{0}' on mother ship #{1}.", new object[]
				{
					affinity,
					base.GUID
				});
				return toAddCount;
			}
		}
		int count = population.Count;
		int overflowCount = this.SetPopulationCount(affinity, count + toAddCount, updateGrowth);
		if (isNewPopulation)
		{
			// A newly created population has its states scanned against the attached system, or
			// against the ship when detached.
			PopulationStateHelper.ScanAllStatesAndRaiseEvents(this.Empire, (IGameEntity)this.ExploitedStarSystem ?? this, population);
		}
		DepartmentOfTheInterior agency = this.Empire.GetAgency<DepartmentOfTheInterior>();
		if (agency != null)
		{
			agency.UpdatePopulationCollectionBonuses(affinity, 0, false);
		}
		return toAddCount - overflowCount;
	}

	/// <summary>
	/// Returns how many were really removed. SetPopulationCount returns the requested count when it
	/// is not positive. With 3 on board, removing 5 asks for -2, so -2 comes back and 5 + (-2) = 3
	/// is returned. A positive new count returns 0, so toRemoveCount is returned.
	/// </summary>
	public int RemovePopulation(StaticString affinity, int toRemoveCount, bool updateGrowth = false)
	{
		Population populationByAffinity = this.GetPopulationByAffinity(affinity);
		if (populationByAffinity == null)
		{
			Game.LogError("Population '{0}' not found on mother ship #{1}.", new object[]
			{
				affinity,
				base.GUID
			});
			return toRemoveCount;
		}
		int count = populationByAffinity.Count;
		int num = this.SetPopulationCount(affinity, count - toRemoveCount, updateGrowth);
		DepartmentOfTheInterior agency = this.Empire.GetAgency<DepartmentOfTheInterior>();
		if (agency != null)
		{
			agency.UpdatePopulationCollectionBonuses(affinity, 0, false);
		}
		if (num < 0)
		{
			return toRemoveCount + num;
		}
		return toRemoveCount - num;
	}

	/// <summary>
	/// Keeps the first affinity with a non-zero count in dictionary order, disposes every
	/// population, and re-creates that affinity with one unit. Nothing changes when all counts are
	/// zero.
	/// </summary>
	public void DestroyAllPopulationsButOne()
	{
		StaticString keptAffinity = null;
		foreach (Population population in this.PopulationsByAffinity.Values)
		{
			if (population.Count > 0)
			{
				keptAffinity = population.Affinity;
				break;
			}
		}
		if (keptAffinity == (StaticString)null)
		{
			return;
		}
		foreach (Population disposedPopulation in this.populationsByAffinity.Values)
		{
			disposedPopulation.Dispose();
		}
		this.populationsByAffinity.Clear();
		this.AddPopulation(keptAffinity, 1, true);
	}

	/// <summary>
	/// The total is captured before disposal. Since the dictionary is then empty, AddPopulation
	/// caps the new affinity at MaximumPopulationCountOnShip and drops the excess.
	/// </summary>
	public void ReplaceAllPopulations(StaticString newAffinity)
	{
		int populationCount = this.PopulationCount;
		foreach (Population population in this.populationsByAffinity.Values)
		{
			population.Dispose();
		}
		this.populationsByAffinity.Clear();
		this.AddPopulation(newAffinity, populationCount, true);
	}

	public Population GetPopulationByAffinity(StaticString affinity)
	{
		Population result = null;
		this.populationsByAffinity.TryGetValue(affinity, out result);
		return result;
	}

	/// <summary>
	/// Returns overflow for a positive count: the part above the free room, which is the ship cap
	/// minus the other affinities' counts, floored at 0. A count of zero or below is returned
	/// unchanged. It then removes and disposes the population, or sets it to zero when it is the
	/// only affinity, so at least one population object remains.
	/// </summary>
	private int SetPopulationCount(StaticString affinity, int populationCount, bool updateGrowth)
	{
		DepartmentOfTheInterior agency = this.Empire.GetAgency<DepartmentOfTheInterior>();
		agency.CreatePopulation(affinity);
		PopulationMothership populationMothership = this.GetPopulationByAffinity(affinity) as PopulationMothership;
		if (populationMothership == null)
		{
			Game.LogError("Population '{0}' not found on mother ship #{1}.", new object[]
			{
				affinity,
				base.GUID
			});
			return populationCount;
		}
		int result = populationCount;
		if (populationCount > 0)
		{
			// Example: cap 12 with other affinities at 5 and 9 gives 12 - 14 = -2, which is
			// clamped to 0, so any positive request overflows entirely.
			int maximumPopulationCountOnShip = this.MaximumPopulationCountOnShip;
			foreach (KeyValuePair<StaticString, Population> keyValuePair in this.populationsByAffinity)
			{
				if (!object.ReferenceEquals(keyValuePair.Value, populationMothership))
				{
					maximumPopulationCountOnShip -= keyValuePair.Value.Count;
				}
			}
			maximumPopulationCountOnShip = Math.Max(0, maximumPopulationCountOnShip);
			if (populationMothership != null)
			{
				if (populationCount > maximumPopulationCountOnShip)
				{
					result = populationCount - maximumPopulationCountOnShip;
					populationCount = maximumPopulationCountOnShip;
				}
				else
				{
					result = 0;
				}
				populationMothership.SetCount(populationCount);
			}
		}
		else if (this.PopulationsByAffinity.Count > 1)
		{
			this.PopulationsByAffinity.Remove(affinity);
			populationMothership.Dispose();
		}
		else
		{
			populationMothership.SetCount(0);
		}
		base.Refresh(false);
		// Growth is recalculated only when nothing overflowed and the caller asked for it.
		if (result == 0 && updateGrowth)
		{
			this.UpdateGrowthAccordingToPopulationCount();
		}
		this.UpdateSystemPopulation();
		return result;
	}

	/// <summary>
	/// Builds a PopulationMothership from the definition keyed by affinity. It is placed in the
	/// dictionary before CheckForCustomAffinity runs, and its political score changes are
	/// forwarded. Returns null with a warning when the database has no such definition.
	/// </summary>
	private Population CreateMothershipPopulation(StaticString affinity)
	{
		IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>(false);
		PopulationDefinition populationDefinition = null;
		if (database.TryGetValue(affinity, out populationDefinition))
		{
			PopulationStarSystem populationStarSystem = new PopulationMothership(this, populationDefinition);
			this.populationsByAffinity.Add(affinity, populationStarSystem);
			populationStarSystem.CheckForCustomAffinity();
			populationStarSystem.OnPoliticalScoreChanged += this.PopulationStarSystem_OnPoliticalScoreChanged;
			return populationStarSystem;
		}
		Diagnostics.LogWarning("The database does not define a population linked to the affinity '{0}'", new object[]
		{
			affinity
		});
		return null;
	}

	/// <summary>
	/// Sets growth stock one hundredth of the way from the minimum toward the maximum. Limits 100
	/// and 300 give 100 + 2 = 102.
	/// </summary>
	private void UpdateGrowthAccordingToPopulationCount()
	{
		float minGrowth;
		float maxGrowth;
		this.Empire.GetAgency<DepartmentOfTheInterior>().GetGrowthLimits(this.PopulationCount, out minGrowth, out maxGrowth, this.GrowthFormula);
		float value = (maxGrowth - minGrowth) / 100f;
		base.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, minGrowth + value);
	}

	/// <summary>
	/// Does nothing while detached. The ship is refreshed first so the rounded counts read below
	/// are current; then the system and the empire are refreshed to pick up the new values.
	/// </summary>
	private void UpdateSystemPopulation()
	{
		if (this.ExploitedStarSystem != null)
		{
			base.Refresh(false);
			this.ExploitedStarSystem.SetPropertyBaseValue(SimulationProperties.ExploitedStarSystem.MaximumPopulationFromMothership, (float)this.MaximumPopulationCountOnShip);
			this.ExploitedStarSystem.SetPropertyBaseValue(SimulationProperties.ExploitedStarSystem.PopulationOnMothership, (float)this.PopulationCount);
			this.ExploitedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, this.SystemGrowthStock);
			this.ExploitedStarSystem.Refresh(false);
			this.Empire.Refresh(false);
		}
	}

	/// <summary>
	/// After deserialization each population is loaded and bound to the ship, and political score
	/// forwarding is wired again.
	/// </summary>
	private void LoadPopulation()
	{
		foreach (Population population in this.PopulationsByAffinity.Values)
		{
			population.Load(this);
			population.Bind(this, false);
			PopulationStarSystem populationStarSystem = population as PopulationStarSystem;
			if (populationStarSystem != null)
			{
				populationStarSystem.OnPoliticalScoreChanged += this.PopulationStarSystem_OnPoliticalScoreChanged;
			}
		}
	}

	/// <summary>
	/// Re-raises a population's political score change with the ship as sender.
	/// </summary>
	private void PopulationStarSystem_OnPoliticalScoreChanged(object sender, PoliticalScoreChangedEventArgs e)
	{
		if (this.OnPoliticalScoreChanged != null)
		{
			this.OnPoliticalScoreChanged(this, e);
		}
	}

	public event Action OnAttachStatusChanged;
	public event EventHandler<EntityVisibilityLayerChangedEventArgs> OnVisibilityLayerChanged;

	/// <summary>
	/// Falls back to the creator empire when the base has none; SetGarrison updates that fallback.
	/// </summary>
	public override Empire Empire
	{
		get
		{
			if (base.Empire != null)
			{
				return base.Empire;
			}
			return this.creatorEmpire;
		}
	}

	public bool IsAttached
	{
		get
		{
			return !(this.ExploitedStarSystem == null);
		}
	}

	/// <summary>
	/// The population on board can be moved only while the mothership is attached to a system.
	/// </summary>
	public bool CanMovePopulation
	{
		get
		{
			return this.IsAttached;
		}
	}

	public uint InstanceIndex { get; private set; }

	/// <summary>
	/// The setter keeps the serialized GUID in step; Zero means detached.
	/// </summary>
	public ExploitedStarSystem ExploitedStarSystem
	{
		get
		{
			return this.privateExploitedStarSystem;
		}
		private set
		{
			this.privateExploitedStarSystem = value;
			if (value != null)
			{
				this.serializableExploitedStarSystemGUID = value.GUID;
			}
			else
			{
				this.serializableExploitedStarSystemGUID = GameEntityGUID.Zero;
			}
		}
	}

	/// <summary>
	/// Holds the node where the ship was wrecked; it is invalid otherwise. Set by
	/// OnMothershipWrecked and cleared by OnMothershipReclaimed.
	/// </summary>
	public NodePosition WreckageNodePosition { get; private set; }

	public int EmpireWhichWreckedIndex { get; set; }

	/// <summary>
	/// Set by Wreck and cleared by OnMothershipWrecked. It is not among the values the serialize
	/// methods write.
	/// </summary>
	public bool IsMarkedForWreckage { get; set; }

	public override bool CanBeCapturedAfterEncounter
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// GalaxyPosition.Zero when the garrison is not a fleet.
	/// </summary>
	public GalaxyPosition GalaxyPosition
	{
		get
		{
			Fleet fleet = this.Garrison as Fleet;
			if (fleet == null)
			{
				return GalaxyPosition.Zero;
			}
			return fleet.GalaxyPosition;
		}
	}

	public NodePosition NodePosition
	{
		get
		{
			if (this.Garrison == null)
			{
				return NodePosition.Invalid;
			}
			return this.Garrison.NodePosition;
		}
	}

	/// <summary>
	/// Uses the title-only format when the ship has no valid node; otherwise adds the garrison
	/// node's localized name.
	/// </summary>
	public string LocalizedName
	{
		get
		{
			string title = GuiShip.GetTitle(this, null);
			if (!this.NodePosition.IsValid)
			{
				return Gui.Localize("%MothershipNameInvalidLocationFormat", new object[]
				{
					title
				});
			}
			GameNode gameNode = this.Garrison.GetGameNode();
			Game.AssertNotNull(gameNode);
			return Gui.Localize("%MothershipNameAndLocationFormat", new object[]
			{
				title,
				gameNode.LocalizedName
			});
		}
	}

	/// <summary>
	/// Order matters. Populations and constructions load first, then the attached system is
	/// resolved from its GUID so its change events can be subscribed. A saved citadel is added back
	/// as a child, since it is non-null only while detached.
	/// </summary>
	public override void Load()
	{
		base.Load();
		this.LoadPopulation();
		if (this.constructionQueue != null)
		{
			foreach (Construction construction in this.constructionQueue.PendingConstructions)
			{
				construction.OnLoad();
			}
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		this.RetrieveExploitedStarSystem(service);
		if (this.ExploitedStarSystem != null)
		{
			this.ExploitedStarSystem.StarSystemImprovementCollectionChange += this.ExploitedStarSystem_StarSystemImprovementCollectionChange;
			this.ExploitedStarSystem.RecipeImprovementCollectionChange += this.ExploitedStarSystem_RecipeImprovementCollectionChange;
		}
		if (this.citadel != null)
		{
			base.AddChild(this.citadel);
		}
		this.GrowthFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(Mothership.GrowthFormulaKey, "300");
	}

	/// <summary>
	/// Needs Load to have resolved the attached system. Each traitor population is loaded,
	/// registered in the entity repository and then mirrored onto the system's planets. Setting
	/// entityRepositoryService here also lets Dispose unregister them later.
	/// </summary>
	public override void LoadGame(Game game)
	{
		base.LoadGame(game);
		if (this.constructionQueue != null)
		{
			foreach (Construction construction in this.constructionQueue.PendingConstructions)
			{
				construction.OnLoadGame(game);
			}
		}
		this.entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(this.entityRepositoryService);
		for (int i = 0; i < this.traitorPopulations.Count; i++)
		{
			TraitorPopulation traitorPopulation = this.traitorPopulations[i];
			traitorPopulation.LoadGame(this, game);
			this.entityRepositoryService.Register(traitorPopulation);
		}
		if (this.ExploitedStarSystem != null)
		{
			for (int j = 0; j < this.ExploitedStarSystem.PlanetsColonized.Count; j++)
			{
				ColonizedPlanet colonizedPlanet = this.ExploitedStarSystem.PlanetsColonized[j];
				this.AddTraitorsOnColonizedPlanet(colonizedPlanet);
			}
		}
	}

	/// <summary>
	/// Dereferences empirelessCouncil, which is set from OnMothershipWrecked until
	/// OnMothershipReclaimed.
	/// </summary>
	public void LoadCouncil()
	{
		this.empirelessCouncil.OnLoad(this);
	}

	/// <summary>
	/// Drops the old fleet's visibility subscription before changing garrison. It adopts the new
	/// garrison's empire as creator and forwards the new fleet's visibility layer changes. A null
	/// garrison leaves creatorEmpire as it was.
	/// </summary>
	public override void SetGarrison(Garrison garrison)
	{
		if (this.fleetVisibility != null)
		{
			this.fleetVisibility.OnLayerChanged -= this.FleetVisibility_OnLayerChanged;
			this.fleetVisibility = null;
		}
		base.SetGarrison(garrison);
		if (garrison != null && garrison.Empire != null)
		{
			this.creatorEmpire = garrison.Empire;
		}
		Fleet fleet = this.Garrison as Fleet;
		if (fleet != null && fleet.Visibility != null)
		{
			this.fleetVisibility = fleet.Visibility;
			this.fleetVisibility.OnLayerChanged += new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.FleetVisibility_OnLayerChanged);
		}
	}

	/// <summary>
	/// Module descriptors affect the system, so they are applied only while attached.
	/// </summary>
	public override void BindShipDesign(ShipDesign shipDesign, bool refillProbes = true)
	{
		base.BindShipDesign(shipDesign, refillProbes);
		if (this.IsAttached)
		{
			this.ApplyMothershipModuleEffects();
		}
	}

	public override void UnbindShipDesign(bool decreaseUsageCount = true)
	{
		if (this.IsAttached)
		{
			this.RemoveMothershipModuleEffects();
		}
		base.UnbindShipDesign(decreaseUsageCount);
	}

	/// <summary>
	/// Old module effects are removed before the design changes so none of the old modules'
	/// descriptors remain on the system.
	/// </summary>
	public override void RetrofitShipDesign(ShipDesign shipDesign)
	{
		if (this.IsAttached)
		{
			this.RemoveMothershipModuleEffects();
		}
		base.RetrofitShipDesign(shipDesign);
		if (this.IsAttached)
		{
			this.ApplyMothershipModuleEffects();
		}
	}

	/// <summary>
	/// Starts a wreck and does not finish it: it records the wrecker, unassigns and injures the
	/// system's hero, cancels pending attach actions and marks the ship. A wreck order is posted
	/// when a server controller exists, and all traitors are destroyed. OnMothershipWrecked applies
	/// the wrecked state.
	/// </summary>
	public void Wreck(int empireWhichWreckedIndex = -1)
	{
		this.EmpireWhichWreckedIndex = empireWhichWreckedIndex;
		if (this.ExploitedStarSystem != null && this.ExploitedStarSystem.AssignedHero != null)
		{
			Hero assignedHero = this.ExploitedStarSystem.AssignedHero;
			assignedHero.SetRole(null, false);
			assignedHero.Injure();
		}
		DepartmentOfLabour agency = this.Empire.GetAgency<DepartmentOfLabour>();
		// The filter reads Garrison when it runs, matching attach actions started by this ship's
		// fleet.
		agency.ClientCancelActions((EntityAction match) => match is AttachMothershipFleetAction && match.Initiator.GUID == this.Garrison.GUID);
		this.IsMarkedForWreckage = true;
		if (this.Empire.PlayerControllers.Server != null)
		{
			OrderWreckMothership order = new OrderWreckMothership(this.Empire.Index, this);
			this.Empire.PlayerControllers.Server.PostOrder(order);
		}
		this.RemoveAllTraitors();
	}

	/// <summary>
	/// ExploitedStarSystem is set first so IsAttached is true for the calls that follow. Sealed
	/// properties, improvements and rebellion value go to the system. The construction queue is
	/// handed over or created, the attached descriptor is added and population values are synced.
	/// Module effects, ownership, discovery and stock clamping follow, with OnAttachStatusChanged
	/// raised last.
	/// </summary>
	public void AttachToSystem(ExploitedStarSystem exploitedStarSystem, Empire empireWhoCausedDecay)
	{
		Game.AssertNotNull(exploitedStarSystem);
		this.ExploitedStarSystem = exploitedStarSystem;
		exploitedStarSystem.SimulationObject.CopySealedPropertiesValues(base.SimulationObject);
		this.CopyImprovements(exploitedStarSystem, true);
		exploitedStarSystem.RebellionValue = this.RebellionValue;
		exploitedStarSystem.StarSystemImprovementCollectionChange += this.ExploitedStarSystem_StarSystemImprovementCollectionChange;
		exploitedStarSystem.RecipeImprovementCollectionChange += this.ExploitedStarSystem_RecipeImprovementCollectionChange;
		DepartmentOfIndustry industryDepartment = this.Empire.GetAgency<DepartmentOfIndustry>();
		if (this.constructionQueue != null)
		{
			// The queue is handed to the system and the field cleared, so one owner holds it;
			// DetachFromSystem takes it back.
			industryDepartment.BindQueueTo<ExploitedStarSystem>(exploitedStarSystem, this.Empire, this.constructionQueue);
			this.constructionQueue = null;
		}
		else
		{
			industryDepartment.AddQueueTo<ExploitedStarSystem>(exploitedStarSystem);
		}
		SimulationDescriptor descriptor;
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		// When the lookup fails, descriptor stays null after the log.
		if (!database.TryGetValue(Mothership.AttachedDescriptorName, out descriptor))
		{
			Game.LogError("Could not retrieve descriptor '{0}'", new object[]
			{
				Mothership.AttachedDescriptorName
			});
		}
		base.SimulationObject.AddDescriptor(descriptor);
		this.UpdateSystemPopulation();
		this.Empire.Refresh(false);
		this.ExploitedStarSystem.OnMothershipAttached();
		DepartmentOfCommerce commerceDepartment = this.Empire.GetAgency<DepartmentOfCommerce>();
		if (commerceDepartment != null)
		{
			commerceDepartment.AttachMothershipToColonizedStarSystem(this);
		}
		IEventService service = Services.GetService<IEventService>();
		if (service != null)
		{
			if (empireWhoCausedDecay != null)
			{
				service.Notify(new EventMothershipAttached(this.Empire, exploitedStarSystem, this, empireWhoCausedDecay.GUID));
			}
			else
			{
				service.Notify(new EventMothershipAttached(this.Empire, exploitedStarSystem, this));
			}
		}
		Fleet fleet = this.Garrison as Fleet;
		if (fleet != null && fleet.AssignedHero != null)
		{
			fleet.AssignedHero.SetRole(new HeroRole(exploitedStarSystem), true);
		}
		this.ApplyMothershipModuleEffects();
		this.ExploitedStarSystem.SetFullOwnership(false);
		if (exploitedStarSystem.Node.DiscoveryStatuses != null)
		{
			exploitedStarSystem.Node.DiscoveryStatuses[this.Empire.Index] = true;
		}
		DepartmentOfTheTreasury treasuryDepartment = this.Empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(treasuryDepartment);
		treasuryDepartment.ClampResourceStocks(this.ExploitedStarSystem);
		if (this.OnAttachStatusChanged != null)
		{
			this.OnAttachStatusChanged();
		}
	}

	/// <summary>
	/// Returns false for a detached ship without adding a failure. Otherwise it checks blockade,
	/// siege, invasion, frozen node, pending ground battle and pending hacking and trace outcomes
	/// in that order, adding only the first failure.
	/// </summary>
	public bool CanDetach(List<FailureInfo> failureInfos = null)
	{
		if (this.ExploitedStarSystem == null)
		{
			return false;
		}
		if (this.ExploitedStarSystem.IsBeingBlockaded)
		{
			FailureInfo.Add(FailureFlags.SystemIsBeingBlockaded, failureInfos);
			return false;
		}
		if (this.ExploitedStarSystem.IsUnderSiege)
		{
			FailureInfo.Add(FailureFlags.SiegeInProgress, failureInfos);
			return false;
		}
		if (this.ExploitedStarSystem.IsBeingInvaded)
		{
			FailureInfo.Add(FailureFlags.GroundBattleInProgress, failureInfos);
			return false;
		}
		if (this.ExploitedStarSystem.Node.IsLocked)
		{
			FailureInfo.Add(FailureFlags.SystemIsBeingFrozen, failureInfos);
			return false;
		}
		if (this.ExploitedStarSystem.IsWaitingForGroundBattleOutcome)
		{
			FailureInfo.Add(FailureFlags.SystemIsWaitingForGroundBattleOutcome, failureInfos);
			return false;
		}
		if (this.ExploitedStarSystem.Node.HackingOperationsWaitingForOutcome.Count > 0)
		{
			FailureInfo.Add(FailureFlags.HackingOutcomeIsBeingSelectedOnSystem, failureInfos);
			return false;
		}
		if (this.ExploitedStarSystem.Node.TraceOperationsWaitingForOutcome.Count > 0)
		{
			FailureInfo.Add(FailureFlags.TraceOutcomeIsBeingSelectedOnSystem, failureInfos);
			return false;
		}
		IHackingService service = Services.GetService<IHackingService>();
		Game.AssertNotNull(service);
		ReadOnlyCollection<HackingOperation> empireHackingOperations = service.GetEmpireHackingOperations(this.Empire);
		Game.AssertNotNull(empireHackingOperations);
		for (int i = 0; i < empireHackingOperations.Count; i++)
		{
			HackingOperation hackingOperation = empireHackingOperations[i];
			// An operation of this empire that starts from this node and cannot be cancelled
			// blocks detaching.
			if (hackingOperation.Start.NodePosition == this.NodePosition && !hackingOperation.IsCancellable(null))
			{
				FailureInfo.Add(FailureFlags.CannotCancelOperationsFromThisNode, failureInfos);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Reverses AttachToSystem. The queue is taken before it is unbound. Properties, improvements
	/// and rebellion value come back to the ship. ExploitedStarSystem is cleared before
	/// UpdateMothershipLevel so the level is counted from the recipe improvements just moved back.
	/// </summary>
	public void DetachFromSystem()
	{
		if (!this.IsAttached)
		{
			Game.LogError("Cannot detach '{0}' because it is not attached.", new object[]
			{
				this.Name
			});
			return;
		}
		this.ExploitedStarSystem.DestroyFastForwardedImprovement();
		this.ExploitedStarSystem.MarkAsDestroyed();
		this.ExploitedStarSystem.Node.NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction.Remove, this.ExploitedStarSystem);
		Fleet fleet = this.Garrison as Fleet;
		if (fleet != null && this.ExploitedStarSystem.AssignedHero != null)
		{
			this.ExploitedStarSystem.AssignedHero.SetRole(new HeroRole(fleet), true);
		}
		DepartmentOfIndustry industryDepartment = this.ExploitedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
		Game.AssertNotNull(industryDepartment);
		this.constructionQueue = industryDepartment.GetConstructionQueue(this.ExploitedStarSystem);
		Game.AssertNotNull(this.constructionQueue);
		// Walks backward because cancelling can remove entries. Expeditions, planet improvements
		// and anomaly reductions are cancelled; other constructions stay in the queue the ship
		// keeps.
		for (int i = this.constructionQueue.PendingConstructions.Count - 1; i >= 0; i--)
		{
			Construction construction = this.constructionQueue.PendingConstructions[i];
			if (construction is PlanetCuriosityExpeditionConstruction)
			{
				PlanetCuriosityExpeditionConstruction planetCuriosityExpeditionConstruction = construction as PlanetCuriosityExpeditionConstruction;
				industryDepartment.ClientCancelConstruction(construction, planetCuriosityExpeditionConstruction.PlanetCuriosityExpeditionContext.ColonizedStarSystem);
			}
			else if (construction.ConstructibleElement is PlanetImprovementDefinition)
			{
				industryDepartment.ClientCancelConstruction(construction, construction.ConstructionContext.StockLocation);
			}
			else if (construction.ConstructibleElement is AnomalyReductionDefinition)
			{
				industryDepartment.ClientCancelConstruction(construction, construction.ConstructionContext.StockLocation);
			}
		}
		industryDepartment.UnbindQueueFrom<ExploitedStarSystem>(this.ExploitedStarSystem);
		this.ExploitedStarSystem.StarSystemImprovementCollectionChange -= this.ExploitedStarSystem_StarSystemImprovementCollectionChange;
		this.ExploitedStarSystem.RecipeImprovementCollectionChange -= this.ExploitedStarSystem_RecipeImprovementCollectionChange;
		// Copies sealed properties back from the system before its improvements move, the reverse
		// of the copy made on attach.
		base.SimulationObject.CopySealedPropertiesValues(this.ExploitedStarSystem.SimulationObject);
		this.CopyImprovements(this.ExploitedStarSystem, false);
		this.RebellionValue = this.ExploitedStarSystem.RebellionValue;
		base.RemoveDescriptorByName(Mothership.AttachedDescriptorName);
		base.Refresh(false);
		this.Empire.Refresh(false);
		DepartmentOfCommerce commerceDepartment = this.Empire.GetAgency<DepartmentOfCommerce>();
		if (commerceDepartment != null)
		{
			commerceDepartment.DetachMothershipFromColonizedStarSystem(this);
		}
		this.ExploitedStarSystem.OnMothershipDetached();
		this.ExploitedStarSystem = null;
		this.UpdateMothershipLevel();
		if (this.OnAttachStatusChanged != null)
		{
			this.OnAttachStatusChanged();
		}
	}

	/// <summary>
	/// Cancels pending attach actions and posts a wreck order when a server controller exists.
	/// Unlike Wreck, it does not record a wrecker, mark the ship or remove traitors.
	/// </summary>
	public void OnExploitedStarSystemLost(ExploitedStarSystem exploitedStarSystem)
	{
		DepartmentOfLabour agency = this.Empire.GetAgency<DepartmentOfLabour>();
		agency.ClientCancelActions((EntityAction match) => match is AttachMothershipFleetAction && match.Initiator.GUID == this.Garrison.GUID);
		if (this.Empire.PlayerControllers.Server != null)
		{
			OrderWreckMothership order = new OrderWreckMothership(this.Empire.Index, this);
			this.Empire.PlayerControllers.Server.PostOrder(order);
		}
	}

	/// <summary>
	/// Clears the wreck position and binds the stored council to the reclaiming empire, not
	/// this.Empire. It then lowers the node's wrecked mothership count and copies it to the
	/// colonized systems there.
	/// </summary>
	public void OnMothershipReclaimed(GameNode node, Empire empire)
	{
		this.WreckageNodePosition = NodePosition.Invalid;
		DepartmentOfDomesticAffairs domesticAffairsDepartment = empire.GetAgency<DepartmentOfDomesticAffairs>();
		domesticAffairsDepartment.BindCouncilTo<Mothership>(this, this.empirelessCouncil);
		this.empirelessCouncil = null;
		DepartmentOfCommerce commerceDepartment = empire.GetAgency<DepartmentOfCommerce>();
		if (commerceDepartment != null)
		{
			commerceDepartment.ReclaimMothership(this);
		}
		StarSystemNode starSystemNode = node as StarSystemNode;
		if (starSystemNode != null)
		{
			// Example: a node showing 2 wrecked motherships is set to 1, and the same value is
			// copied to each colonized system at that node.
			float wreckedMothershipCount = starSystemNode.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.WreckedMothershipCount);
			wreckedMothershipCount -= 1f;
			starSystemNode.SimulationObject.SetPropertyBaseValue(SimulationProperties.StarSystem.WreckedMothershipCount, wreckedMothershipCount);
			starSystemNode.Refresh(false);
			IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
			Game.AssertNotNull(service);
			IEnumerable<ColonizedStarSystem> values = service.GetValues(node.NodePosition);
			if (values != null)
			{
				foreach (ColonizedStarSystem colonizedStarSystem in values)
				{
					colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.WreckedMothershipCount, wreckedMothershipCount);
					colonizedStarSystem.Refresh(false);
				}
			}
		}
	}

	/// <summary>
	/// Completes a wreck. It clears the mark, records the node and notifies, then clears population
	/// event modifiers. The council is moved into empirelessCouncil and any queue is cleared. The
	/// ship leaves its fleet, an emptied fleet is reported, the node's wreck count rises by one and
	/// population bonuses update.
	/// </summary>
	public void OnMothershipWrecked(GameNode node)
	{
		this.IsMarkedForWreckage = false;
		this.WreckageNodePosition = node.NodePosition;
		Game.AssertNotNull(this.Empire);
		IEventService service = Services.GetService<IEventService>();
		service.Notify(new EventMothershipLost(this.Empire, node, this));
		foreach (KeyValuePair<StaticString, Population> keyValuePair in this.PopulationsByAffinity)
		{
			keyValuePair.Value.ClearActivePopulationEventModifiers();
		}
		DepartmentOfDomesticAffairs domesticAffairsDepartment = this.Empire.GetAgency<DepartmentOfDomesticAffairs>();
		this.empirelessCouncil = domesticAffairsDepartment.RemoveCouncilFrom<Mothership>(this);
		DepartmentOfCommerce commerceDepartment = this.Empire.GetAgency<DepartmentOfCommerce>();
		if (commerceDepartment != null)
		{
			commerceDepartment.WreckMothership(this);
		}
		if (this.constructionQueue != null)
		{
			DepartmentOfIndustry industryDepartment = this.Empire.GetAgency<DepartmentOfIndustry>();
			industryDepartment.ClearConstructionQueue(this.constructionQueue, null);
		}
		Fleet fleet = this.Garrison as Fleet;
		Game.AssertNotNull(fleet);
		fleet.RemoveShip(this, true, false);
		if (fleet.IsEmpty)
		{
			DepartmentOfDefense fleetDefenseDepartment = fleet.Empire.GetAgency<DepartmentOfDefense>();
			fleetDefenseDepartment.OnFleetEmptied(fleet);
		}
		StarSystemNode starSystemNode = node as StarSystemNode;
		if (starSystemNode != null)
		{
			float wreckedMothershipCount = starSystemNode.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.WreckedMothershipCount);
			wreckedMothershipCount += 1f;
			starSystemNode.SimulationObject.SetPropertyBaseValue(SimulationProperties.StarSystem.WreckedMothershipCount, wreckedMothershipCount);
			starSystemNode.Refresh(false);
			IColonizedStarSystemRepositoryService colonyRepository = Services.GetService<IColonizedStarSystemRepositoryService>();
			Game.AssertNotNull(colonyRepository);
			IEnumerable<ColonizedStarSystem> values = colonyRepository.GetValues(node.NodePosition);
			if (values != null)
			{
				foreach (ColonizedStarSystem colonizedStarSystem in values)
				{
					colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.WreckedMothershipCount, wreckedMothershipCount);
					colonizedStarSystem.Refresh(false);
				}
			}
		}
		DepartmentOfTheInterior interiorDepartment = this.Empire.GetAgency<DepartmentOfTheInterior>();
		if (interiorDepartment != null)
		{
			interiorDepartment.UpdatePopulationCollectionBonuses(false);
		}
	}

	/// <summary>
	/// A detached ship cannot be hacked. Another non-trace operation by the same empire, other than
	/// the one being rerouted, already targeting the system's node blocks a new one. Everything
	/// else is decided by the system.
	/// </summary>
	public bool CanBeHacked(IHackingOperationStart start, bool isTrace, GameEntityGUID reroutedOperationGUID, List<FailureInfo> failureInfos = null)
	{
		if (this.ExploitedStarSystem == null)
		{
			return false;
		}
		IHackingService service = Services.GetService<IHackingService>();
		Game.AssertNotNull(service);
		ReadOnlyCollection<HackingOperation> empireHackingOperations = service.GetEmpireHackingOperations(start.Empire);
		for (int i = 0; i < empireHackingOperations.Count; i++)
		{
			HackingOperation hackingOperation = empireHackingOperations[i];
			if (hackingOperation.GUID != reroutedOperationGUID && !hackingOperation.IsTraceOperation)
			{
				if (hackingOperation.TargetNode == this.ExploitedStarSystem.Node)
				{
					FailureInfo.Add(FailureFlags.TargetAlreadyHacked, failureInfos);
					return false;
				}
			}
		}
		return this.ExploitedStarSystem.CanBeHacked(start, isTrace, reroutedOperationGUID, failureInfos);
	}

	/// <summary>
	/// Adds the mothership class descriptor on top of the base ship's, logging a game-data error if
	/// it is missing.
	/// </summary>
	protected override void BuildSimulationObject()
	{
		base.BuildSimulationObject();
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor descriptor = null;
		if (database.TryGetValue(Mothership.SimulationClass, out descriptor))
		{
			base.SimulationObject.AddDescriptor(descriptor);
		}
		else
		{
			Diagnostics.LogError(Diagnostics.Flags.GameData, "The descriptor '{0}' cannot be found in the database", new object[]
			{
				Mothership.SimulationClass
			});
		}
		base.Refresh(true);
	}

	/// <summary>
	/// Releases the visibility subscription, the wreck-time council and the attached system.
	/// Traitor populations are unregistered and released only when LoadGame has set
	/// entityRepositoryService.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		if (this.fleetVisibility != null)
		{
			this.fleetVisibility.OnLayerChanged -= this.FleetVisibility_OnLayerChanged;
			this.fleetVisibility = null;
		}
		if (this.empirelessCouncil != null)
		{
			this.empirelessCouncil.Release();
			this.empirelessCouncil = null;
		}
		if (this.ExploitedStarSystem != null)
		{
			this.ExploitedStarSystem.StarSystemImprovementCollectionChange -= this.ExploitedStarSystem_StarSystemImprovementCollectionChange;
			this.ExploitedStarSystem.RecipeImprovementCollectionChange -= this.ExploitedStarSystem_RecipeImprovementCollectionChange;
			this.ExploitedStarSystem.Release();
			this.ExploitedStarSystem.Dispose();
			this.ExploitedStarSystem = null;
		}
		this.constructionQueue = null;
		this.starSystemImprovements = null;
		this.recipeImprovements = null;
		if (this.entityRepositoryService != null)
		{
			for (int i = this.traitorPopulations.Count - 1; i >= 0; i--)
			{
				TraitorPopulation traitorPopulation = this.traitorPopulations[i];
				this.entityRepositoryService.Unregister(traitorPopulation);
				traitorPopulation.Release();
			}
			this.traitorPopulations.Clear();
			this.entityRepositoryService = null;
		}
	}

	/// <summary>
	/// Must mirror ApplyMothershipModuleEffects: each module's system descriptors are removed and
	/// the empire refreshed.
	/// </summary>
	private void RemoveMothershipModuleEffects()
	{
		Game.AssertNotNull(this.ExploitedStarSystem);
		foreach (MothershipModuleDefinition mothershipModuleDefinition in this.GetMothershipModules())
		{
			for (int j = 0; j < mothershipModuleDefinition.SystemDescriptors.Length; j++)
			{
				this.ExploitedStarSystem.RemoveDescriptor(mothershipModuleDefinition.SystemDescriptors[j]);
			}
		}
		this.Empire.Refresh(false);
	}

	/// <summary>
	/// Adds every system descriptor of every mothership module to the attached system, then
	/// refreshes the empire.
	/// </summary>
	private void ApplyMothershipModuleEffects()
	{
		Game.AssertNotNull(this.ExploitedStarSystem);
		foreach (MothershipModuleDefinition mothershipModuleDefinition in this.GetMothershipModules())
		{
			for (int j = 0; j < mothershipModuleDefinition.SystemDescriptors.Length; j++)
			{
				this.ExploitedStarSystem.AddDescriptor(mothershipModuleDefinition.SystemDescriptors[j], false);
			}
		}
		this.Empire.Refresh(false);
	}

	/// <summary>
	/// Resolves the system only when not already set and a valid GUID was saved; otherwise nothing
	/// changes.
	/// </summary>
	private void RetrieveExploitedStarSystem(IGameEntityRepositoryService service)
	{
		Game.AssertNotNull(service);
		if (this.ExploitedStarSystem == null && this.serializableExploitedStarSystemGUID.IsValid)
		{
			IGameEntity gameEntity;
			if (!service.TryGetValue(this.serializableExploitedStarSystemGUID, out gameEntity))
			{
				Game.LogError("Could not retrieve entity #{0}", new object[]
				{
					this.serializableExploitedStarSystemGUID
				});
			}
			// A failed lookup leaves gameEntity null, so the cast gives null and the assert
			// reports it.
			this.ExploitedStarSystem = (gameEntity as ExploitedStarSystem);
			Game.AssertNotNull(this.ExploitedStarSystem);
		}
	}

	/// <summary>
	/// Returns 0 when the garrison is not a fleet.
	/// </summary>
	private ulong GetAttachEntityActionGuid()
	{
		Fleet fleet = this.Garrison as Fleet;
		if (this.Garrison is Fleet)
		{
			return fleet.RetriveEntityActionGuid(typeof(AttachMothershipFleetActionDefinition));
		}
		return 0uL;
	}

	/// <summary>
	/// Yields mothership module definitions section by section, in module order. Evaluation is
	/// deferred, so modules are read when the caller enumerates.
	/// </summary>
	private IEnumerable<MothershipModuleDefinition> GetMothershipModules()
	{
		int sectionId = 0;
		while (sectionId < base.Sections.Length)
		{
			ShipSection section = base.Sections[sectionId];
			int moduleId = 0;
			while (moduleId < section.Modules.Count)
			{
				Module module = section.Modules[moduleId];
				if (module.Definition != null && module.Definition is MothershipModuleDefinition)
				{
					yield return (MothershipModuleDefinition)module.Definition;
				}
				moduleId++;
			}
			sectionId++;
		}
		yield break;
	}

	/// <summary>
	/// Re-raises the fleet's visibility layer change with the ship as sender.
	/// </summary>
	private void FleetVisibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		if (this.OnVisibilityLayerChanged != null)
		{
			this.OnVisibilityLayerChanged(this, e);
		}
	}

	Cyrotor.Unity.Simulation.SimulationObject ISimulationObjectProvider.SimulationObject
	{
		get
		{
			return base.SimulationObject;
		}
	}

	/// <summary>
	/// Registry key for the growth formula read in Load.
	/// </summary>
	private static readonly string GrowthFormulaKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/MothershipGrowthFormula";

	public static readonly StaticString CostReductionCategory = "Mothership";

	public static readonly StaticString SimulationClass = "ClassMothership";

	/// <summary>
	/// Descriptor added by AttachToSystem and removed by name in DetachFromSystem.
	/// </summary>
	private static readonly StaticString AttachedDescriptorName = "AttachedMothership";

	private ReadOnlyCollection<TraitorPopulation> readOnlyTraitorPopulations;

	private IGameEntityRepositoryService entityRepositoryService;

	private Citadel citadel;

	/// <summary>
	/// Serialized form of the attached system reference; Zero means detached.
	/// </summary>
	private GameEntityGUID serializableExploitedStarSystemGUID = GameEntityGUID.Zero;

	private List<TraitorPopulation> traitorPopulations = new List<TraitorPopulation>();

	private List<StarSystemImprovement> starSystemImprovements = new List<StarSystemImprovement>();

	private List<RecipeImprovement> recipeImprovements = new List<RecipeImprovement>();

	private readonly Dictionary<StaticString, Population> populationsByAffinity = new Dictionary<StaticString, Population>();

	/// <summary>
	/// Holds the council from wreck until reclaim, when no empire owns it.
	/// </summary>
	private Council empirelessCouncil;

	/// <summary>
	/// Held here only while detached; attaching hands it to the system.
	/// </summary>
	private ConstructionQueue constructionQueue;

	private ExploitedStarSystem privateExploitedStarSystem;

	/// <summary>
	/// Empire fallback for Empire, updated from each garrison that has an empire.
	/// </summary>
	private Empire creatorEmpire;

	private EntityVisibility fleetVisibility;
}
