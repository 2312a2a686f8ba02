using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Gui;
using Newtonsoft.Json;
using UnityEngine;
using Session = Cyrotor.Unity.Session.Session;
using System.Net.Mime;
using System.Xml.Serialization;
public partial class GameClient : GameInterface, IGameClient
{
	private IEnumerator ApplySimplifiedEncounterProcessor(OrderApplySimplifiedEncounter order)
	{
		IEncounterRepositoryService repositoryService = Services.GetService<IEncounterRepositoryService>();
		if (repositoryService == null)
		{
			yield break;
		}
		if (!order.EncounterGUID.IsValid)
		{
			yield break;
		}
		Encounter encounter = null;
		if (!repositoryService.TryGetValue(order.EncounterGUID, out encounter))
		{
			yield break;
		}
		EncounterGroup attackerGroup = encounter.GetGroupsByRole(EncounterGroupRole.Attacker).First<EncounterGroup>();
		EncounterGroup defenderGroup = encounter.GetGroupsByRole(EncounterGroupRole.Defender).First<EncounterGroup>();
		Empire empire = attackerGroup.Leader.Empire;
		Empire empire2 = defenderGroup.Leader.Empire;
		Fleet fleet = null;
		Fleet item = null;
		DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
		if (agency != null)
		{
			if (order.AttackerFleetGUIDToWelcomeCapturedShips.IsValid)
			{
				// The capture fleet is created at the battle's node only when the order supplies a
				// valid GUID for it.
				fleet = agency.CreateFleet(order.AttackerFleetGUIDToWelcomeCapturedShips, encounter.Orbit.NodePosition, false, null, false);
			}
		}
		DepartmentOfDefense agency2 = empire2.GetAgency<DepartmentOfDefense>();
		if (agency2 != null)
		{
			if (order.DefenderFleetGUIDToWelcomeCapturedShips.IsValid)
			{
				item = agency2.CreateFleet(order.DefenderFleetGUIDToWelcomeCapturedShips, encounter.Orbit.NodePosition, false, null, false);
			}
		}
		List<Ship> survivingAttackerShips = null;
		List<Ship> survivingDefenderShips = null;
		List<Ship> damagedAttackerShips = null;
		List<Ship> damagedDefenderShips = null;
		List<Ship> destroyedAttackerShips = null;
		List<Ship> destroyedDefenderShips = null;
		float num = 0f;
		float num2 = 0f;
		float[] array = new float[encounter.Groups.Length];
		float[] array2 = new float[encounter.Groups.Length];
		float num3 = 0f;
		float num4 = 0f;
		int i;
		for (i = 0; i < encounter.Groups.Length; i++)
		{
			EncounterGroup encounterGroup = encounter.Groups[i];

			if (encounterGroup.Role != EncounterGroupRole.Attacker)
			{
				if (encounterGroup.Role != EncounterGroupRole.Defender)
				{
					continue;
				}
			}
			// The first pass totals the initial power of attacker and defender groups only, and is
			// used as the denominator below.
			List<Ship> initialSetupShips = encounterGroup.GetInitialSetupShips();
			for (int j = 0; j < initialSetupShips.Count; j++)
			{
				Ship ship = initialSetupShips[j];
				num += ship.GetPropertyValue(SimulationProperties.Ship.RelativeMilitaryPower);
			}
		}
		int k;
		for (k = 0; k < encounter.Groups.Length; k++)
		{
			EncounterGroup encounterGroup2 = encounter.Groups[k];
			if (encounterGroup2.Role != EncounterGroupRole.Attacker)
			{
				if (encounterGroup2.Role != EncounterGroupRole.Defender)
				{
					continue;
				}
			}
			// Shares are computed only when the total is positive. When the total is zero, every
			// share stays 0, so a zero-power battle compares zero against zero.
			float num5 = num;
			if (num5 > 0f)
			{
				List<Ship> initialSetupShips2 = encounterGroup2.GetInitialSetupShips();
				for (int l = 0; l < initialSetupShips2.Count; l++)
				{
					Ship ship2 = initialSetupShips2[l];
					array[k] += ship2.GetPropertyValue(SimulationProperties.Ship.RelativeMilitaryPower);
				}
				array[k] /= num5;
			}
			if (encounterGroup2.Role == EncounterGroupRole.Attacker)
			{
				// Experience earned from destroyed attacker ships goes into num4, which is later
				// handed to the defending survivors. Attacker crews reduced to zero are captured
				// into the defender's new fleet (item).
				ApplyDamage(encounter, order.AttackerDamagePerShip, empire2, out num4, out survivingAttackerShips, out damagedAttackerShips, out destroyedAttackerShips);
				ApplyManpowerDamage(survivingAttackerShips, order.AttackerManpowerDamagePerShip, item);
			}
			else
			{
				// Experience from destroyed defender ships goes into num3, for the attackers.
				// Defender crews reduced to zero are captured into the attacker's new fleet.
				ApplyDamage(encounter, order.DefenderDamagePerShip, empire, out num3, out survivingDefenderShips, out damagedDefenderShips, out destroyedDefenderShips);
				ApplyManpowerDamage(survivingDefenderShips, order.DefenderManpowerDamagePerShip, fleet);
			}
		}
		IPiratesManagementService service = Services.GetService<IPiratesManagementService>();
		Game.AssertNotNull(service);
		// The pirates service is notified after damage and destruction have been applied, but
		// before experience and outcome status are set.
		service.NotifySimplifiedEncounterApplied(encounter, damagedAttackerShips, destroyedAttackerShips, damagedDefenderShips, destroyedDefenderShips);
		int m;
		for (m = 0; m < encounter.Groups.Length; m++)
		{
			EncounterGroup encounterGroup3 = encounter.Groups[m];
			if (encounterGroup3.Role != EncounterGroupRole.Attacker)
			{
				if (encounterGroup3.Role != EncounterGroupRole.Defender)
				{
					continue;
				}
			}
			float num6;
			List<Ship> list;
			if (encounterGroup3.Role == EncounterGroupRole.Attacker)
			{
				// Each side receives the experience the opposing side lost, not its own.
				num6 = num3;
				list = survivingAttackerShips;
			}
			else
			{
				num6 = num4;
				list = survivingDefenderShips;
			}
			ApplyExperience(list, num6);
			for (int n = 0; n < list.Count; n++)
			{
				Ship ship3 = list[n];
				float propertyValue = ship3.GetPropertyValue(SimulationProperties.Ship.RelativeMilitaryPower);
				array2[m] += propertyValue;
				num2 += propertyValue;
				// Retreating survivors left with no movement get spent movement set to one below
				// maximum, leaving a single point to move away.
				if (encounterGroup3.Leader.EncounterMode == EncounterMode.Retreat && ship3.GetPropertyValue(SimulationProperties.Ship.Movement) <= float.Epsilon)
				{
					ship3.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, ship3.GetPropertyValue(SimulationProperties.Ship.MaximumMovement) - 1f);
				}
			}
		}
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		int num7;
		for (num7 = 0; num7 < encounter.Groups.Length; num7++)
		{
			EncounterGroup encounterGroup4 = encounter.Groups[num7];
			if (encounterGroup4.Role != EncounterGroupRole.Attacker)
			{
				if (encounterGroup4.Role != EncounterGroupRole.Defender)
				{
					continue;
				}
			}
			if (num2 > 0f)
			{
				array2[num7] /= num2;
			}
			// Outcome is the change in this group's share of the combined power of all attacker
			// and defender groups. Example: 0.6 before and 0.7 after gives +0.1, a minor victory.
			// If 0.6 falls to 0.5, the result is -0.1, a minor defeat.
			float num8 = array2[num7] - array[num7];
			SimulationDescriptor descriptor = null;
			if (encounterGroup4.Leader.EncounterMode == EncounterMode.Retreat)
			{
				// A retreating group gets the retreat status whatever its power change.
				database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusRetreatDescriptorName, out descriptor);
			}
			else if (array2[num7] <= 0f)
			{
				if (UnityEngine.Mathf.Approximately(num8, 0f))
				{
					database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusCarnageDescriptorName, out descriptor);
				}
				else
				{
					database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusDecisiveDefeatDescriptorName, out descriptor);
				}
			}
			else if (UnityEngine.Mathf.Abs(num8) < 0.05)
			{
				database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusDrawDescriptorName, out descriptor);
			}
			else if (num8 > 0f)
			{
				if (0.05 <= num8 && num8 < 0.2)
				{
					database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusMinorVictoryDescriptorName, out descriptor);
				}
				else
				{
					database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusMajorVictoryDescriptorName, out descriptor);
				}
				// The battle-won resource reward is granted only in the positive-delta branches,
				// so draws and retreats never earn it.
				encounterGroup4.AddReward(new EncounterEmpireReward_Resource(encounterGroup4.EncounterEntityGUID, "EmpireBattleWon", 1f));
			}
			else if (-0.2 <= num8 && num8 < -0.05)
			{
				database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusMinorDefeatDescriptorName, out descriptor);
			}
			else
			{
				database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusMajorDefeatDescriptorName, out descriptor);
			}
			if (descriptor != null)
			{
				encounterGroup4.AddDescriptor(descriptor, false);
			}
			encounterGroup4.Refresh(false);
		}
		yield break;
	}


	private void ApplyManpowerDamage(List<Ship> shipsList, Dictionary<GameEntityGUID, float> manpowerDamagePerShip, Fleet destinationFleet)
	{
		// No capture fleet was created for this side, so crew damage is skipped entirely, not just
		// the capture.
		if (destinationFleet == null)
		{
			return;
		}
		for (int i = 0; i < shipsList.Count; i++)
		{
			Ship ship = shipsList[i];
			float num;
			if (manpowerDamagePerShip.TryGetValue(ship.GUID, out num))
			{
				float num2 = ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
				num2 -= num;
				ship.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, num2);
				ship.Refresh(true);
				// A ship is captured only when its crew stock reaches zero or below and the ship
				// allows capture. It moves from its old garrison into the destination fleet.
				if (num2 <= 0f && ship.CanBeCapturedAfterEncounter)
				{
					Fleet fleet = ship.Garrison as Fleet;
					ship.Garrison.RemoveShip(ship, true, false);
					// A source fleet left without ships is reported to its owner's defense agency.
					if (fleet != null && fleet.IsEmpty)
					{
						DepartmentOfDefense agency = fleet.Empire.GetAgency<DepartmentOfDefense>();
						if (agency != null)
						{
							agency.OnFleetEmptied(fleet);
						}
					}
					destinationFleet.AddShip(ship, false);
					// Any action points the captured ship still holds are removed by transferring
					// their negative amount.
					float propertyValue = ship.GetPropertyValue("ActionPointStock");
					if (propertyValue > 0f)
					{
						DepartmentOfTheTreasury agency2 = destinationFleet.Empire.GetAgency<DepartmentOfTheTreasury>();
						if (agency2 != null)
						{
							agency2.TryTransferResources(ship.StockLocationSimulationObject, DepartmentOfTheTreasury.Resources.ActionPoint, -propertyValue);
						}
					}
				}
			}
		}
		destinationFleet.Refresh(false);
	}

	private void ApplyDamage(Encounter encounter, Dictionary<GameEntityGUID, float> damagePerShip, Empire otherEmpire, out float experienceReward, out List<Ship> survivingShips, out List<Ship> damagedShips, out List<Ship> destroyedShips)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		DepartmentOfDefense departmentOfDefense = null;
		experienceReward = 0f;
		survivingShips = new List<Ship>();
		damagedShips = new List<Ship>();
		destroyedShips = new List<Ship>();
		Dictionary<GameEntityGUID, int> dictionary = new Dictionary<GameEntityGUID, int>();
		List<HeroShip> list = new List<HeroShip>();
		foreach (KeyValuePair<GameEntityGUID, float> keyValuePair in damagePerShip)
		{
			Ship ship;
			if (!service.TryGetValue<Ship>(keyValuePair.Key, out ship))
			{
				Diagnostics.LogError("Cannot find Ship #{0}", new object[]
				{
					keyValuePair.Key
				});
			}
			else
			{
				float num = keyValuePair.Value;
				float num2 = ship.Health;
				// Damage within float tolerance of the remaining health still counts as lethal.
				if (num >= num2 || Mathf.Approximately(num, num2))
				{
					HeroShip heroShip = ship as HeroShip;
					experienceReward += ship.GetPropertyValue(SimulationProperties.Ship.ExperienceReward);
					if (heroShip == null)
					{
						Game.AssertNotNull(destroyedShips);
						destroyedShips.Add(ship);
						// Counts the doomed ships in each garrison so the destroy loop below can
						// tell which removal empties it.
						if (!dictionary.ContainsKey(ship.Garrison.GUID))
						{
							dictionary.Add(ship.Garrison.GUID, 0);
						}
						dictionary[ship.Garrison.GUID]++;
					}
					else
					{
						list.Add(heroShip);
						// Hero ships are never destroyed. They are left at 1 health, and their
						// hero is unassigned and injured after the loop.
						num = num2 - 1f;
						this.ApplyDamage(heroShip, num, num2);
					}
				}
				else
				{
					this.ApplyDamage(ship, num, num2);
					survivingShips.Add(ship);
					if (num > 0f)
					{
						damagedShips.Add(ship);
					}
				}
			}
		}
		for (int i = 0; i < list.Count; i++)
		{
			HeroShip heroShip2 = list[i];
			heroShip2.Hero.SetRole(null, false);
			heroShip2.Hero.Injure();
		}
		for (int j = 0; j < destroyedShips.Count; j++)
		{
			Ship ship2 = destroyedShips[j];
			// The last ship removed from a garrison (count reaches 0) passes false as the final
			// argument; every earlier removal passes true.
			dictionary[ship2.Garrison.GUID]--;
			if (departmentOfDefense == null)
			{
				// The agency is taken from the first destroyed ship's empire. All ships in this
				// damage table are assumed to belong to that one empire.
				departmentOfDefense = ship2.Empire.GetAgency<DepartmentOfDefense>();
			}
			bool flag = dictionary[ship2.Garrison.GUID] == 0;
			departmentOfDefense.DestroyShip(ship2, true, true, true, otherEmpire.Index, !flag);
		}
	}

	private void ApplyExperience(List<Ship> ships, float experience)
	{
		if (experience > 0f && ships.Count > 0)
		{
			// Experience is split evenly among the survivors. Nothing is given if none survive or
			// there is no experience.
			experience /= ships.Count;
			for (int i = 0; i < ships.Count; i++)
			{
				Ship ship = ships[i];
				float propertyValue = ship.GetPropertyValue(SimulationProperties.Ship.Experience);
				ship.SetPropertyBaseValue(SimulationProperties.Ship.Experience, propertyValue + experience);
				ship.UpdateLevel();
			}
		}
	}

	private void ApplyDamage(Ship ship, float damage, float health)
	{
		// Health is applied as a ratio of maximum health, scaled onto every section and module.
		// Example: 100 of 400 health left sets a 200-max section to 50.
		float num = (health - damage) / ship.MaximumHealth;
		for (int i = 0; i < ship.Sections.Length; i++)
		{
			ShipSection shipSection = ship.Sections[i];
			float propertyValue = shipSection.GetPropertyValue(SimulationProperties.ShipSection.MaximumHealth);
			shipSection.SetPropertyBaseValue(SimulationProperties.ShipModule.Health, num * propertyValue);
			for (int j = 0; j < shipSection.Modules.Count; j++)
			{
				Module module = shipSection.Modules[j];
				module.SetPropertyBaseValue(SimulationProperties.ShipModule.Health, num * module.GetPropertyValue(SimulationProperties.ShipModule.MaximumHealth));
			}
		}
		ship.Refresh(false);
	}
}
