/*
 * Client-side order processors that apply a validated encounter report to the game, settle each
 * encounter group's play status against the other groups before the encounter starts, and apply a
 * response to a contextual diplomatic exchange. The report processor follows a fixed sequence: it
 * pushes battle results and medals onto ships, marks the encounter validated and pays rewards. It
 * then creates the fleets named in the order and, group by group, settles destroyed, captured and
 * surviving ships and heroes. Last, it marks the contenders, fires the battle events and records
 * how the war-points trend moved. Each processor is a coroutine that never yields a value; it
 * leaves with yield break when a service, GUID or encounter lookup fails or a cost can't be paid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	/// <summary>
	/// The three early exits happen before anything is changed, so an unknown or invalid encounter
	/// leaves the game state untouched.
	/// </summary>
	private IEnumerator ReportValidatedEncounterProcessor(OrderReportValidatedEncounter order)
	{
		IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
		if (service == null)
		{
			yield break;
		}
		if (!order.EncounterGUID.IsValid)
		{
			yield break;
		}
		Encounter encounter = null;
		if (!service.TryGetValue(order.EncounterGUID, out encounter))
		{
			yield break;
		}
		// A failure while applying a ship's battle simulation is logged and skipped, so one bad
		// ship does not stop its medals, the other ships or the rest of the report.
		for (int groupIndex = 0; groupIndex < encounter.Groups.Length; groupIndex++)
		{
			EncounterGroup encounterGroup = encounter.Groups[groupIndex];
			foreach (EncounterShip encounterShip in encounterGroup.GetEncounterShips())
			{
				try
				{
					encounterShip.ApplySimulationChanges(encounterShip.Ship);
				}
				catch (Exception ex)
				{
					global::Game.LogError("Error when applying simulation changes on {0} of encounter#{1}", encounterShip.Name, encounter.GUID);
					global::Game.LogException(ex);
				}
				encounterShip.ApplyMedals(encounterShip.Ship.ShipDesign);
			}
		}
		encounter.SetState(EncounterState.ReportValidated);
		encounter.ReplayTimeLimit = 0.0;
		IEnumerable<IEncounterEmpireRewardHolder> empireRewardHolders = encounter.GetEmpireRewardHolders();
		foreach (IEncounterEmpireRewardHolder rewardHolder in empireRewardHolders)
		{
			rewardHolder.ClientApplyRewards(encounter);
		}
		// shipsToDestroy and destroyedShipsByGarrison are filled during one group's pass and
		// cleared at its end. newFleetsByGroupIndex keeps the fleets created from the order, keyed
		// by the group index that owns them.
		List<Ship> shipsToDestroy = new List<Ship>();
		Dictionary<GameEntityGUID, int> destroyedShipsByGarrison = new Dictionary<GameEntityGUID, int>();
		Dictionary<int, List<Fleet>> newFleetsByGroupIndex = new Dictionary<int, List<Fleet>>();
		// An entry is skipped without notice when its group index is out of range or its leader
		// has no empire or defense agency. Several entries for the same group add to one list, and
		// every fleet is created at the encounter orbit's node position.
		if (order.FleetsToCreate != null)
		{
			for (int fleetToCreateIndex = 0; fleetToCreateIndex < order.FleetsToCreate.Count; fleetToCreateIndex++)
			{
				OrderReportValidatedEncounter.GroupFleetsGUID groupFleetsGUID = order.FleetsToCreate[fleetToCreateIndex];
				if (groupFleetsGUID.GroupIndex < 0 || groupFleetsGUID.GroupIndex >= encounter.Groups.Length)
				{
					continue;
				}
				EncounterGroup fleetsGroup = encounter.Groups[groupFleetsGUID.GroupIndex];
				Empire empire = fleetsGroup.Leader.Empire;
				if (empire == null)
				{
					continue;
				}
				DepartmentOfDefense fleetsGroupDefense = empire.GetAgency<DepartmentOfDefense>();
				if (fleetsGroupDefense == null)
				{
					continue;
				}
				List<Fleet> groupFleets = null;
				if (!newFleetsByGroupIndex.TryGetValue(groupFleetsGUID.GroupIndex, out groupFleets))
				{
					groupFleets = new List<Fleet>(groupFleetsGUID.FleetGUIDs.Count);
					newFleetsByGroupIndex.Add(groupFleetsGUID.GroupIndex, groupFleets);
				}
				for (int i = 0; i < groupFleetsGUID.FleetGUIDs.Count; i++)
				{
					Fleet newFleet = fleetsGroupDefense.CreateFleet(groupFleetsGUID.FleetGUIDs[i], encounter.Orbit.NodePosition, false, null, false);
					groupFleets.Add(newFleet);
				}
			}
		}
		IEventService gameEventService = Services.GetService<IEventService>();
		global::Game.AssertNotNull(gameEventService);
		// For non-hero ships, destroyed ones are queued for destruction and capturable deactivated
		// ones move to a fleet of the enemy group. All other statuses take their post-battle
		// health and refresh level and experience.
		for (int groupIndex = 0; groupIndex < encounter.Groups.Length; groupIndex++)
		{
			EncounterGroup currentGroup = encounter.Groups[groupIndex];
			DepartmentOfDefense currentGroupDefense = currentGroup.Leader.Empire.GetAgency<DepartmentOfDefense>();
			EncounterContender opponentLeader = currentGroup.GetOpponentLeader();
			EncounterGroup enemyGroup = encounter.GetEnemyGroup(currentGroup.Index);
			// Play selection is validated only for non-simple encounters that have an opponent
			// leader.
			if (currentGroupDefense != null && opponentLeader != null && !encounter.IsSimpleEncounter)
			{
				currentGroupDefense.ValidatePlaySelectionAgainstEmpire(currentGroup.PlayDefinition.Name, opponentLeader.Empire.Index);
			}
			bool hasCapturedShips = false;
			foreach (EncounterShip encounterShip in currentGroup.GetNonHeroEncounterShips())
			{
				if (encounterShip.Status == EncounterEntityStatus.Destroyed)
				{
					if (encounterShip.Ship == null || encounterShip.Empire == null)
					{
						continue;
					}
					shipsToDestroy.Add(encounterShip.Ship);
					// Counting destroyed ships per garrison lets the destroy loop below recognise
					// each garrison's last ship.
					if (!destroyedShipsByGarrison.ContainsKey(encounterShip.Ship.Garrison.GUID))
					{
						destroyedShipsByGarrison.Add(encounterShip.Ship.Garrison.GUID, 0);
					}
					destroyedShipsByGarrison[encounterShip.Ship.Garrison.GUID]++;
				}
				else if (encounterShip.Status == EncounterEntityStatus.Deactivated)
				{
					if (encounterShip.Ship == null || !encounterShip.Ship.CanBeCapturedAfterEncounter)
					{
						continue;
					}
					if (enemyGroup != null)
					{
						List<Fleet> enemyGroupFleets;
						// The ship can only go to a fleet created from this order for the enemy
						// group. When that group got none, a warning is logged and the ship stays
						// in its garrison.
						Fleet fleetForShip = ((!newFleetsByGroupIndex.TryGetValue(enemyGroup.Index, out enemyGroupFleets)) ? null : GetFleetForShip(enemyGroupFleets, encounterShip.Ship));
						if (fleetForShip == null)
						{
							Encounter.LogWarning("There is no fleet to put captured ships");
							continue;
						}
						// The old garrison is read before RemoveShip, so that a fleet emptied by
						// the capture can be reported to its owner's defense agency through
						// OnFleetEmptied.
						Fleet fleet = encounterShip.Ship.Garrison as Fleet;
						encounterShip.Ship.Garrison.RemoveShip(encounterShip.Ship, true, false);
						if (fleet != null && fleet.IsEmpty)
						{
							DepartmentOfDefense emptiedFleetDefense = fleet.Empire.GetAgency<DepartmentOfDefense>();
							if (emptiedFleetDefense != null)
							{
								emptiedFleetDefense.OnFleetEmptied(fleet);
							}
						}
						fleetForShip.AddShip(encounterShip.Ship, false);
						// A positive ActionPointStock on the captured ship is moved out of its
						// stock location through the captor's treasury, using the negated amount.
						float propertyValue = encounterShip.Ship.GetPropertyValue((StaticString)"ActionPointStock");
						if (propertyValue > 0f)
						{
							DepartmentOfTheTreasury captorTreasury = fleetForShip.Empire.GetAgency<DepartmentOfTheTreasury>();
							if (captorTreasury != null)
							{
								captorTreasury.TryTransferResources(encounterShip.Ship.StockLocationSimulationObject, DepartmentOfTheTreasury.Resources.ActionPoint, 0f - propertyValue);
							}
						}
						hasCapturedShips = true;
					}
				}
				else
				{
					// The health the ship kept through the battle is its health after it.
					encounterShip.Ship.SetPropertyBaseValue(SimulationProperties.Ship.Health, encounterShip.GetPropertyValue(SimulationProperties.Ship.Health));
					encounterShip.Ship.UpdateLevel();
					encounterShip.SetPropertyBaseValue(SimulationProperties.Ship.Experience, encounterShip.Ship.Experience);
					encounterShip.SetPropertyBaseValue(SimulationProperties.Ship.NextLevelRequestedExperience, encounterShip.Ship.NextLevelRequestedExperience);
					encounterShip.Refresh(false);
				}
			}
			if (hasCapturedShips)
			{
				gameEventService.Notify(new EventShipsCaptured(enemyGroup.Leader.Empire, currentGroup.Leader.Empire));
			}
			// Each ship decrements its garrison's count before the check, so only the garrison's
			// last destroyed ship is passed false as the final argument. For example, two ships of
			// one fleet leave counts 1 and then 0, giving true and then false. The kill is
			// credited to the opponent leader's empire index.
			for (int j = 0; j < shipsToDestroy.Count; j++)
			{
				Ship ship = shipsToDestroy[j];
				destroyedShipsByGarrison[ship.Garrison.GUID]--;
				DepartmentOfDefense destroyedShipDefense = ship.Empire.GetAgency<DepartmentOfDefense>();
				bool lastShipOfGarrison = destroyedShipsByGarrison[ship.Garrison.GUID] == 0;
				destroyedShipDefense.DestroyShip(ship, true, true, true, opponentLeader.Empire.Index, !lastShipOfGarrison);
			}
			shipsToDestroy.Clear();
			destroyedShipsByGarrison.Clear();
			// A resurrected hero is injured and stripped of its role when its garrison has no
			// healthy regular ships left. Every other hero only refreshes its level and
			// experience.
			foreach (EncounterShip heroEncounterShip in currentGroup.GetHeroEncounterShips())
			{
				if (heroEncounterShip.Status == EncounterEntityStatus.Resurrected && heroEncounterShip.Ship.Garrison != null && heroEncounterShip.Ship.Garrison.ContainsNoHealthyRegularShips)
				{
					HeroShip heroShip = heroEncounterShip.Ship as HeroShip;
					global::Game.AssertNotNull(heroShip);
					heroShip.Hero.SetRole(null, false);
					heroShip.Hero.Injure();
				}
				else
				{
					heroEncounterShip.Ship.UpdateLevel();
					heroEncounterShip.SetPropertyBaseValue(SimulationProperties.Ship.Experience, heroEncounterShip.Ship.Experience);
					heroEncounterShip.SetPropertyBaseValue(SimulationProperties.Ship.NextLevelRequestedExperience, heroEncounterShip.Ship.NextLevelRequestedExperience);
					heroEncounterShip.Refresh(false);
				}
			}
		}
		IEnumerable<EncounterContender> enumerable = encounter.GetContenders();
		foreach (EncounterContender reportedContender in enumerable)
		{
			reportedContender.SetState(EncounterContenderState.ReportValidated);
		}
		encounter.Orbit.OnEncounterReported(base.Game.Turn);
		encounter.ReplayEmpire = null;
		IDiplomaticWarRepositoryService warRepository = Services.GetService<IDiplomaticWarRepositoryService>();
		global::Game.AssertNotNull(warRepository);
		WarInstance warInstance = null;
		// The saliency starts as the negated attacker war-points trend and gets the trend after
		// the battle events added to it. It therefore ends as the change across those events: a
		// trend of 3 before and 5 after stores 2. It stays unused when the first attacker and
		// defender empires are not at war.
		float warExhaustDescentSaliency = 0f;
		if (warRepository.TryGetWarInstanceOpposingEmpires(encounter.GetFirstGroupByRole(EncounterGroupRole.Attacker).Leader.Empire, encounter.GetFirstGroupByRole(EncounterGroupRole.Defender).Leader.Empire, out warInstance))
		{
			warExhaustDescentSaliency -= warInstance.GetWarPointsTrend(WarGroup.Role.Attacker);
		}
		foreach (EncounterContender reportedContender in enumerable)
		{
			global::Game.AssertNotNull(reportedContender.Group);
			// A positive victory level raises a won event, a negative one a lost event, and zero
			// raises neither.
			int victoryLevel = reportedContender.Group.VictoryLevel;
			if (victoryLevel > 0)
			{
				gameEventService.Notify(new EventBattleWon(reportedContender.Empire, encounter));
			}
			else if (victoryLevel < 0)
			{
				gameEventService.Notify(new EventBattleLost(reportedContender.Empire, encounter));
			}
		}
		foreach (AttackSystemPirateDiplomaticAction pirateMark in AttackSystemPirateDiplomaticAction.GetActiveMarks())
		{
			pirateMark.ClientCountEncounter(encounter);
		}
		foreach (EncounterContender contender in enumerable)
		{
			EventBattleEnded gameEvent = new EventBattleEnded(contender.Empire, encounter);
			gameEventService.Notify(gameEvent);
		}
		if (warInstance != null)
		{
			warExhaustDescentSaliency += warInstance.GetWarPointsTrend(WarGroup.Role.Attacker);
			encounter.SetWarExhaustTrendDifference(warExhaustDescentSaliency);
		}
	}

	/// <summary>
	/// Returns the first fleet of the list, or null when the list is empty.
	/// </summary>
	private Fleet GetFleetForShip(List<Fleet> fleets, Ship ship)
	{
		if (fleets.Count > 0)
		{
			return fleets[0];
		}
		return null;
	}

	private IEnumerator ResolveEncounterPlayStatusesProcessor(OrderResolveEncounterPlayStatuses order)
	{
		IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
		if (service == null)
		{
			yield break;
		}
		if (!order.EncounterGUID.IsValid)
		{
			yield break;
		}
		Encounter encounter = null;
		if (!service.TryGetValue(order.EncounterGUID, out encounter))
		{
			yield break;
		}
		// Spectator and Undefined groups and groups without a play definition are neither resolved
		// nor counted as opponents.
		for (int i = 0; i < encounter.Groups.Length; i++)
		{
			if (encounter.Groups[i].Role == EncounterGroupRole.Spectator || encounter.Groups[i].Role == EncounterGroupRole.Undefined || encounter.Groups[i].PlayDefinition == null)
			{
				continue;
			}
			// Status starts at Counter and drops to the lowest tag resolved against any other
			// eligible group. The flotilla counts sum those groups' flotillas, split into regular
			// and reinforcement ones, with effective counts only covering flotillas that hold
			// ships. For example, one opponent with two regular flotillas, one of them empty,
			// gives theoretical 2 and effective 1.
			EncounterPlayStatusTags playStatusTags = EncounterPlayStatusTags.Counter;
			int theoreticalCount = 0;
			int reinforcementTheoreticalCount = 0;
			int effectiveCount = 0;
			int reinforcementEffectiveCount = 0;
			for (int j = 0; j < encounter.Groups.Length; j++)
			{
				if (i == j || encounter.Groups[j].Role == EncounterGroupRole.Spectator || encounter.Groups[j].Role == EncounterGroupRole.Undefined || encounter.Groups[j].PlayDefinition == null)
				{
					continue;
				}
				EncounterPlayStatusTags opponentStatusTags = encounter.Groups[i].PlayDefinition.ResolveStatusTags(encounter.Groups[j].PlayDefinition);
				if (opponentStatusTags < playStatusTags)
				{
					playStatusTags = opponentStatusTags;
				}
				for (int k = 0; k < encounter.Groups[j].Flotillas.Length; k++)
				{
					if (!encounter.Groups[j].Flotillas[k].Reinforcement)
					{
						theoreticalCount++;
						if (encounter.Groups[j].Flotillas[k].Ships.Length > 0)
						{
							effectiveCount++;
						}
					}
					else
					{
						reinforcementTheoreticalCount++;
						if (encounter.Groups[j].Flotillas[k].Ships.Length > 0)
						{
							reinforcementEffectiveCount++;
						}
					}
				}
			}
			encounter.Groups[i].SetOpponentFlotillasCount(theoreticalCount, effectiveCount, reinforcementTheoreticalCount, reinforcementEffectiveCount);
			encounter.Groups[i].SetPlayStatus(playStatusTags);
			encounter.Groups[i].SetIsReady(true);
		}
		// Reached once every eligible group is marked ready, including when no group is eligible.
		encounter.OnEncounterIsReadyToStart();
	}

	/// <summary>
	/// The choice and mood override are stored on the exchange even when Validate is false. Only
	/// validation charges the active empire and submits the response.
	/// </summary>
	private IEnumerator RespondToContextualDiplomaticExchangeProcessor(OrderRespondToContextualDiplomaticExchange order)
	{
		IContextualDiplomacyService service = Services.GetService<IContextualDiplomacyService>();
		global::Game.AssertNotNull(service);
		ContextualDiplomaticExchange exchangeByGUID = service.GetExchangeByGUID(order.GUID);
		exchangeByGUID.SelectedChoiceName = order.ChoiceName;
		exchangeByGUID.MoodMessageOverride = order.MoodMessageOverride;
		if (order.Validate)
		{
			Empire empire = (exchangeByGUID.FirstEmpireIsActive ? exchangeByGUID.FirstEmpire : exchangeByGUID.SecondEmpire);
			DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
			global::Game.AssertNotNull(agency);
			// Costs are withdrawn one by one from the active empire. On the first cost it can't
			// afford, the processor logs and stops before RespondToExchange, and the earlier
			// entries have already been transferred by then.
			int costIndex = 0;
			while (costIndex < order.Costs.Length)
			{
				StaticString resourceName = order.Costs[costIndex].ResourceName;
				float stock = order.Costs[costIndex].Stock;
				if (!agency.TryTransferResources(empire, resourceName, 0f - stock))
				{
					Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}.", base.GetType(), order.GetType(), stock, resourceName);
					yield break;
				}
				costIndex++;
			}
			service.RespondToExchange(order.GUID, order.ChoiceName);
		}
	}
}
