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
		for (int num = 0; num < encounter.Groups.Length; num++)
		{
			EncounterGroup encounterGroup = encounter.Groups[num];
			foreach (EncounterShip item in encounterGroup.GetEncounterShips())
			{
				try
				{
					// A failure applying one ship's changes is logged and the loop goes on, so the
					// rest of the report is still applied. Medals are still granted for that ship.
					item.ApplySimulationChanges(item.Ship);
				}
				catch (Exception ex)
				{
					global::Game.LogError("Error when applying simulation changes on {0} of encounter#{1}", item.Name, encounter.GUID);
					global::Game.LogException(ex);
				}
				item.ApplyMedals(item.Ship.ShipDesign);
			}
		}
		// The state is set before rewards and fleet changes, and the replay time limit is cleared.
		encounter.SetState(EncounterState.ReportValidated);
		encounter.ReplayTimeLimit = 0.0;
		IEnumerable<IEncounterEmpireRewardHolder> empireRewardHolders = encounter.GetEmpireRewardHolders();
		foreach (IEncounterEmpireRewardHolder item2 in empireRewardHolders)
		{
			item2.ClientApplyRewards(encounter);
		}
		// Ships are collected for destruction first and destroyed only after the group's loop.
		// Destroying while enumerating would change the garrisons being walked.
		List<Ship> list = new List<Ship>();
		// Number of destroyed ships per garrison GUID, used to detect the last loss in each
		// garrison.
		Dictionary<GameEntityGUID, int> dictionary = new Dictionary<GameEntityGUID, int>();
		// New fleets per group index, built from the order so captured ships have a destination.
		Dictionary<int, List<Fleet>> dictionary2 = new Dictionary<int, List<Fleet>>();
		if (order.FleetsToCreate != null)
		{
			for (int num2 = 0; num2 < order.FleetsToCreate.Count; num2++)
			{
				OrderReportValidatedEncounter.GroupFleetsGUID groupFleetsGUID = order.FleetsToCreate[num2];
				// Group indices outside the encounter's groups are skipped rather than failing the
				// whole order.
				if (groupFleetsGUID.GroupIndex < 0 || groupFleetsGUID.GroupIndex >= encounter.Groups.Length)
				{
					continue;
				}
				EncounterGroup encounterGroup2 = encounter.Groups[groupFleetsGUID.GroupIndex];
				Empire empire = encounterGroup2.Leader.Empire;
				if (empire == null)
				{
					continue;
				}
				DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
				if (agency == null)
				{
					continue;
				}
				List<Fleet> value = null;
				if (!dictionary2.TryGetValue(groupFleetsGUID.GroupIndex, out value))
				{
					value = new List<Fleet>(groupFleetsGUID.FleetGUIDs.Count);
					dictionary2.Add(groupFleetsGUID.GroupIndex, value);
				}
				for (int i = 0; i < groupFleetsGUID.FleetGUIDs.Count; i++)
				{
					Fleet item3 = agency.CreateFleet(groupFleetsGUID.FleetGUIDs[i], encounter.Orbit.NodePosition, false, null, false);
					value.Add(item3);
				}
			}
		}
		IEventService service2 = Services.GetService<IEventService>();
		global::Game.AssertNotNull(service2);
		for (int num3 = 0; num3 < encounter.Groups.Length; num3++)
		{
			EncounterGroup encounterGroup3 = encounter.Groups[num3];
			DepartmentOfDefense agency2 = encounterGroup3.Leader.Empire.GetAgency<DepartmentOfDefense>();
			EncounterContender opponentLeader = encounterGroup3.GetOpponentLeader();
			EncounterGroup enemyGroup = encounter.GetEnemyGroup(encounterGroup3.Index);
			// Simple encounters do not validate the play selection.
			if (agency2 != null && opponentLeader != null && !encounter.IsSimpleEncounter)
			{
				agency2.ValidatePlaySelectionAgainstEmpire(encounterGroup3.PlayDefinition.Name, opponentLeader.Empire.Index);
			}
			bool flag = false;
			foreach (EncounterShip item4 in encounterGroup3.GetNonHeroEncounterShips())
			{
				if (item4.Status == EncounterEntityStatus.Destroyed)
				{
					if (item4.Ship == null || item4.Empire == null)
					{
						continue;
					}
					list.Add(item4.Ship);
					if (!dictionary.ContainsKey(item4.Ship.Garrison.GUID))
					{
						dictionary.Add(item4.Ship.Garrison.GUID, 0);
					}
					dictionary[item4.Ship.Garrison.GUID]++;
				}
				else if (item4.Status == EncounterEntityStatus.Deactivated)
				{
					if (item4.Ship == null || !item4.Ship.CanBeCapturedAfterEncounter)
					{
						continue;
					}
					if (enemyGroup != null)
					{
						List<Fleet> value2;
						Fleet fleetForShip = ((!dictionary2.TryGetValue(enemyGroup.Index, out value2)) ? null : GetFleetForShip(value2, item4.Ship));
						if (fleetForShip == null)
						{
							// Captured ships are only moved into fleets the order asked to create
							// for the enemy group; without one the ship stays in its current
							// garrison.
							Encounter.LogWarning("There is no fleet to put captured ships");
							continue;
						}
						Fleet fleet = item4.Ship.Garrison as Fleet;
						// The ship is removed before it is added to the capturing fleet, so it
						// never sits in two garrisons at once.
						item4.Ship.Garrison.RemoveShip(item4.Ship, true, false);
						// A fleet emptied by the capture is reported to its own empire's defense
						// agency, not to the captor's.
						if (fleet != null && fleet.IsEmpty)
						{
							DepartmentOfDefense agency3 = fleet.Empire.GetAgency<DepartmentOfDefense>();
							if (agency3 != null)
							{
								agency3.OnFleetEmptied(fleet);
							}
						}
						fleetForShip.AddShip(item4.Ship, false);
						// Action points the captured ship carries are taken back out of the ship's
						// stock by the new owner's treasury. A negative amount is transferred, so
						// a stock of 3 moves -3.
						float propertyValue = item4.Ship.GetPropertyValue((StaticString)"ActionPointStock");
						if (propertyValue > 0f)
						{
							DepartmentOfTheTreasury agency4 = fleetForShip.Empire.GetAgency<DepartmentOfTheTreasury>();
							if (agency4 != null)
							{
								agency4.TryTransferResources(item4.Ship.StockLocationSimulationObject, DepartmentOfTheTreasury.Resources.ActionPoint, 0f - propertyValue);
							}
						}
						flag = true;
					}
				}
				else
				{
					// The health the ship kept through the battle is its health after it.
					item4.Ship.SetPropertyBaseValue(SimulationProperties.Ship.Health, item4.GetPropertyValue(SimulationProperties.Ship.Health));
					item4.Ship.UpdateLevel();
					item4.SetPropertyBaseValue(SimulationProperties.Ship.Experience, item4.Ship.Experience);
					item4.SetPropertyBaseValue(SimulationProperties.Ship.NextLevelRequestedExperience, item4.Ship.NextLevelRequestedExperience);
					item4.Refresh(false);
				}
			}
			if (flag)
			{
				service2.Notify(new EventShipsCaptured(enemyGroup.Leader.Empire, encounterGroup3.Leader.Empire));
			}
			for (int j = 0; j < list.Count; j++)
			{
				Ship ship = list[j];
				// The per-garrison count tells DestroyShip whether this is the last destroyed ship
				// of its garrison. Example: two lost ships from one fleet count 2; the first call
				// sees 1 and passes true, the second sees 0 and passes false.
				dictionary[ship.Garrison.GUID]--;
				DepartmentOfDefense agency5 = ship.Empire.GetAgency<DepartmentOfDefense>();
				bool lastShipOfGarrison = dictionary[ship.Garrison.GUID] == 0;
				// The kill is credited to the opponent leader's empire of the group that lost the
				// ship.
				agency5.DestroyShip(ship, true, true, true, opponentLeader.Empire.Index, !lastShipOfGarrison);
			}
			// The destroyed list and garrison counts are per group, so both are cleared before the
			// next group is processed.
			list.Clear();
			dictionary.Clear();
			foreach (EncounterShip item5 in encounterGroup3.GetHeroEncounterShips())
			{
				// A resurrected hero whose garrison has no healthy regular ship left is unassigned
				// from its role and injured. In every other case the hero keeps its role and gains
				// its level and experience.
				if (item5.Status == EncounterEntityStatus.Resurrected && item5.Ship.Garrison != null && item5.Ship.Garrison.ContainsNoHealthyRegularShips)
				{
					HeroShip heroShip = item5.Ship as HeroShip;
					global::Game.AssertNotNull(heroShip);
					heroShip.Hero.SetRole(null, false);
					heroShip.Hero.Injure();
				}
				else
				{
					item5.Ship.UpdateLevel();
					item5.SetPropertyBaseValue(SimulationProperties.Ship.Experience, item5.Ship.Experience);
					item5.SetPropertyBaseValue(SimulationProperties.Ship.NextLevelRequestedExperience, item5.Ship.NextLevelRequestedExperience);
					item5.Refresh(false);
				}
			}
		}
		IEnumerable<EncounterContender> enumerable = encounter.GetContenders();
		foreach (EncounterContender item6 in enumerable)
		{
			item6.SetState(EncounterContenderState.ReportValidated);
		}
		encounter.Orbit.OnEncounterReported(base.Game.Turn);
		encounter.ReplayEmpire = null;
		IDiplomaticWarRepositoryService service3 = Services.GetService<IDiplomaticWarRepositoryService>();
		global::Game.AssertNotNull(service3);
		WarInstance warInstance = null;
		float warExhaustDescentSaliency = 0f;
		// The attacker war-points trend is sampled before the battle events fire and again after
		// them. The difference is stored as the war exhaust trend change. Example: a trend of 2
		// before and 5 after stores 3.
		if (service3.TryGetWarInstanceOpposingEmpires(encounter.GetFirstGroupByRole(EncounterGroupRole.Attacker).Leader.Empire, encounter.GetFirstGroupByRole(EncounterGroupRole.Defender).Leader.Empire, out warInstance))
		{
			warExhaustDescentSaliency -= warInstance.GetWarPointsTrend(WarGroup.Role.Attacker);
		}
		foreach (EncounterContender item7 in enumerable)
		{
			global::Game.AssertNotNull(item7.Group);
			// A positive victory level counts as a win and a negative one as a loss. Zero raises
			// neither event, but every contender still gets BattleEnded.
			int num4 = item7.Group.VictoryLevel;
			if (num4 > 0)
			{
				service2.Notify(new EventBattleWon(item7.Empire, encounter));
			}
			else if (num4 < 0)
			{
				service2.Notify(new EventBattleLost(item7.Empire, encounter));
			}
		}
		foreach (AttackSystemPirateDiplomaticAction pirateMark in AttackSystemPirateDiplomaticAction.GetActiveMarks())
		{
			pirateMark.ClientCountEncounter(encounter);
		}
		foreach (EncounterContender contender in enumerable)
		{
			EventBattleEnded gameEvent = new EventBattleEnded(contender.Empire, encounter);
			service2.Notify(gameEvent);
		}
		if (warInstance != null)
		{
			warExhaustDescentSaliency += warInstance.GetWarPointsTrend(WarGroup.Role.Attacker);
			encounter.SetWarExhaustTrendDifference(warExhaustDescentSaliency);
		}
	}

	private Fleet GetFleetForShip(List<Fleet> fleets, Ship ship)
	{
		if (fleets.Count > 0)
		{
			return fleets[0];
		}
		return null;
	}

	/// <summary>
	/// Each active group gets the lowest status tag it resolves against every other active group.
	/// It also gets counts of the opposing main and reinforcement flotillas, total and non-empty.
	/// Spectator, undefined and play-less groups are skipped on both sides.
	/// </summary>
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
		for (int i = 0; i < encounter.Groups.Length; i++)
		{
			if (encounter.Groups[i].Role == EncounterGroupRole.Spectator || encounter.Groups[i].Role == EncounterGroupRole.Undefined || encounter.Groups[i].PlayDefinition == null)
			{
				continue;
			}
			// Counter is the starting value and acts as the ceiling. Any lower tag from an
			// opponent replaces it.
			EncounterPlayStatusTags encounterPlayStatusTags = EncounterPlayStatusTags.Counter;
			int num = 0;
			int num2 = 0;
			int num3 = 0;
			int num4 = 0;
			for (int j = 0; j < encounter.Groups.Length; j++)
			{
				if (i == j || encounter.Groups[j].Role == EncounterGroupRole.Spectator || encounter.Groups[j].Role == EncounterGroupRole.Undefined || encounter.Groups[j].PlayDefinition == null)
				{
					continue;
				}
				EncounterPlayStatusTags encounterPlayStatusTags2 = encounter.Groups[i].PlayDefinition.ResolveStatusTags(encounter.Groups[j].PlayDefinition);
				if (encounterPlayStatusTags2 < encounterPlayStatusTags)
				{
					encounterPlayStatusTags = encounterPlayStatusTags2;
				}
				for (int k = 0; k < encounter.Groups[j].Flotillas.Length; k++)
				{
					if (!encounter.Groups[j].Flotillas[k].Reinforcement)
					{
						num++;
						if (encounter.Groups[j].Flotillas[k].Ships.Length > 0)
						{
							num3++;
						}
					}
					else
					{
						num2++;
						if (encounter.Groups[j].Flotillas[k].Ships.Length > 0)
						{
							num4++;
						}
					}
				}
			}
			encounter.Groups[i].SetOpponentFlotillasCount(num, num3, num2, num4);
			encounter.Groups[i].SetPlayStatus(encounterPlayStatusTags);
			encounter.Groups[i].SetIsReady(true);
		}
		// This is called once all eligible groups have been marked ready.
		encounter.OnEncounterIsReadyToStart();
	}

	private IEnumerator RespondToContextualDiplomaticExchangeProcessor(OrderRespondToContextualDiplomaticExchange order)
	{
		IContextualDiplomacyService service = Services.GetService<IContextualDiplomacyService>();
		global::Game.AssertNotNull(service);
		ContextualDiplomaticExchange exchangeByGUID = service.GetExchangeByGUID(order.GUID);
		// The choice and mood override are recorded even when the order does not validate the
		// response.
		exchangeByGUID.SelectedChoiceName = order.ChoiceName;
		exchangeByGUID.MoodMessageOverride = order.MoodMessageOverride;
		if (order.Validate)
		{
			// The active empire of the exchange pays the costs.
			Empire empire = (exchangeByGUID.FirstEmpireIsActive ? exchangeByGUID.FirstEmpire : exchangeByGUID.SecondEmpire);
			DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
			global::Game.AssertNotNull(agency);
			int num = 0;
			while (num < order.Costs.Length)
			{
				StaticString resourceName = order.Costs[num].ResourceName;
				float stock = order.Costs[num].Stock;
				// The costs are paid in order, and the first unaffordable one stops the response.
				// Costs already transferred before it are not returned, and the exchange is not
				// answered.
				if (!agency.TryTransferResources(empire, resourceName, 0f - stock))
				{
					Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}.", base.GetType(), order.GetType(), stock, resourceName);
					yield break;
				}
				num++;
			}
			service.RespondToExchange(order.GUID, order.ChoiceName);
		}
	}
}
