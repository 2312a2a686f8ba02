/*
 * Validates and applies a set of empire orders: enrolling manpower, running queued faction-trait
 * commands, renaming planets and star systems, reorganizing a system's populations, setting the
 * default happiness status set, node discovery, planet depletion, spawn points and a spaceport
 * destination. Each order mostly comes as a pair: a bool preprocessor that checks the order
 * against live game state, and an iterator processor that makes the change and yields nothing.
 * Entities are looked up by GUID, through either the IGameEntityRepositoryService or
 * this.gameEntityRepository, and most processors repeat the lookups their preprocessor made.
 * Enroll is the one pair that shares state: its preprocessor computes costs and stores them on the
 * order, and its processor spends exactly those stored values, so it depends on the preprocessor
 * having filled them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Serialization;
using Cyrotor.Unity.Simulation;
using System.Linq;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, System.Collections.Generic.IEnumerable<SpaceRoots>, System.Collections.IEnumerable
{
	/// <summary>
	/// Rejects the order if manpower is full, nothing would be gained, or the influence cost can't
	/// be paid. On success it writes the influence cost, the growth cost for each system and the
	/// manpower gain onto the order for EnrollProcessor.
	/// </summary>
	private bool EnrollPreprocessor(OrderEnroll order)
	{
		float manpowerStock = this.empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
		float propertyValue = this.empire.GetPropertyValue(SimulationProperties.Empire.MaximumEmpireManpowerStock);
		// Reaching the maximum counts as full: a stock of 100 against a maximum of 100 is
		// rejected.
		if (manpowerStock >= propertyValue)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Manpower is already full", new object[]
			{
				this.empire,
				order.GetType()
			});
			return false;
		}
		float influenceChange = 0f;
		// A new dictionary is made on every call, so each order keeps its own map of system costs.
		Dictionary<GameEntityGUID, float> systemGrowthCosts = new Dictionary<GameEntityGUID, float>();
		// CalculateEnrollCosts fills influenceChange with the influence change, which is negative or zero,
		// and the dictionary with the system growth to take from each system; the return value is
		// the manpower gained.
		float enrolledManpower = this.CalculateEnrollCosts(ref influenceChange, ref systemGrowthCosts);
		// Zero is rejected along with negative values, so an enroll that would yield no manpower
		// never reaches the processor.
		if (enrolledManpower <= 0f)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Manpower gain = {2}", new object[]
			{
				this.empire,
				order.GetType(),
				enrolledManpower
			});
			return false;
		}
		// The influence change is negative or zero, so negating it gives the amount to check as a
		// positive figure, e.g. -15 becomes 15. It is passed by ref, so the failure log shows
		// whatever value the call leaves in it.
		float amount = -influenceChange;
		Game.AssertNotNull(this.departmentOfTheTreasury);
		if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(this.empire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, ref amount))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", new object[]
			{
				this.empire,
				order.GetType(),
				amount,
				DepartmentOfTheTreasury.Resources.EmpireEmpirePoint
			});
			return false;
		}
		// InfluenceCost keeps its negative sign. The processor negates it again, so it transfers
		// the same positive amount that was checked here.
		order.InfluenceCost = influenceChange;
		order.SystemGrowthCostByGUID = systemGrowthCosts;
		order.ManpowerGain = enrolledManpower;
		return true;
	}

	/// <summary>
	/// Spends the costs the preprocessor stored. It first takes each system's growth, then the
	/// influence, and only after the influence transfer succeeds does it add the manpower gain,
	/// capped at the maximum stock.
	/// </summary>
	private IEnumerator EnrollProcessor(OrderEnroll order)
	{
		Game.AssertNotNull((object)order.SystemGrowthCostByGUID);
		Game.Assert(this.gameEntityRepository != null && this.gameEntityRepository.IsAlive);
		// Each value is subtracted from that system's SystemGrowth. If a system can't be found,
		// yield break ends the whole processor: systems already handled keep their deduction, and
		// neither influence nor manpower is touched.
		foreach (KeyValuePair<GameEntityGUID, float> systemGrowthCost in order.SystemGrowthCostByGUID)
		{
			ColonizedStarSystem system;
			if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(systemGrowthCost.Key, out system))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve game entity #{2}", new object[]
				{
					this.empire,
					order.GetType(),
					systemGrowthCost.Key
				});
				yield break;
			}
			system.TryTransferResources(DepartmentOfTheTreasury.Resources.SystemGrowth, -systemGrowthCost.Value, true);
		}
		Game.AssertNotNull(this.departmentOfTheTreasury);
		// The amount passed is -InfluenceCost, the same positive amount the preprocessor checked
		// with IsTransferOfResourcePossible.
		if (!this.departmentOfTheTreasury.TryTransferResources(this.empire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, -order.InfluenceCost))
		{
			// On this branch no manpower is added, but the system growth taken above stays taken.
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", new object[]
			{
				this.empire,
				order.GetType(),
				-order.InfluenceCost,
				DepartmentOfTheTreasury.Resources.EmpireEmpirePoint
			});
		}
		else
		{
			float value = this.empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
			float propertyValue = this.empire.GetPropertyValue(SimulationProperties.Empire.MaximumEmpireManpowerStock);
			value += order.ManpowerGain;
			// The gain is capped at the maximum stock: a stock of 80 plus a gain of 30 against a
			// maximum of 100 gives 110, which is clamped to 100.
			value = Math.Min(value, propertyValue);
			this.empire.SetPropertyBaseValue(SimulationProperties.Empire.EmpireManpowerStock, value);
			this.empire.Refresh(false);
		}
		yield break;
	}

	/// <summary>
	/// Executes each queued faction-trait command through the game's server path, in list order,
	/// and then empties the queue.
	/// </summary>
	private IEnumerator ExecuteCommandsWaitingForHomeSystemProcessor(OrderExecuteCommandsWaitingForHomeSystem order)
	{
		Game.AssertNotNull((object)this.CommandsWaitingForHomeSystem);
		for (int i = 0; i < this.CommandsWaitingForHomeSystem.Count; i++)
		{
			this.Game.ServerExecuteFactionTraitCommand(this.empire, this.CommandsWaitingForHomeSystem[i], false, false);
		}
		// Because the list is cleared after the loop, a later order of this kind runs only
		// commands queued since then.
		this.CommandsWaitingForHomeSystem.Clear();
		yield break;
	}

	/// <summary>
	/// Accepts the order only when the GUID is valid and resolves to a Planet. The new name is not
	/// examined here.
	/// </summary>
	private bool RenamePlanetPreprocessor(OrderRenamePlanet order)
	{
		if (!order.PlanetGUID.IsValid)
		{
			Game.LogError("The planet GUID is not valid", new object[0]);
			return false;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (!service.TryGetValue(order.PlanetGUID, out gameEntity))
		{
			Game.LogError("The planet couldn't be fetched from the entity repository.", new object[0]);
			return false;
		}
		Planet planet = gameEntity as Planet;
		if (planet == null)
		{
			Game.LogError("The game entity is not a Planet.", new object[0]);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Repeats the lookup and the type check. A failure is logged as a warning and ends the
	/// processor, leaving the planet's name unchanged.
	/// </summary>
	private IEnumerator RenamePlanetProcessor(OrderRenamePlanet order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (!service.TryGetValue(order.PlanetGUID, out gameEntity))
		{
			Game.LogWarning("The planet couldn't be fetched from the entity repository.", new object[0]);
			yield break;
		}
		Planet planet = gameEntity as Planet;
		if (planet == null)
		{
			Game.LogWarning("The game entity is not a Planet.", new object[0]);
			yield break;
		}
		// Only UserDefinedName is set; no refresh follows.
		planet.UserDefinedName = order.PlanetName;
		yield break;
	}

	private bool RenameStarSystemPreprocessor(OrderRenameStarSystem order)
	{
		if (!order.SystemGUID.IsValid)
		{
			Game.LogError("The system GUID is not valid", new object[0]);
			return false;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (!service.TryGetValue(order.SystemGUID, out gameEntity))
		{
			Game.LogError("The star system node couldn't be fetched from the entity repository.", new object[0]);
			return false;
		}
		StarSystemNode starSystemNode = gameEntity as StarSystemNode;
		// A SpecialNode is rejected even though it is a StarSystemNode, so only ordinary system
		// nodes can be renamed.
		if (starSystemNode == null || starSystemNode is SpecialNode)
		{
			Game.LogError("The game entity is not a StarSystemNode.", new object[0]);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Applies the same rules as the preprocessor, SpecialNode exclusion included, before assigning
	/// the name.
	/// </summary>
	private IEnumerator RenameStarSystemProcessor(OrderRenameStarSystem order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (!service.TryGetValue(order.SystemGUID, out gameEntity))
		{
			Game.LogWarning("The star system couldn't be fetched from the entity repository.", new object[0]);
			yield break;
		}
		StarSystemNode starSystemNode = gameEntity as StarSystemNode;
		if (starSystemNode == null || starSystemNode is SpecialNode)
		{
			Game.LogWarning("The game entity is not a StarSystemNode.", new object[0]);
			yield break;
		}
		starSystemNode.Name = order.SystemName;
		yield break;
	}

	/// <summary>
	/// Checks that the system belongs to this empire, that descriptors are present, that each
	/// descriptor names a colonized planet of this system, and that the counts add up to the
	/// current population. For example, a system with 5 populations accepts descriptors of 3 and 2
	/// but rejects 3 and 3.
	/// </summary>
	private bool ReorganizePopulationsOnSystemPreprocessor(OrderReorganizePopulationsOnSystem order)
	{
		if (!order.StarSystemGUID.IsValid)
		{
			Game.LogError("Preprocessor failed because the provided GUID is not valid.", new object[0]);
			return false;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(service);
		IGameEntity gameEntity = null;
		if (!service.TryGetValue(order.StarSystemGUID, out gameEntity))
		{
			Game.LogWarning("Preprocessor failed because the star system could not be retrieved from the repository.", new object[0]);
			return false;
		}
		ColonizedStarSystem colonizedStarSystem = gameEntity as ColonizedStarSystem;
		if (colonizedStarSystem == null)
		{
			Game.LogError("Preprocessor failed because the star system is not of type ColonizedStarSystem.", new object[0]);
			return false;
		}
		if (colonizedStarSystem.Empire != this.Empire)
		{
			Game.LogWarning("Preprocessor failed because the star system #{0} does not belong to this empire.", new object[]
			{
				colonizedStarSystem.GUID
			});
			return false;
		}
		if (order.PopulationDescriptors == null || order.PopulationDescriptors.Count == 0)
		{
			Game.LogWarning("Preprocessor failed because the order does not provide population descriptors.", new object[0]);
			return false;
		}
		int newPopulationCount = 0;
		// Descriptors for the same planet are allowed, since only their counts are summed.
		// Affinity names are not validated here.
		for (int i = 0; i < order.PopulationDescriptors.Count; i++)
		{
			if (colonizedStarSystem.GetColonizedPlanet(order.PopulationDescriptors[i].PlanetGUID) == null)
			{
				Game.LogWarning("Preprocessor failed because planet #{0} is not colonized or not present in the system #{1}.", new object[]
				{
					order.PopulationDescriptors[i].PlanetGUID,
					colonizedStarSystem.GUID
				});
				return false;
			}
			newPopulationCount += order.PopulationDescriptors[i].Count;
		}
		// The order may only redistribute the existing total; it can never create or remove
		// populations.
		if (newPopulationCount != colonizedStarSystem.PopulationCount)
		{
			Game.LogWarning("Preprocessor failed because the number of new population ({0}) is different from the number of current populations ({1}).", new object[]
			{
				newPopulationCount,
				colonizedStarSystem.PopulationCount
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Rebuilds every colonized planet's populations from the descriptors. Traitors are collected
	/// by affinity, every population is destroyed, and then populations are added per descriptor
	/// with their affinity's traitors attached. Ownership and the total count are not checked again
	/// here.
	/// </summary>
	private IEnumerator ReorganizePopulationsOnSystemProcessor(OrderReorganizePopulationsOnSystem order)
	{
		if (!order.StarSystemGUID.IsValid)
		{
			Game.LogError("Processor failed because the provided GUID is not valid.", new object[0]);
			yield break;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(service);
		IGameEntity gameEntity = null;
		if (!service.TryGetValue(order.StarSystemGUID, out gameEntity))
		{
			Game.LogError("Processor failed because the star system could not be retrieved from the repository.", new object[0]);
			yield break;
		}
		ColonizedStarSystem colonizedStarSystem = gameEntity as ColonizedStarSystem;
		if (colonizedStarSystem == null)
		{
			Game.LogError("Processor failed because the star system #{0} is not of type ColonizedStarSystem.", new object[]
			{
				order.StarSystemGUID
			});
			yield break;
		}
		// Traitors are grouped by affinity across all planets, not by planet, so after the rebuild
		// they follow their affinity to whichever planet receives it.
		Dictionary<StaticString, List<TraitorPopulation>> dictionary = new Dictionary<StaticString, List<TraitorPopulation>>();
		for (int i = 0; i < colonizedStarSystem.PlanetsColonized.Count; i++)
		{
			ColonizedPlanet planet = colonizedStarSystem.PlanetsColonized[i];
			foreach (KeyValuePair<StaticString, Population> populationByAffinity in planet.PopulationsByAffinity)
			{
				if (!dictionary.ContainsKey(populationByAffinity.Key))
				{
					dictionary[populationByAffinity.Key] = new List<TraitorPopulation>();
				}
				// int.MaxValue asks for every traitor of the affinity. Lists are shared across
				// planets, so one affinity's traitors from several planets end up in one list.
				planet.RemoveTraitors(populationByAffinity.Key, int.MaxValue, dictionary[populationByAffinity.Key]);
			}
			// Traitors are taken out before the populations are destroyed, which keeps them in the
			// dictionary for re-adding.
			planet.DestroyAllPopulations();
			planet.Refresh(true);
		}
		for (int j = 0; j < order.PopulationDescriptors.Count; j++)
		{
			ColonizedPlanet colonizedPlanet = colonizedStarSystem.GetColonizedPlanet(order.PopulationDescriptors[j].PlanetGUID);
			// A planet that isn't found is logged and skipped. Since every population was already
			// destroyed above, that descriptor's count is simply not placed anywhere.
			if (colonizedPlanet == null)
			{
				Game.LogError("Processord failed because planet #{0} is not part of the system #{1}", new object[]
				{
					order.PopulationDescriptors[j].PlanetGUID,
					colonizedStarSystem.GUID
				});
			}
			else
			{
				colonizedPlanet.AddPopulation(order.PopulationDescriptors[j].AffinityName, order.PopulationDescriptors[j].Count);
				List<TraitorPopulation> collection;
				// Each descriptor with a given affinity receives the same collected list. Traitors
				// whose affinity no descriptor names are not re-added, and affinities with no
				// collected traitors get none.
				if (dictionary.TryGetValue(order.PopulationDescriptors[j].AffinityName, out collection))
				{
					colonizedPlanet.AddTraitors(order.PopulationDescriptors[j].AffinityName, collection, false);
				}
			}
		}
		// The system is refreshed once, after all planets have been rebuilt.
		colonizedStarSystem.Refresh(false);
		yield break;
	}

	/// <summary>
	/// Only major empires are accepted, and the requested definition name must exist in the
	/// happiness status set database.
	/// </summary>
	private bool SetDefaultHappinessStatusSetDefinitionPreprocessor(OrderSetDefaultHappinessStatusSetDefinition order)
	{
		if (!(this.Empire is MajorEmpire))
		{
			Game.LogWarning("Preprocessor failed because the empire is not a major empire.", new object[0]);
			return false;
		}
		// The database lookup can return null, which is treated as a rejection instead of an
		// error.
		IDatabase<HappinessStatusSetDefinition> database = Databases.GetDatabase<HappinessStatusSetDefinition>(false);
		if (database == null)
		{
			Game.LogWarning("Preprocessor failed because the happiness status set database is not available.", new object[0]);
			return false;
		}
		HappinessStatusSetDefinition happinessStatusSetDefinition;
		if (!database.TryGetValue(order.HappinessStatusSetDefinitionName, out happinessStatusSetDefinition))
		{
			Game.LogWarning("Preprocessor failed because the happiness status set definition {0} is not in the database.", new object[]
			{
				order.HappinessStatusSetDefinitionName
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Hands the name and the OverrideCurrentStatus flag to the major empire, logging an error if
	/// it reports failure.
	/// </summary>
	private IEnumerator SetDefaultHappinessStatusSetDefinitionProcessor(OrderSetDefaultHappinessStatusSetDefinition order)
	{
		MajorEmpire majorEmpire = this.Empire as MajorEmpire;
		if (majorEmpire == null)
		{
			Game.LogError("Processor failed because the empire is not a major empire.", new object[0]);
			yield break;
		}
		if (!majorEmpire.SetDefaultHappinessStatusSet(order.HappinessStatusSetDefinitionName, order.OverrideCurrentStatus))
		{
			Game.LogError("Processor failed to set the happiness status set definition {0}.", new object[]
			{
				order.HappinessStatusSetDefinitionName
			});
			yield break;
		}
		yield break;
	}

	/// <summary>
	/// Requires a valid GUID resolving to a GameNode whose discovery status collection holds the
	/// empire index. With 4 entries, only indices 0 to 3 pass.
	/// </summary>
	private bool SetGameNodeDiscoveryStatusPreprocessor(OrderSetGameNodeDiscoveryStatus order)
	{
		if (!order.NodeGUID.IsValid)
		{
			Game.LogWarning("The game node GUID is not valid", new object[0]);
			return false;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (!service.TryGetValue(order.NodeGUID, out gameEntity))
		{
			Game.LogWarning("The game node couldn't be fetched from the entity repository.", new object[0]);
			return false;
		}
		GameNode gameNode = gameEntity as GameNode;
		if (gameNode == null)
		{
			Game.LogWarning("The game entity is not a GameNode.", new object[0]);
			return false;
		}
		// Count() comes from Linq, so this works for whatever collection type DiscoveryStatuses
		// is.
		if (gameNode.DiscoveryStatuses == null || order.EmpireIndex < 0 || order.EmpireIndex >= gameNode.DiscoveryStatuses.Count())
		{
			Game.LogWarning("The empire index {0} is out of range.", new object[]
			{
				order.EmpireIndex
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Repeats every preprocessor check before writing, so an index gone out of range is logged
	/// rather than thrown.
	/// </summary>
	private IEnumerator SetGameNodeDiscoveryStatusProcessor(OrderSetGameNodeDiscoveryStatus order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (!service.TryGetValue(order.NodeGUID, out gameEntity))
		{
			Game.LogError("The game node couldn't be fetched from the entity repository.", new object[0]);
			yield break;
		}
		GameNode gameNode = gameEntity as GameNode;
		if (gameNode == null)
		{
			Game.LogError("The game entity is not a GameNode.", new object[0]);
			yield break;
		}
		if (gameNode.DiscoveryStatuses == null || order.EmpireIndex < 0 || order.EmpireIndex >= gameNode.DiscoveryStatuses.Count())
		{
			Game.LogError("The empire index {0} is out of range.", new object[]
			{
				order.EmpireIndex
			});
			yield break;
		}
		// Only the entry for order.EmpireIndex changes; the other empires' statuses stay as they
		// were.
		gameNode.DiscoveryStatuses[order.EmpireIndex] = order.Discovered;
		yield break;
	}

	/// <summary>
	/// Only checks that the GUID resolves to a Planet; the stock value is not range-checked.
	/// </summary>
	private bool SetPlanetDepletionPreprocessor(OrderSetPlanetDepletion order)
	{
		Planet planet;
		if (!this.gameEntityRepository.Target.TryGetValue<Planet>(order.PlanetGUID, out planet))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.PlanetGUID
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Writes the same depletion stock to the planet, its colonized planet and its ghost colonized
	/// planet, refreshing each one. Companions that are null are skipped, so a planet that isn't
	/// colonized updates only itself.
	/// </summary>
	private IEnumerator SetPlanetDepletionProcessor(OrderSetPlanetDepletion order)
	{
		Planet planet;
		if (!this.gameEntityRepository.Target.TryGetValue<Planet>(order.PlanetGUID, out planet))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.PlanetGUID
			});
			yield break;
		}
		planet.SetPropertyBaseValue(SimulationProperties.Planet.PlanetDepletionPoints, order.Stock);
		planet.Refresh(true);
		ColonizedPlanet colonizedPlanet = planet.ColonizedPlanet;
		if (colonizedPlanet != null)
		{
			colonizedPlanet.SetPropertyBaseValue(SimulationProperties.Planet.PlanetDepletionPoints, order.Stock);
			colonizedPlanet.Refresh(true);
		}
		colonizedPlanet = planet.GhostColonizedPlanet;
		if (colonizedPlanet != null)
		{
			colonizedPlanet.SetPropertyBaseValue(SimulationProperties.Planet.PlanetDepletionPoints, order.Stock);
			colonizedPlanet.Refresh(true);
		}
		yield break;
	}

	/// <summary>
	/// The source system must resolve through GetStarSystem and allow spawning elsewhere. A
	/// SpawnPointGUID of Zero means "clear" and skips the target checks; any other GUID must
	/// resolve to a system that passes CanBeAShipSpawnPoint(null).
	/// </summary>
	private bool SetPopulationsSpawnPointPreprocessor(OrderSetPopulationsSpawnPoint order)
	{
		ColonizedStarSystem starSystem = this.GetStarSystem(order.SystemGUID, false);
		if (starSystem == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity#{2}", new object[]
			{
				this.Empire,
				order.GetType(),
				order.SystemGUID
			});
			return false;
		}
		if (!starSystem.CanSpawnShipsElsewhere)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot spawn ships elsewhere", new object[]
			{
				this.Empire,
				order.GetType(),
				starSystem
			});
			return false;
		}
		// Zero is the sentinel for resetting the spawn point, so it is never looked up.
		if (order.SpawnPointGUID != GameEntityGUID.Zero)
		{
			ColonizedStarSystem starSystem2 = this.GetStarSystem(order.SpawnPointGUID, false);
			if (starSystem2 == null)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity#{2}", new object[]
				{
					this.Empire,
					order.GetType(),
					order.SpawnPointGUID
				});
				return false;
			}
			if (!starSystem2.CanBeAShipSpawnPoint(null))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be used to spawn ships", new object[]
				{
					this.Empire,
					order.GetType(),
					starSystem2
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Reapplies the lookups but not the CanSpawnShipsElsewhere or CanBeAShipSpawnPoint checks. A
	/// Zero GUID clears the spawn point by passing null.
	/// </summary>
	private IEnumerator SetPopulationsSpawnPointProcessor(OrderSetPopulationsSpawnPoint order)
	{
		ColonizedStarSystem starSystem = this.GetStarSystem(order.SystemGUID, false);
		if (starSystem == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity#{2}", new object[]
			{
				this.Empire,
				order.GetType(),
				order.SystemGUID
			});
			yield break;
		}
		if (order.SpawnPointGUID != GameEntityGUID.Zero)
		{
			ColonizedStarSystem newSpawnPoint = this.GetStarSystem(order.SpawnPointGUID, false);
			if (newSpawnPoint == null)
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity#{2}", new object[]
				{
					this.Empire,
					order.GetType(),
					order.SpawnPointGUID
				});
				yield break;
			}
			starSystem.SetPopulationsSpawnPoint(newSpawnPoint);
		}
		else
		{
			starSystem.SetPopulationsSpawnPoint(null);
		}
		yield break;
	}

	/// <summary>
	/// Same checks as the population spawn point preprocessor, applied to the ships spawn point.
	/// </summary>
	private bool SetShipsSpawnPointPreprocessor(OrderSetShipsSpawnPoint order)
	{
		ColonizedStarSystem starSystem = this.GetStarSystem(order.SystemGUID, false);
		if (starSystem == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity#{2}", new object[]
			{
				this.Empire,
				order.GetType(),
				order.SystemGUID
			});
			return false;
		}
		if (!starSystem.CanSpawnShipsElsewhere)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot spawn ships elsewhere", new object[]
			{
				this.Empire,
				order.GetType(),
				starSystem
			});
			return false;
		}
		if (order.SpawnPointGUID != GameEntityGUID.Zero)
		{
			ColonizedStarSystem starSystem2 = this.GetStarSystem(order.SpawnPointGUID, false);
			if (starSystem2 == null)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity#{2}", new object[]
				{
					this.Empire,
					order.GetType(),
					order.SpawnPointGUID
				});
				return false;
			}
			if (!starSystem2.CanBeAShipSpawnPoint(null))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be used to spawn ships", new object[]
				{
					this.Empire,
					order.GetType(),
					starSystem2
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Mirrors the population processor but calls SetShipsSpawnPoint; a Zero GUID passes null to
	/// clear it.
	/// </summary>
	private IEnumerator SetShipsSpawnPointProcessor(OrderSetShipsSpawnPoint order)
	{
		ColonizedStarSystem starSystem = this.GetStarSystem(order.SystemGUID, false);
		if (starSystem == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity#{2}", new object[]
			{
				this.Empire,
				order.GetType(),
				order.SystemGUID
			});
			yield break;
		}
		if (order.SpawnPointGUID != GameEntityGUID.Zero)
		{
			ColonizedStarSystem newSpawnPoint = this.GetStarSystem(order.SpawnPointGUID, false);
			if (newSpawnPoint == null)
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity#{2}", new object[]
				{
					this.Empire,
					order.GetType(),
					order.SpawnPointGUID
				});
				yield break;
			}
			starSystem.SetShipsSpawnPoint(newSpawnPoint);
		}
		else
		{
			starSystem.SetShipsSpawnPoint(null);
		}
		yield break;
	}

	/// <summary>
	/// Requires a valid spaceport system GUID that resolves to a ColonizedStarSystem with a
	/// non-null Spaceport. A destination of Zero is accepted without lookup; any other destination
	/// must resolve to a ColonizedStarSystem. Which empire owns either system is not checked.
	/// </summary>
	private bool SetSpaceportDestinationPreprocessor(OrderSetSpaceportDestination order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (!order.SpaceportStarSystemGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: SpaceportStarSystemGUID GUID is invalid", new object[]
			{
				this.Empire,
				order.GetType()
			});
			return false;
		}
		ColonizedStarSystem colonizedStarSystem;
		if (!service.TryGetValue<ColonizedStarSystem>(order.SpaceportStarSystemGUID, out colonizedStarSystem))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: SpaceportStarSystem '{2}' cannot be found", new object[]
			{
				this.Empire,
				order.GetType(),
				order.SpaceportStarSystemGUID
			});
			return false;
		}
		if (colonizedStarSystem.Spaceport == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: StarSystem '{2}' has no spaceport", new object[]
			{
				this.Empire,
				order.GetType(),
				order.SpaceportStarSystemGUID
			});
			return false;
		}
		ColonizedStarSystem colonizedStarSystem2;
		// Short-circuit evaluation skips the repository lookup entirely when the destination is
		// Zero.
		if (order.DestinationStarSystemGUID != GameEntityGUID.Zero && !service.TryGetValue<ColonizedStarSystem>(order.DestinationStarSystemGUID, out colonizedStarSystem2))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: DestinationStarSystem '{2}' cannot be found", new object[]
			{
				this.Empire,
				order.GetType(),
				order.DestinationStarSystemGUID
			});
			return false;
		}
		return true;
	}
}
