/*
 * Manages the star system's populations: it decides whether the next turn brings a gain, a loss or
 * no change of citizens, estimates how many turns that takes, and picks which population and which
 * planet a citizen is added to or removed from. Populations live in the per-affinity dictionary.
 * They are created on demand from the population database and disposed when destroyed, and each
 * star system population's political score event is wired to a political opposition refresh.
 * Outposts grow from production stock rather than from growth. Ghost systems follow the empire's
 * best system. A ghost can also act as a population spawn point, and changes to that are announced
 * to both the old and the new point.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public partial class ColonizedStarSystem : SimulationObjectWrapper, IHackingOperationStart, IHackingOperationTarget, IHappinessProvider, IConstructibleContext, IEffectZoneTarget, IEncounterEntityProvider, IEncounterGlobalEffectProvider, IEntityActionContextProvider_DockedEntities, IEntityActionContextProvider_OrbitEntities, IHeroAssignation, IRankHolder, ICouncilOwner, ILocalManpowerHolder, IRebellionProvider, IVisibleEntity, IGameEntityWithVision, IVisionEntityController, IGameEntityWithPosition, IGalaxyEntityMappingOverride, ILocalizedNameProvider, ISimulationObjectProvider, IEntityActionInitiator, IEmpireProvider, IHackingProgramTarget, IHackingOperationEntity, IGameEntityWithGalaxyPosition, INodePositionProvider, IGameEntity, ICostResolutionContext, ILevelHolder, IPopulationOwner<Population>, IVisionEntity, IFogOfWarProviderEntity
{
	#region Outpost

	/// <summary>
	/// Outpost growth: once the production stock reaches its maximum and the outpost still has no
	/// citizen, one citizen is moved onto it through the interior department, and a population
	/// gained event is raised if the transfer succeeds.
	/// </summary>
	public virtual void ComputeIndustryBasedOutpostProgress()
	{
		Game.Assert(this.State == StarSystemState.Outpost);
		Game.Assert(this.PopulationTypesWhichShouldGrowCount == 0);

		// Needed before the lookup below, which takes the first dictionary entry and would have
		// nothing to take if no population existed.
		MakeSureSomePopulationExists();

		// The outpost already holds a citizen, so nothing more is added.
		if (PopulationCount > 0)
		{
			return;
		}

		float systemProductionStock = GetPropertyValue(SimulationProperties.StarSystem.SystemProductionStock);
		float maximumSystemProductionStock = GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemProductionStock);

		if (systemProductionStock < maximumSystemProductionStock)
		{
			// Not enough stock yet to add a citizen.
			return;
		}

		Population population = null;
		// Only the first enumerated entry is used; the loop breaks at once.
		foreach (KeyValuePair<StaticString, Population> pair in this.populationsByAffinity)
		{
			population = pair.Value;
			break;
		}
		if (this.departmentOfTheInterior.TransferPopulationOnStarSystem(this, population.Affinity, 1))
		{
			IEventService eventService = Services.GetService<IEventService>();
			eventService.Notify(new EventPopulationGained(this.empire, this, population as PopulationStarSystem));
		}
	}
	#endregion
	#region starSystemRazed and PopulationCommon
	/// <summary>
	/// Growth stock limits for the current population count, delegated to the interior department;
	/// falling below min loses a citizen and rising above max gains one.
	/// </summary>
	public virtual void GetGrowthLimits(out float min, out float max)
	{
		this.empire.GetAgency<DepartmentOfTheInterior>().GetGrowthLimits(this.PopulationCount, out min, out max);
	}

	/// <summary>
	/// Number of turns until the change reported by GetNextPopulationChange happens, or
	/// int.MinValue when no change is expected.
	/// </summary>
	public virtual int GetTurnsBeforePopulationChange(bool ignoreSpawnPoint = false)
	{
		float min;
		float max = 0f;
		GetGrowthLimits(out min, out max);

		float netGrow = NetSystemGrowth;
		float currentGrow = SystemGrowthStock;

		PopulationChange populationChange = GetNextPopulationChange();
		switch (populationChange)
		{
			case PopulationChange.Gain:
				float gap;

				// With a spawn point, the gap also covers every free slot on that point, each
				// costing one more (max - min) band: with max 20, min 10, two free slots, stock 14
				// and net 4, the gap is 20 + 10*2 - 14 = 26, which gives ceil(26 / 4) = 7 turns.
				if (!ignoreSpawnPoint && PopulationsSpawnPoint != null)
				{
					int availableSpace = PopulationsSpawnPoint.MaximumPopulationCount - PopulationsSpawnPoint.PopulationCount;
					gap = Math.Max(max + (max - min) * availableSpace - currentGrow, 0f);
				}
				else
				{
					// Without a spawn point, with max 20, stock 14 and net 4, the gap is 6, which
					// gives ceil(6 / 4) = 2 turns.
					gap = Math.Max(max - currentGrow, 0f);
				}

				return (int)Math.Ceiling(gap / netGrow);

			case PopulationChange.Loss:
				// The loss is clamped to zero or below, and a negative net growth makes the
				// quotient positive: with min 10, stock 16 and net -3, the result is ceil(-6 / -3)
				// = 2 turns.
				float loss = Math.Min(min - currentGrow, 0f);
				return (int)Math.Ceiling(loss / netGrow);
		}

		return int.MinValue;
	}

	/// <summary>
	/// Ghost systems gain only while the empire's best system is itself gaining and there is room
	/// left. Systems with no growing population types follow the sign of net production if they are
	/// outposts and otherwise never change. All other systems compare projected stock with the
	/// growth limits first, then fall back to the sign of net growth.
	/// </summary>
	public virtual PopulationChange GetNextPopulationChange()
	{
		if (this.State == StarSystemState.Ghost)
		{
			DepartmentOfTheInterior agency = this.Empire.GetAgency<DepartmentOfTheInterior>();
			Gui.AssertNotNull(agency);

			// Is there a system that has enough NetGrow to generate a citizen?
			if (agency.BestSystem == null || agency.BestSystem.GetNextPopulationChange() != PopulationChange.Gain || this.PopulationCount >= (this.MaximumPopulationCount))
			{
				return PopulationChange.None;
			}

			return PopulationChange.Gain;
		}

		if (this.PopulationTypesWhichShouldGrowCount <= 0)
		{
			if (this.State == StarSystemState.Outpost)
			{
				float net = GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);
				if (net > 0f)
				{
					return PopulationChange.Gain;
				}
				else if (net < 0f)
				{
					return PopulationChange.Loss;
				}
			}

			return PopulationChange.None;
		}

		// Room for a citizen exists below the maximum count, or when populations can be created on
		// ghosts.
		bool emptyPosition = this.PopulationCount < (this.MaximumPopulationCount) || this.CanCreatePopulationOnGhosts();
		float minGrowth;
		float maxGrowth = 0f;
		this.GetGrowthLimits(out minGrowth, out maxGrowth);
		float netGrowth = this.NetSystemGrowth;
		float currentGrowth = this.SystemGrowthStock;

		// find if a population will be added or removed
		if (currentGrowth + netGrowth < minGrowth)
		{
			return PopulationChange.Loss;
		}
		else if (currentGrowth + netGrowth > maxGrowth && emptyPosition)
		{
			return PopulationChange.Gain;
		}

		// find if a population movement will cause an addition
		if (netGrowth < 0f)
		{
			return PopulationChange.Loss;
		}
		else if (netGrowth > 0f && emptyPosition)
		{
			return PopulationChange.Gain;
		}
		else
		{
			// cannot say anything
			return PopulationChange.None;
		}
	}

	/// <summary>
	/// Outposts favour the faction's major affinity when the system already holds that population.
	/// Otherwise the pick skips populations that cannot increase, and chooses the lowest count when
	/// the empire has the diversity effect and the highest score when it does not.
	/// </summary>
	public virtual Population GetPopulationToAddFirst()
	{
		if (State == StarSystemState.Outpost)
		{
			if (this.empire.Faction.MajorPopulationAffinity != null)
			{
				Population population = this.GetPopulationByAffinity(this.empire.Faction.MajorPopulationAffinity.Affinity);
				if (population != null)
				{
					return population;
				}
			}
		}

		if (this.empire.HasPopulationDiversityEffect)
		{
			return DepartmentOfTheInterior.GetPopulationWithLowestCountOrLowestScore<Population>(this, GetPopulationsWhichCannotIncrease());
		}

		return DepartmentOfTheInterior.GetPopulationWithHighestScoreOrLowestCount<Population>(this, GetPopulationsWhichCannotIncrease());
	}

	/// <summary>
	/// With no growing population, any population may be removed. When net growth is zero or
	/// negative, the lowest scoring population that ignores growth goes first. Otherwise the
	/// highest scoring one goes first.
	/// </summary>
	public virtual Population GetPopulationToRemoveFirst()
	{
		if (PopulationWithGrowthCount == 0)
		{
			return DepartmentOfTheInterior.GetPopulationWithLowestScoreOrHighestCount<Population>(this, null);
		}

		// remove first from planets which decrease growth
		if (NetSystemGrowth <= 0f)
		{
			return DepartmentOfTheInterior.GetPopulationWithLowestScoreOrHighestCount<Population>(this, this.GetPopulationsIgnoringGrowth());
		}

		return DepartmentOfTheInterior.GetPopulationWithHighestScoreOrHighestCount<Population>(this, this.GetPopulationsIgnoringGrowth());
	}

	public virtual Population GetPopulationToRemoveForParasite()
	{
		return DepartmentOfTheInterior.GetParasitedPopulationWithLowestScoreOrHighestCount<Population>(this);
	}

	/// <summary>
	/// Collects every population whose CanMigrate is false; null entries are skipped.
	/// </summary>
	public List<Population> GetUnmigrablePopulations(bool majorOnly = false)
	{
		List<Population> populations = new List<Population>();
		foreach (Population population in this.GetPopulations())
		{
			if (population != null)
			{
				if (!population.CanMigrate)
				{
					populations.Add(population);
				}
			}
		}

		return populations;
	}

	/// <summary>
	/// A population is included when either its increase flag or its grow flag is below 1. Entries
	/// without a simulation object are skipped because their properties cannot be read.
	/// </summary>
	public List<Population> GetPopulationsWhichCannotIncrease(bool majorOnly = false)
	{
		List<Population> populations = new List<Population>();
		foreach (Population population in this.GetPopulations())
		{
			if (population == null || population.SimulationObject == null)
			{
				continue;
			}
			if (majorOnly && !population.IsMajorPopulation)
			{
				continue;
			}

			if (population.GetPropertyValue(SimulationProperties.Population.ShouldPopulationIncrease) < 1f
				|| population.GetPropertyValue(SimulationProperties.Population.ShouldPopulationGrow) < 1f)
			{
				populations.Add(population);
			}
		}

		return populations;
	}

	/// <summary>
	/// Collects populations whose grow flag is below 1, optionally limited to major populations.
	/// </summary>
	public List<Population> GetPopulationsIgnoringGrowth(bool majorOnly = false)
	{
		List<Population> populations = new List<Population>();
		foreach (Population population in this.GetPopulations())
		{
			if (population == null)
			{
				continue;
			}
			if (majorOnly && !population.IsMajorPopulation)
			{
				continue;
			}

			if (population.SimulationObject != null && population.GetPropertyValue(SimulationProperties.Population.ShouldPopulationGrow) < 1f)
			{
				populations.Add(population);
			}
		}

		return populations;
	}

	/// <summary>
	/// Returns the populated planet with the lowest planet score that holds at least one citizen of
	/// the affinity, or null when no planet qualifies.
	/// </summary>
	public ColonizedPlanet GetBestPlanetToRemovePopulation(StaticString affinity)
	{
		float lowestScore = 2147483647f;
		ColonizedPlanet result = null;
		for (int i = 0; i < this.planetsColonized.Count; i++)
		{
			ColonizedPlanet colonizedPlanet = this.planetsColonized[i];
			int populationCount = colonizedPlanet.PopulationCount;
			if (populationCount <= 0)
			{
				continue;
			}

			// test transferability
			if (GetPopulationCountOnPlanetByAffinity(affinity, colonizedPlanet) == 0)
			{
				continue;
			}

			float score = DepartmentOfTheInterior.ComputePlanetScore(colonizedPlanet.SimulationObject);
			if (score < lowestScore)
			{
				result = colonizedPlanet;
				lowestScore = score;
			}
		}

		return result;
	}
	#endregion
	#region PopulationSpawnPoint
	/// <summary>
	/// Only ghost systems of an empire with ghost systems unlocked can be population spawn points.
	/// Only the ghost state and invasion failures are added to failureInfos; the earlier checks
	/// return false silently.
	/// </summary>
	public bool CanBeAPopulationSpawnPoint(List<FailureInfo> failureInfos = null)
	{
		if (this.Destroyed)
		{
			return false;
		}

		if (this.Empire == null)
		{
			return false;
		}

		// Ghosts must be unlocked.
		if (!this.Empire.HasGhostSystems)
		{
			return false;
		}

		if (this.State != StarSystemState.Ghost)
		{
			FailureInfo.Add(FailureFlags.StarSystemStateIsntGhost, failureInfos);
			return false;
		}

		if (this.IsBeingInvaded)
		{
			FailureInfo.Add(FailureFlags.SystemIsBeingInvaded, failureInfos);
			return false;
		}

		return true;
	}

	/// <summary>
	/// The previous spawn point is notified before the reference is replaced, and the new one
	/// after, so both refresh their status. The GUID mirror is set to Zero when the spawn point is
	/// cleared.
	/// </summary>
	public void SetPopulationsSpawnPoint(ColonizedStarSystem populationsSpawnPoint)
	{
		if (this.PopulationsSpawnPoint != null)
		{
			this.PopulationsSpawnPoint.NotifyPopulationsSpawnPointStatusChanged();
		}

		this.PopulationsSpawnPoint = populationsSpawnPoint;
		this.populationsSpawnPointGUID = (this.PopulationsSpawnPoint != null) ? this.PopulationsSpawnPoint.GUID : GameEntityGUID.Zero;

		if (this.PopulationsSpawnPointChanged != null)
		{
			this.PopulationsSpawnPointChanged();
		}

		if (populationsSpawnPoint != null)
		{
			populationsSpawnPoint.NotifyPopulationsSpawnPointStatusChanged();
		}
	}

	#endregion
	#region Supervisor
	public SystemSupervisor Supervisor { get; set; }

	/// <summary>
	/// Empty when no supervisor is assigned.
	/// </summary>
	public StaticString SupervisorName
	{
		get
		{
			if (this.Supervisor == null)
			{
				return StaticString.Empty;
			}

			return this.Supervisor.Definition.Name;
		}
	}
	#endregion
	#region game persistency
	/// <summary>
	/// Reloads each population against this system and subscribes star system populations to
	/// political score changes, mirroring what CreatePopulation does for new ones.
	/// </summary>
	protected virtual void LoadPopulation()
	{
		foreach (Population population in PopulationsByAffinity.Values)
		{
			population.Load(this);
			PopulationStarSystem populationStarSystem = population as PopulationStarSystem;
			if (populationStarSystem != null)
			{
				populationStarSystem.OnPoliticalScoreChanged += this.PopulationActivePolitics_OnPoliticalScoreChanged;
			}
		}
	}
	#endregion
	#region private
	/// <summary>
	/// Raised on the spawn point itself when another system starts or stops using it.
	/// </summary>
	private void NotifyPopulationsSpawnPointStatusChanged()
	{
		if (this.PopulationsSpawnPointStatusChanged != null)
		{
			this.PopulationsSpawnPointStatusChanged();
		}
	}

	/// <summary>
	/// Returns the existing population if the affinity is already present. Returns null and logs a
	/// warning when the database has no definition for it.
	/// </summary>
	// The star system population of the affinity, created when missing.
	public Population AddPopulation(StaticString affinity)
	{
		Population population;
		// An existing population is returned as is, so calling this twice for one affinity never
		// creates a duplicate.
		if (this.PopulationsByAffinity.TryGetValue(affinity, out population))
		{
			return population;
		}

		return this.CreatePopulation(affinity);
	}

	/// <summary>
	/// Builds a star system population from the database definition and registers it under its
	/// affinity. It then marks the population as major when it matches the faction's major
	/// affinity, refreshes assimilation, guardian and custom affinity state, and subscribes to its
	/// political score. Returns null when the definition is missing.
	/// </summary>
	private PopulationStarSystem CreatePopulation(StaticString affinity)
	{
		PopulationStarSystem populationStarSystem = null;
		if (!this.populationsByAffinity.ContainsKey(affinity))
		{
			IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>(false);
			PopulationDefinition populationDefinition = null;
			if (database.TryGetValue(affinity, out populationDefinition))
			{
				populationStarSystem = new PopulationStarSystem(this, populationDefinition);
				populationsByAffinity.Add(affinity, populationStarSystem);

				bool isMajorPopulationByFaction = this.empire.Faction.MajorPopulationAffinity != null && this.empire.Faction.MajorPopulationAffinity.Affinity == populationStarSystem.Affinity;
				populationStarSystem.SetAsMajorPopulation(isMajorPopulationByFaction, this.empire.Faction);

				populationStarSystem.RefreshAssimilation(this.Empire);
				populationStarSystem.CheckForGuardianStatus(this.Empire);
				populationStarSystem.CheckForCustomAffinity();

				populationStarSystem.OnPoliticalScoreChanged += this.PopulationActivePolitics_OnPoliticalScoreChanged;
			}
			else
			{
				Diagnostics.LogWarning("The population based on the affinity '{0}' can not be created. The PopulationDefinitions.xml does not define a population linked to this affinity", affinity);
			}
		}
		else
		{
			// The existing entry is cast, so a population of another type yields null here.
			populationStarSystem = populationsByAffinity[affinity] as PopulationStarSystem;
		}

		return populationStarSystem;
	}

	/// <summary>
	/// Removes the population from the dictionary, drops the political score subscription and
	/// disposes it; the population must not be used afterwards.
	/// </summary>
	private void DestroyPopulation(Population population)
	{
		if (this.populationsByAffinity.ContainsKey(population.Affinity))
		{
			this.populationsByAffinity.Remove(population.Affinity);
		}

		PopulationStarSystem populationStarSystem = population as PopulationStarSystem;
		if (populationStarSystem != null)
		{
			populationStarSystem.OnPoliticalScoreChanged -= this.PopulationActivePolitics_OnPoliticalScoreChanged;
		}

		population.Dispose();
	}

	/// <summary>
	/// The supervisor's choice wins when it offers one. Otherwise the population's own highest
	/// planet score decides among planets that still have room, and null is returned when every
	/// planet is full.
	/// </summary>
	private ColonizedPlanet GetBestPlanetToAddPopulation(Population population)
	{
		// Use the supervisor ?
		if (this.Supervisor != null)
		{
			ColonizedPlanet supervisionResult = this.Supervisor.GetBestPlanetForPopulation(population);
			if (supervisionResult != null)
			{
				return supervisionResult;
			}
		}

		float result = -2147483647f;
		ColonizedPlanet colonizedPlanet = null;
		// Refreshes the score formula once so that all candidates below are scored with the same
		// formula.
		population.UpdatePlanetScoreFormula();
		for (int i = 0; i < this.planetsColonized.Count; i++)
		{
			ColonizedPlanet candidatePlanet = this.planetsColonized[i];
			int maxPopulation = candidatePlanet.MaxPopulation;
			int populationCount = candidatePlanet.PopulationCount;
			if (populationCount >= maxPopulation)
			{
				continue;
			}

			float scores = population.ComputePlanetScore(candidatePlanet.SimulationObject);
			if (scores > result)
			{
				colonizedPlanet = candidatePlanet;
				result = scores;
			}
		}
		return colonizedPlanet;
	}

	/// <summary>
	/// Guarantees at least one population entry. It uses the faction's major affinity, else the
	/// first affinity known to the interior department, else a fixed literal affinity, and adds it
	/// with a count of 0.
	/// </summary>
	private void MakeSureSomePopulationExists()
	{
		if (PopulationsByAffinity.Count > 0)
		{
			// All good.
			return;
		}

		Game.LogWarning("{0} has no PopulationsByAffinity. Adding default population.", this);

		StaticString chosenAffinity = null;
		if (this.Empire.Faction.MajorPopulationAffinity != null)
		{
			chosenAffinity = this.Empire.Faction.MajorPopulationAffinity.Affinity;
		}
		else if (departmentOfTheInterior.PopulationsByAffinity.Count > 0)
		{
			foreach (KeyValuePair<StaticString, Population> pair in departmentOfTheInterior.PopulationsByAffinity)
			{
				chosenAffinity = pair.Key;
				break;
			}
		}
		else
		{
			chosenAffinity = "AffinitySophons";
		}

		AddPopulation(chosenAffinity, 0, null);
	}
	/// <summary>
	/// Any star system population's political score change triggers a political opposition refresh
	/// for the whole system.
	/// </summary>
	private void PopulationActivePolitics_OnPoliticalScoreChanged(object sender, PoliticalScoreChangedEventArgs e)
	{
		RefreshPoliticalOpposition(false);
	}


	#endregion
}
