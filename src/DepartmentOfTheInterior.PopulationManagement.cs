/*
 * Manages an empire's populations. Growth limits and planet scores come from formulas read from
 * the registry, tokenized once into static token arrays and run by the interpreter against static
 * interpreter contexts. A set of static selectors picks one population from an owner's affinity
 * dictionary by score and count, for adding, removing or migrating. Instance methods create and
 * destroy the empire-level populations kept in populationsByAffinity, and move counts onto and off
 * colonized star systems, creating the empire-level entry before any add. They also build one
 * desires order per call and post it through the active player controller.
 */
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
	/// <summary>
	/// The shared context and cached tokens are created lazily under growthLock. The context is
	/// assigned before parsing, so a parse failure is logged once and not retried;
	/// growthFormulaTokens then keeps its previous value. A custom formula is tokenized on every
	/// call and never cached. Any execution exception is logged and 0 is returned.
	/// </summary>
	public static float ComputeGrowthLimit(SimulationObject contextSimulationObject, float population, string customFormula = null)
	{
		lock (growthLock)
		{
			if (growthInterpreterContext == null)
			{
				growthInterpreterContext = new InterpreterContext();
				string growthFormula = Runtime.Registry.GetValue<string>((StaticString)"Gameplay/Empire/Agencies/DepartmentOfTheInterior/GrowthFormula");
				try
				{
					growthFormulaTokens = Interpreter.TokenizeToReversePolishNotation(growthFormula);
				}
				catch (Exception exception)
				{
					global::Game.LogError("GrowthFormula parsing raised an exception: {0}", new object[] { exception });
				}
			}
			// If a custom formula fails to parse, tokens stays this empty array and is still
			// executed.
			object[] tokens = new object[0];
			if (customFormula != null)
			{
				try
				{
					tokens = Interpreter.TokenizeToReversePolishNotation(customFormula);
				}
				catch (Exception exception)
				{
					global::Game.LogError("GrowthFormula parsing raised an exception: {0}", new object[] { exception });
				}
			}
			else
			{
				tokens = growthFormulaTokens;
			}
			// Registering on the shared context overwrites the previous call's values. The lock
			// keeps one caller's registration and execution together. Empire is the first
			// validated object reached along empireSimulationPath from the context object.
			growthInterpreterContext.Register((StaticString)"Empire", empireSimulationPath.GetFirstValidatedObject(contextSimulationObject));
			growthInterpreterContext.Register((StaticString)"Population", population);
			try
			{
				return (float)Interpreter.Execute(tokens, growthInterpreterContext);
			}
			catch (Exception exception)
			{
				global::Game.LogError("GrowthFormula execution raised an exception: {0}", new object[] { exception });
			}
			return 0f;
		}
	}

	/// <summary>
	/// Works like the growth limit but with a single Planet variable. The lazy setup runs before
	/// the lock is taken, and the lock is on the context object itself. Parse and execution
	/// failures are logged as warnings, and execution failures return 0.
	/// </summary>
	public static float ComputePlanetScore(SimulationObject contextSimulationObject)
	{
		if (planetScoreInterpreterContext == null)
		{
			planetScoreInterpreterContext = new InterpreterContext();
			string planetScoreFormula = Runtime.Registry.GetValue<string>((StaticString)"Gameplay/Empire/Agencies/DepartmentOfTheInterior/PlanetScoreFormula");
			try
			{
				planetScoreFormulaTokens = Interpreter.TokenizeToReversePolishNotation(planetScoreFormula);
			}
			catch (Exception exception)
			{
				Diagnostics.LogWarning("An exception has been raised while parsing the PlanetScoreFormula : {0}", exception.ToString());
			}
		}
		lock (planetScoreInterpreterContext)
		{
			planetScoreInterpreterContext.Register((StaticString)"Planet", contextSimulationObject);
			try
			{
				return (float)Interpreter.Execute(planetScoreFormulaTokens, planetScoreInterpreterContext);
			}
			catch (Exception exception)
			{
				Diagnostics.LogWarning("An exception has been raised while executing the PlanetScoreFormula : {0}", exception.ToString());
			}
			return 0f;
		}
	}

	/// <summary>
	/// With ignoredPopulation, a copy of the owner's dictionary is used with those affinities
	/// removed, so the owner's own dictionary is untouched. An empty set logs a warning and returns
	/// null. The highest PopulationScoreStock wins, and ties keep the first in enumeration order:
	/// scores 3, 5, 5 pick the first 5. The lowest-count pass runs only if no score beats
	/// float.MinValue, for example when every score is NaN. The first entry is the last fallback.
	/// </summary>
	public static T GetPopulationWithHighestScoreOrLowestCount<T>(IPopulationOwner<T> populationOwner, List<T> ignoredPopulation = null) where T : Population
	{
		T result = null;
		Dictionary<StaticString, T> populations = populationOwner.PopulationsByAffinity;
		if (ignoredPopulation != null)
		{
			populations = new Dictionary<StaticString, T>(populationOwner.PopulationsByAffinity);
			for (int index = 0; index < ignoredPopulation.Count; index++)
			{
				populations.Remove(ignoredPopulation[index].Affinity);
			}
		}
		if (populations.Count == 0)
		{
			global::Game.LogWarning("Cannot retrieve population to add on '{0}' as it has no population", new object[] { populationOwner });
			return result;
		}
		float highestScore = float.MinValue;
		foreach (KeyValuePair<StaticString, T> pair in populations)
		{
			T population = pair.Value;
			float score = population.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
			if (score > highestScore && (ignoredPopulation == null || !ignoredPopulation.Contains(population)))
			{
				highestScore = score;
				result = population;
			}
		}
		if (result == null)
		{
			float lowestCount = float.MaxValue;
			foreach (KeyValuePair<StaticString, T> pair in populations)
			{
				T population = pair.Value;
				float count = population.GetPropertyValue(SimulationProperties.Population.PopulationCount);
				if (count < lowestCount)
				{
					lowestCount = count;
					result = population;
				}
			}
		}
		if (result == null)
		{
			result = populations.First().Value;
		}
		return result;
	}

	/// <summary>
	/// Finds the lowest PopulationCount and counts how many entries share it. A strictly lower
	/// count resets the tally to 1, and an equal count adds one. Example: counts 2, 2, 4 with
	/// scores 7, 3, 1. The first pass picks the first entry with a tally of 2. The tie-break then
	/// compares only entries with count at most 2, so the entry with score 3 wins. The 4-count
	/// entry is never considered.
	/// </summary>
	public static T GetPopulationWithLowestCountOrLowestScore<T>(IPopulationOwner<T> populationOwner, List<T> ignoredPopulation = null) where T : Population
	{
		T result = null;
		Dictionary<StaticString, T> populations = populationOwner.PopulationsByAffinity;
		if (ignoredPopulation != null)
		{
			populations = new Dictionary<StaticString, T>(populationOwner.PopulationsByAffinity);
			for (int index = 0; index < ignoredPopulation.Count; index++)
			{
				populations.Remove(ignoredPopulation[index].Affinity);
			}
		}
		if (populations.Count == 0)
		{
			global::Game.LogWarning("Cannot retrieve population to add on '{0}' as it has no population", new object[] { populationOwner });
			return result;
		}
		float lowestCount = float.MaxValue;
		int lowestCountOccurrences = 0;
		foreach (KeyValuePair<StaticString, T> pair in populations)
		{
			T population = pair.Value;
			float count = population.GetPropertyValue(SimulationProperties.Population.PopulationCount);
			if (count < lowestCount && (ignoredPopulation == null || !ignoredPopulation.Contains(population)))
			{
				lowestCountOccurrences = 1;
				lowestCount = count;
				result = population;
				continue;
			}
			if (count == lowestCount)
			{
				lowestCountOccurrences++;
			}
		}
		if (lowestCountOccurrences > 1)
		{
			float lowestScore = float.MaxValue;
			foreach (KeyValuePair<StaticString, T> pair in populations)
			{
				T population = pair.Value;
				float count = population.GetPropertyValue(SimulationProperties.Population.PopulationCount);
				if (count > lowestCount)
				{
					continue;
				}
				float score = population.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
				if (score < lowestScore)
				{
					lowestScore = score;
					result = population;
				}
			}
		}
		if (result == null)
		{
			result = populations.First().Value;
		}
		return result;
	}

	/// <summary>
	/// Entries with Count 0 are skipped, and Count is not the same as the PopulationCount property
	/// read in the fallback. The lowest score among non-empty entries wins. If none qualifies, the
	/// highest PopulationCount wins, and then the first entry. An empty set logs a warning and
	/// returns null.
	/// </summary>
	public static T GetPopulationWithLowestScoreOrHighestCount<T>(IPopulationOwner<T> populationOwner, List<T> ignoredPopulation = null) where T : Population
	{
		T result = null;
		Dictionary<StaticString, T> populations = populationOwner.PopulationsByAffinity;
		if (ignoredPopulation != null)
		{
			populations = new Dictionary<StaticString, T>(populationOwner.PopulationsByAffinity);
			for (int index = 0; index < ignoredPopulation.Count; index++)
			{
				populations.Remove(ignoredPopulation[index].Affinity);
			}
		}
		if (populations.Count == 0)
		{
			global::Game.LogWarning("Cannot retrieve population to remove on '{0}' as it has no population", new object[] { populationOwner });
			return result;
		}
		float lowestScore = float.MaxValue;
		foreach (KeyValuePair<StaticString, T> pair in populations)
		{
			T population = pair.Value;
			if (population.Count == 0 || (ignoredPopulation != null && ignoredPopulation.Contains(population)))
			{
				continue;
			}
			float score = population.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
			if (score < lowestScore)
			{
				lowestScore = score;
				result = population;
			}
		}
		if (result == null)
		{
			float highestCount = float.MinValue;
			foreach (KeyValuePair<StaticString, T> pair in populations)
			{
				T population = pair.Value;
				float count = population.GetPropertyValue(SimulationProperties.Population.PopulationCount);
				if (count > highestCount)
				{
					highestCount = count;
					result = population;
				}
			}
		}
		if (result == null)
		{
			result = populations.First().Value;
		}
		return result;
	}

	/// <summary>
	/// Only populations tagged PopulationParasited are considered. The first pass also skips empty
	/// ones and those whose definition is invincible. The highest-count fallback drops those two
	/// filters, and the last fallback takes the first tagged entry. With no tagged population the
	/// result is null, and no warning is logged in that case.
	/// </summary>
	public static T GetParasitedPopulationWithLowestScoreOrHighestCount<T>(IPopulationOwner<T> populationOwner) where T : Population
	{
		T result = null;
		if (populationOwner.PopulationsByAffinity.Count == 0)
		{
			global::Game.LogWarning("Cannot retrieve population to remove on '{0}' as it has no population", new object[] { populationOwner });
			return result;
		}
		float lowestScore = float.MaxValue;
		foreach (KeyValuePair<StaticString, T> pair in populationOwner.PopulationsByAffinity)
		{
			T population = pair.Value;
			if (!population.SimulationObject.Tags.Contains((StaticString)"PopulationParasited"))
			{
				continue;
			}
			if (population.Count == 0 || population.PopulationDefinition.IsInvincible)
			{
				continue;
			}
			float score = population.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
			if (score < lowestScore)
			{
				lowestScore = score;
				result = population;
			}
		}
		if (result == null)
		{
			float highestCount = float.MinValue;
			foreach (KeyValuePair<StaticString, T> pair in populationOwner.PopulationsByAffinity)
			{
				T population = pair.Value;
				if (!population.SimulationObject.Tags.Contains((StaticString)"PopulationParasited"))
				{
					continue;
				}
				float count = population.GetPropertyValue(SimulationProperties.Population.PopulationCount);
				if (count > highestCount)
				{
					highestCount = count;
					result = population;
				}
			}
		}
		if (result == null)
		{
			foreach (KeyValuePair<StaticString, T> pair in populationOwner.PopulationsByAffinity)
			{
				if (pair.Value.SimulationObject.Tags.Contains((StaticString)"PopulationParasited"))
				{
					result = pair.Value;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Also gives up when the owner's total PopulationCount is 0, logging an error rather than a
	/// warning. Entries that are empty, ignored or flagged CannotMigrate above 0 are skipped. The
	/// highest score wins, and equal scores go to the larger Count: A (score 4, count 2) loses to B
	/// (score 4, count 5). There is no fallback, so the result is null if every entry was skipped.
	/// </summary>
	public static T GetPopulationWithHighestScoreOrHighestCount<T>(IPopulationOwner<T> populationOwner, List<T> ignoredPopulation = null) where T : Population
	{
		T result = null;
		Dictionary<StaticString, T> populations = populationOwner.PopulationsByAffinity;
		if (ignoredPopulation != null)
		{
			populations = new Dictionary<StaticString, T>(populationOwner.PopulationsByAffinity);
			for (int index = 0; index < ignoredPopulation.Count; index++)
			{
				populations.Remove(ignoredPopulation[index].Affinity);
			}
		}
		if (populations.Count == 0 || populationOwner.PopulationCount == 0)
		{
			global::Game.LogError("Cannot retrieve population to remove for migration on '{0}' as it has no population", new object[] { populationOwner });
			return result;
		}
		float highestScore = float.MinValue;
		int highestCount = int.MinValue;
		foreach (KeyValuePair<StaticString, T> pair in populations)
		{
			T population = pair.Value;
			int count = population.Count;
			if (count == 0 || (ignoredPopulation != null && ignoredPopulation.Contains(population)))
			{
				continue;
			}
			bool cannotMigrate = population.GetPropertyValue(SimulationProperties.Population.CannotMigrate) > 0f;
			if (cannotMigrate)
			{
				continue;
			}
			float score = population.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
			if (score > highestScore || (score == highestScore && count > highestCount))
			{
				result = population;
				highestScore = score;
				highestCount = count;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns null when the affinity has no empire-level population.
	/// </summary>
	public Population GetPopulationByAffinity(StaticString affinity)
	{
		Population population = null;
		this.populationsByAffinity.TryGetValue(affinity, out population);
		return population;
	}

	/// <summary>
	/// Gives the limits at the current value and at one more: population 3 gives the limits for 3
	/// and 4.
	/// </summary>
	public void GetGrowthLimits(float population, out float minGrowth, out float maxGrowth, string customFormula = null)
	{
		minGrowth = this.GetGrowthLimit(population, customFormula);
		maxGrowth = this.GetGrowthLimit(population + 1f, customFormula);
	}

	/// <summary>
	/// Builds one order for the whole empire. For each empire population, the active desire
	/// aspirations are cancelled first. Each star system holding that affinity then picks one
	/// available desire, and the picks are tallied per desire in OutputDesireData. Up to two
	/// desires per population are applied, most-tallied first, with ties broken at random. The
	/// order is posted even if it carries no desires.
	/// </summary>
	public void ComputePopulationsDesires()
	{
		OrderApplyPopulationDesires order = new OrderApplyPopulationDesires(base.Empire.Index);
		foreach (PopulationEmpire populationEmpire in this.populationsByAffinity.Values)
		{
			populationEmpire.CancelActiveAspirationsByType(PopulationAspirationDefinition.AspirationType.Desire);
			IEnumerable<PopulationAspirationDefinition> desires = populationEmpire.PopulationDefinition.GetPopulationDesiresForClass(populationEmpire.DefaultSimulationClass);
			if (desires == null)
			{
				continue;
			}
			// A fresh tally per population, so desires picked for one affinity never count toward
			// another.
			Dictionary<PopulationAspirationDefinition, DepartmentOfTheInterior.OutputDesireData> desireData = new Dictionary<PopulationAspirationDefinition, DepartmentOfTheInterior.OutputDesireData>();
			for (int index = 0; index < this.starSystems.Count; index++)
			{
				Population starSystemPopulation = this.starSystems[index].GetPopulationByAffinity(populationEmpire.Affinity);
				if (starSystemPopulation != null)
				{
					PopulationAspirationDefinition aspiration = starSystemPopulation.PickAvailableAspirationFromEnumerable(desires);
					if (aspiration != null)
					{
						if (!desireData.ContainsKey(aspiration))
						{
							desireData.Add(aspiration, new DepartmentOfTheInterior.OutputDesireData());
						}
						desireData[aspiration].AddProvider(starSystemPopulation as PopulationStarSystem);
					}
				}
			}
			// Trace: tallies A 3, B 1, C 1 apply A first. The next pass refills the candidates
			// with B and C, which now share the highest tally, and picks one at random. Tallies A
			// 3, B 3 apply both in random order within one pass.
			int desiresToApply = 2;
			List<PopulationAspirationDefinition> candidates = new List<PopulationAspirationDefinition>();
			while (desiresToApply > 0)
			{
				if (candidates.Count == 0)
				{
					// If every tally is 0, every remaining desire becomes a candidate.
					int highestAppearancesCount = 0;
					foreach (DepartmentOfTheInterior.OutputDesireData data in desireData.Values)
					{
						if (data.AppearancesCount > highestAppearancesCount)
						{
							highestAppearancesCount = data.AppearancesCount;
						}
					}
					foreach (KeyValuePair<PopulationAspirationDefinition, DepartmentOfTheInterior.OutputDesireData> pair in desireData)
					{
						if (pair.Value.AppearancesCount == highestAppearancesCount)
						{
							candidates.Add(pair.Key);
						}
					}
				}
				// Stops early when desireData has run out, so fewer than two desires may be
				// applied.
				if (candidates.Count == 0)
				{
					break;
				}
				while (desiresToApply > 0 && candidates.Count > 0)
				{
					int candidateIndex = UnityEngine.Random.Range(0, candidates.Count);
					PopulationAspirationDefinition desire = candidates[candidateIndex];
					order.AddDesireToApply(populationEmpire.Affinity, desire.Name);
					desiresToApply--;
					candidates.RemoveAt(candidateIndex);
					// Removing the applied desire stops a later refill from picking it again.
					desireData.Remove(desire);
				}
			}
			// Only unapplied entries remain here, so their providers are cleared before the
			// dictionary is emptied.
			foreach (DepartmentOfTheInterior.OutputDesireData data in desireData.Values)
			{
				data.ClearProviders();
			}
			desireData.Clear();
		}
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
	}

	/// <summary>
	/// Star systems are refreshed first, then every empire-level population's active aspirations.
	/// </summary>
	public void RefreshPopulationsAspirations()
	{
		for (int index = 0; index < this.starSystems.Count; index++)
		{
			this.starSystems[index].RefreshPopulationsAspirations();
		}
		foreach (PopulationEmpire populationEmpire in this.populationsByAffinity.Values)
		{
			populationEmpire.RefreshActiveAspirations();
		}
	}

	/// <summary>
	/// The new major population is created before any system switches. The old empire-level
	/// population is destroyed afterwards, if it exists. Collection bonuses are then recomputed for
	/// both affinities with a count argument of 0 and without silencing.
	/// </summary>
	public void SwitchFaction(StaticString oldMajorPopulationAffinity, StaticString newMajorPopulationAffinity)
	{
		this.CreatePopulation(newMajorPopulationAffinity);
		for (int index = 0; index < this.ColonizedStarSystems.Count; index++)
		{
			ColonizedStarSystem starSystem = this.ColonizedStarSystems[index];
			starSystem.SwitchFaction(oldMajorPopulationAffinity, newMajorPopulationAffinity);
		}
		Population oldPopulation = this.GetPopulationByAffinity(oldMajorPopulationAffinity);
		if (oldPopulation != null)
		{
			this.DestroyPopulation(oldPopulation);
		}
		this.UpdatePopulationCollectionBonuses(oldMajorPopulationAffinity, 0, false);
		this.UpdatePopulationCollectionBonuses(newMajorPopulationAffinity, 0, false);
	}

	/// <summary>
	/// A null star system or population returns false and does nothing. Note that
	/// dispatchTransferOnOtherPlanet is passed ahead of planet to match the called overload's
	/// parameter order.
	/// </summary>
	public bool TransferPopulationOnStarSystem(ColonizedStarSystem starSystem, TransitingPopulation populationToTransfer, ColonizedPlanet planet = null, bool dispatchTransferOnOtherPlanet = false, bool silent = false, List<TraitorPopulation> traitorPopulations = null)
	{
		if (starSystem == null)
		{
			return false;
		}
		if (populationToTransfer == null)
		{
			return false;
		}
		return this.TransferPopulationOnStarSystem(starSystem, populationToTransfer.Affinity, populationToTransfer.Count, dispatchTransferOnOtherPlanet, planet, silent, traitorPopulations);
	}

	/// <summary>
	/// The sign of the count chooses the direction. Zero or more ensures the empire population
	/// exists and adds. A negative count removes its magnitude, so -3 removes 3. In both directions
	/// ignoreUnmovable is passed as false.
	/// </summary>
	public bool TransferPopulationOnStarSystem(ColonizedStarSystem starSystem, StaticString affinity, int populationToTransferCount, bool dispatchTransferOnManyPlanets, ColonizedPlanet planet = null, bool silent = false, List<TraitorPopulation> traitorPopulations = null)
	{
		if (populationToTransferCount >= 0)
		{
			this.CreatePopulation(affinity);
			return this.AddPopulationOnStarSystem(starSystem, affinity, populationToTransferCount, planet, dispatchTransferOnManyPlanets, silent, traitorPopulations);
		}
		return this.RemovePopulationFromStarSystem(starSystem, affinity, -populationToTransferCount, planet, dispatchTransferOnManyPlanets, false, silent, traitorPopulations);
	}

	/// <summary>
	/// When adding, this overload always dispatches over several planets and is never silent. When
	/// removing, it does not dispatch, is not silent, and passes ignoreUnmovable through.
	/// </summary>
	public bool TransferPopulationOnStarSystem(ColonizedStarSystem starSystem, StaticString affinity, int populationToTransferCount, ColonizedPlanet planet = null, bool ignoreUnmovable = false, List<TraitorPopulation> traitorPopulations = null)
	{
		if (populationToTransferCount >= 0)
		{
			this.CreatePopulation(affinity);
			return this.AddPopulationOnStarSystem(starSystem, affinity, populationToTransferCount, planet, true, false, traitorPopulations);
		}
		return this.RemovePopulationFromStarSystem(starSystem, affinity, -populationToTransferCount, planet, false, ignoreUnmovable, false, traitorPopulations);
	}

	/// <summary>
	/// Only non-negative counts are accepted; a negative count throws InvalidOperationException.
	/// The same number of traitors is first removed from traitorPopulationOwner into a new list,
	/// and that list goes with the added population onto no specific planet.
	/// </summary>
	public bool TransferPopulationOnStarSystem(ColonizedStarSystem starSystem, StaticString affinity, int populationToTransferCount, ITraitorPopulationOwner traitorPopulationOwner)
	{
		if (populationToTransferCount >= 0)
		{
			this.CreatePopulation(affinity);
			List<TraitorPopulation> traitorPopulations = new List<TraitorPopulation>();
			traitorPopulationOwner.RemoveTraitors(populationToTransferCount, traitorPopulations, false);
			return this.AddPopulationOnStarSystem(starSystem, affinity, populationToTransferCount, null, true, false, traitorPopulations);
		}
		throw new InvalidOperationException("This should not happen.");
	}

	/// <summary>
	/// Safe to call repeatedly. An existing entry is returned, cast to PopulationEmpire, so a
	/// stored population of another type yields null. An affinity missing from the definitions
	/// database logs a warning and returns null with nothing added.
	/// </summary>
	public PopulationEmpire CreatePopulation(StaticString affinity)
	{
		PopulationEmpire populationEmpire = null;
		if (!this.populationsByAffinity.ContainsKey(affinity))
		{
			IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>(false);
			PopulationDefinition populationDefinition = null;
			if (database.TryGetValue(affinity, out populationDefinition))
			{
				populationEmpire = new PopulationEmpire(this.empire, populationDefinition);
				// The new population is stored before it is configured. It becomes major when the
				// faction's major population affinity matches.
				this.populationsByAffinity.Add(affinity, populationEmpire);
				populationEmpire.SetAsMajorPopulation(this.empire.Faction.MajorPopulationAffinity != null && (StaticString)this.empire.Faction.MajorPopulationAffinity.Affinity == populationEmpire.Affinity, this.empire.Faction);
				populationEmpire.RefreshAssimilation(this.empire);
				populationEmpire.CheckForCustomAffinity();
				// Luxury state is refreshed only for boostable populations on a MajorEmpire, and
				// only when the populations management service is available.
				if (populationEmpire.CanBeBoosted)
				{
					MajorEmpire majorEmpire = this.empire as MajorEmpire;
					IPopulationsManagementService populationsManagementService = Services.GetService<IPopulationsManagementService>();
					if (populationsManagementService != null && majorEmpire != null)
					{
						majorEmpire.RefreshLuxuryState(populationsManagementService.GetPopulationLuxury(affinity));
					}
				}
				// The new-population event is raised only for affinities that are not among the
				// faction's starting populations.
				if (!this.empire.Faction.IsOneOfStartingPopulation(affinity))
				{
					IEventService eventService = Services.GetService<IEventService>();
					global::Game.AssertNotNull(eventService);
					eventService.Notify(new EventNewPopulationInEmpire(this.empire, affinity));
				}
			}
			else
			{
				Diagnostics.LogWarning("The population based on the affinity '{0}' can not be created. The PopulationDefinitions.xml does not define a population linked to this affinity", affinity);
			}
		}
		else
		{
			populationEmpire = this.populationsByAffinity[affinity] as PopulationEmpire;
		}
		return populationEmpire;
	}

	/// <summary>
	/// A lazy iterator. The empire-level population is yielded first even when it is null, so
	/// callers must handle a null first element. Each star system's population follows, then its
	/// planets' populations. Planets are skipped entirely when their system lacks that affinity.
	/// </summary>
	public IEnumerable<Population> FindPopulationsByAffinity(StaticString affinity)
	{
		Population empirePopulation = this.GetPopulationByAffinity(affinity);
		yield return empirePopulation;
		for (int starSystemIndex = 0; starSystemIndex < this.starSystems.Count; starSystemIndex++)
		{
			ColonizedStarSystem starSystem = this.starSystems[starSystemIndex];
			Population starSystemPopulation = starSystem.GetPopulationByAffinity(affinity);
			if (starSystemPopulation == null)
			{
				continue;
			}
			yield return starSystemPopulation;
			for (int planetIndex = 0; planetIndex < starSystem.PlanetsColonized.Count; planetIndex++)
			{
				ColonizedPlanet planet = starSystem.PlanetsColonized[planetIndex];
				Population planetPopulation = planet.GetPopulationByAffinity(affinity);
				if (planetPopulation != null)
				{
					yield return planetPopulation;
				}
			}
		}
	}

	/// <summary>
	/// Removes the entry stored under the same affinity, then disposes the given population even if
	/// it was not in the dictionary.
	/// </summary>
	public void DestroyPopulation(Population populationEmpire)
	{
		if (this.populationsByAffinity.ContainsKey(populationEmpire.Affinity))
		{
			this.populationsByAffinity.Remove(populationEmpire.Affinity);
		}
		populationEmpire.Dispose();
	}

	/// <summary>
	/// Raised only when there are subscribers, and only the affinity is passed.
	/// </summary>
	public void NotifyPopulationCountChanged(StaticString affinity)
	{
		if (this.OnPopulationCountChanged != null)
		{
			this.OnPopulationCountChanged(affinity);
		}
	}

	/// <summary>
	/// Recomputes bonuses for every affinity with a count argument of 0. The called overload must
	/// not add to or remove from populationsByAffinity, or this enumeration throws.
	/// </summary>
	public void UpdatePopulationCollectionBonuses(bool silent = false)
	{
		foreach (KeyValuePair<StaticString, Population> pair in this.populationsByAffinity)
		{
			this.UpdatePopulationCollectionBonuses(pair.Key, 0, silent);
		}
	}
}
