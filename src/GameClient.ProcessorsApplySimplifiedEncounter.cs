/*
 * Resolves an encounter without a tactical battle by applying per-ship hull and crew damage
 * carried by an order, then grading how each side fared. The coroutine finds the encounter and,
 * when the order gives valid GUIDs, creates a capture fleet for each side. It then measures every
 * attacker and defender group's share of military power, applies hull damage (ApplyDamage) and
 * then crew damage (ApplyManpowerDamage), and notifies the pirates service. Next it splits the
 * earned experience among survivors and compares final power shares with initial ones to attach an
 * end-of-battle descriptor. The helpers share no fields; their results come back through out
 * parameters and lists.
 */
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
	/// <summary>
	/// All work happens in the first step, and the coroutine ends with yield break. A missing
	/// repository service, an invalid encounter GUID or an unknown encounter ends it before
	/// anything changes.
	/// </summary>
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
		// First() throws on an empty sequence, so the encounter must hold at least one attacker
		// group and one defender group. Only the first group of each role supplies the empire used
		// for capture fleets and as the opposing empire.
		EncounterGroup attackerGroup = encounter.GetGroupsByRole(EncounterGroupRole.Attacker).First<EncounterGroup>();
		EncounterGroup defenderGroup = encounter.GetGroupsByRole(EncounterGroupRole.Defender).First<EncounterGroup>();
		Empire attackerEmpire = attackerGroup.Leader.Empire;
		Empire defenderEmpire = defenderGroup.Leader.Empire;
		// A capture fleet stays null unless the order carries a valid GUID. A null fleet makes
		// ApplyManpowerDamage return at once, so the other side's ships then take no crew damage
		// at all.
		Fleet attackerCaptureFleet = null;
		Fleet defenderCaptureFleet = null;
		DepartmentOfDefense attackerDefense = attackerEmpire.GetAgency<DepartmentOfDefense>();
		if (attackerDefense != null)
		{
			if (order.AttackerFleetGUIDToWelcomeCapturedShips.IsValid)
			{
				attackerCaptureFleet = attackerDefense.CreateFleet(order.AttackerFleetGUIDToWelcomeCapturedShips, encounter.Orbit.NodePosition, false, null, false);
			}
		}
		DepartmentOfDefense defenderDefense = defenderEmpire.GetAgency<DepartmentOfDefense>();
		if (defenderDefense != null)
		{
			if (order.DefenderFleetGUIDToWelcomeCapturedShips.IsValid)
			{
				defenderCaptureFleet = defenderDefense.CreateFleet(order.DefenderFleetGUIDToWelcomeCapturedShips, encounter.Orbit.NodePosition, false, null, false);
			}
		}
		List<Ship> survivingAttackerShips = null;
		List<Ship> survivingDefenderShips = null;
		List<Ship> damagedAttackerShips = null;
		List<Ship> damagedDefenderShips = null;
		List<Ship> destroyedAttackerShips = null;
		List<Ship> destroyedDefenderShips = null;
		// Power shares are indexed by a group's position in encounter.Groups. Slots for groups
		// that are neither attacker nor defender stay 0.
		float totalInitialPower = 0f;
		float totalFinalPower = 0f;
		float[] initialPowerShares = new float[encounter.Groups.Length];
		float[] finalPowerShares = new float[encounter.Groups.Length];
		float attackerExperienceGain = 0f;
		float defenderExperienceGain = 0f;
		int i;
		// The first pass sums RelativeMilitaryPower over the initial setup ships of every attacker
		// and defender group. The second pass needs this total to normalise each group's share.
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
			List<Ship> initialSetupShips = encounterGroup.GetInitialSetupShips();
			for (int j = 0; j < initialSetupShips.Count; j++)
			{
				Ship ship = initialSetupShips[j];
				totalInitialPower += ship.GetPropertyValue(SimulationProperties.Ship.RelativeMilitaryPower);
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
			// Example: attacker ships worth 30 and defender ships worth 70 give initial shares of
			// 0.3 and 0.7. If the total is 0, every share stays 0.
			float powerTotal = totalInitialPower;
			if (powerTotal > 0f)
			{
				List<Ship> initialSetupShips2 = encounterGroup2.GetInitialSetupShips();
				for (int l = 0; l < initialSetupShips2.Count; l++)
				{
					Ship ship2 = initialSetupShips2[l];
					initialPowerShares[k] += ship2.GetPropertyValue(SimulationProperties.Ship.RelativeMilitaryPower);
				}
				initialPowerShares[k] /= powerTotal;
			}
			if (encounterGroup2.Role == EncounterGroupRole.Attacker)
			{
				// Experience earned from destroyed attacker ships goes into defenderExperienceGain, which is later
				// handed to the defending survivors. Attacker crews reduced to zero are captured
				// into the defender's new fleet (defenderCaptureFleet).
				ApplyDamage(encounter, order.AttackerDamagePerShip, defenderEmpire, out defenderExperienceGain, out survivingAttackerShips, out damagedAttackerShips, out destroyedAttackerShips);
				// ApplyDamage reads the order's whole damage dictionary for this side, not just
				// this group's ships. Its out values replace any set by an earlier group of the
				// same role.
				ApplyManpowerDamage(survivingAttackerShips, order.AttackerManpowerDamagePerShip, defenderCaptureFleet);
			}
			else
			{
				// Experience from destroyed defender ships goes into attackerExperienceGain, for the attackers.
				// Defender crews reduced to zero are captured into the attacker's new fleet.
				ApplyDamage(encounter, order.DefenderDamagePerShip, attackerEmpire, out attackerExperienceGain, out survivingDefenderShips, out damagedDefenderShips, out destroyedDefenderShips);
				ApplyManpowerDamage(survivingDefenderShips, order.DefenderManpowerDamagePerShip, attackerCaptureFleet);
			}
		}
		// The pirates service gets the damaged and destroyed lists of both sides after all hull
		// and crew damage is done.
		IPiratesManagementService service = Services.GetService<IPiratesManagementService>();
		Game.AssertNotNull(service);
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
			float experienceGain;
			List<Ship> groupSurvivingShips;
			// Each group takes the experience its side earned from the enemy's destroyed ships,
			// together with its side's survivor list.
			if (encounterGroup3.Role == EncounterGroupRole.Attacker)
			{
				experienceGain = attackerExperienceGain;
				groupSurvivingShips = survivingAttackerShips;
			}
			else
			{
				experienceGain = defenderExperienceGain;
				groupSurvivingShips = survivingDefenderShips;
			}
			ApplyExperience(groupSurvivingShips, experienceGain);
			for (int n = 0; n < groupSurvivingShips.Count; n++)
			{
				Ship ship3 = groupSurvivingShips[n];
				float propertyValue = ship3.GetPropertyValue(SimulationProperties.Ship.RelativeMilitaryPower);
				// Final power is read after experience is applied, since UpdateLevel may change
				// the ship's properties.
				finalPowerShares[m] += propertyValue;
				totalFinalPower += propertyValue;
				// A retreating group's ship with no movement left gets its SpentMovement base set
				// one below MaximumMovement, so spent movement no longer equals the maximum.
				if (encounterGroup3.Leader.EncounterMode == EncounterMode.Retreat && ship3.GetPropertyValue(SimulationProperties.Ship.Movement) <= float.Epsilon)
				{
					ship3.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, ship3.GetPropertyValue(SimulationProperties.Ship.MaximumMovement) - 1f);
				}
			}
		}
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		int groupIndex;
		for (groupIndex = 0; groupIndex < encounter.Groups.Length; groupIndex++)
		{
			EncounterGroup encounterGroup4 = encounter.Groups[groupIndex];
			if (encounterGroup4.Role != EncounterGroupRole.Attacker)
			{
				if (encounterGroup4.Role != EncounterGroupRole.Defender)
				{
					continue;
				}
			}
			// Continuing the example: if attacker survivors keep 30 and defender survivors keep
			// 20, the final shares are 0.6 and 0.4, a change of +0.3 and −0.3. If nothing
			// survives, all final shares stay 0.
			if (totalFinalPower > 0f)
			{
				finalPowerShares[groupIndex] /= totalFinalPower;
			}
			float powerShareChange = finalPowerShares[groupIndex] - initialPowerShares[groupIndex];
			SimulationDescriptor descriptor = null;
			// Retreat overrides every other grade. After that, a group with no power left gets
			// Carnage when its share barely changed (it started near 0), and DecisiveDefeat
			// otherwise. A change under 0.05 either way is a Draw. Gains of 0.05 to under 0.2 are
			// minor victories and larger gains major ones; losses map the same way. In the
			// example, the attacker at +0.3 gets MajorVictory and the defender at −0.3 gets
			// MajorDefeat.
			if (encounterGroup4.Leader.EncounterMode == EncounterMode.Retreat)
			{
				database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusRetreatDescriptorName, out descriptor);
			}
			else if (finalPowerShares[groupIndex] <= 0f)
			{
				if (UnityEngine.Mathf.Approximately(powerShareChange, 0f))
				{
					database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusCarnageDescriptorName, out descriptor);
				}
				else
				{
					database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusDecisiveDefeatDescriptorName, out descriptor);
				}
			}
			else if (UnityEngine.Mathf.Abs(powerShareChange) < 0.05)
			{
				database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusDrawDescriptorName, out descriptor);
			}
			else if (powerShareChange > 0f)
			{
				if (0.05 <= powerShareChange && powerShareChange < 0.2)
				{
					database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusMinorVictoryDescriptorName, out descriptor);
				}
				else
				{
					database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusMajorVictoryDescriptorName, out descriptor);
				}
				// Only the victory branches add the EmpireBattleWon reward of 1, once for each
				// winning group.
				encounterGroup4.AddReward(new EncounterEmpireReward_Resource(encounterGroup4.EncounterEntityGUID, "EmpireBattleWon", 1f));
			}
			else if (-0.2 <= powerShareChange && powerShareChange < -0.05)
			{
				database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusMinorDefeatDescriptorName, out descriptor);
			}
			else
			{
				database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusMajorDefeatDescriptorName, out descriptor);
			}
			// If a descriptor name is not in the database, descriptor stays null and nothing is
			// added, but the group is still refreshed.
			if (descriptor != null)
			{
				encounterGroup4.AddDescriptor(descriptor, false);
			}
			encounterGroup4.Refresh(false);
		}
		yield break;
	}


	/// <summary>
	/// Subtracts each listed ship's crew damage from its ShipManpowerStock; ships absent from the
	/// dictionary are left untouched. It receives only survivors, because ApplyDamage has already
	/// destroyed lethal hits. A capturable ship whose stock falls to zero or below moves to
	/// destinationFleet.
	/// </summary>
	private void ApplyManpowerDamage(List<Ship> shipsList, Dictionary<GameEntityGUID, float> manpowerDamagePerShip, Fleet destinationFleet)
	{
		if (destinationFleet == null)
		{
			return;
		}
		for (int i = 0; i < shipsList.Count; i++)
		{
			Ship ship = shipsList[i];
			float manpowerDamage;
			if (manpowerDamagePerShip.TryGetValue(ship.GUID, out manpowerDamage))
			{
				float manpowerStock = ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
				manpowerStock -= manpowerDamage;
				ship.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, manpowerStock);
				ship.Refresh(true);
				if (manpowerStock <= 0f && ship.CanBeCapturedAfterEncounter)
				{
					// The source fleet is read before removal so its emptiness can be checked
					// afterwards. If the garrison is not a Fleet, no empty check is made.
					Fleet sourceFleet = ship.Garrison as Fleet;
					ship.Garrison.RemoveShip(ship, true, false);
					if (sourceFleet != null && sourceFleet.IsEmpty)
					{
						DepartmentOfDefense sourceDefense = sourceFleet.Empire.GetAgency<DepartmentOfDefense>();
						if (sourceDefense != null)
						{
							sourceDefense.OnFleetEmptied(sourceFleet);
						}
					}
					destinationFleet.AddShip(ship, false);
					// A captured ship with a positive ActionPointStock has that amount moved with
					// a negative sign through the new owner's treasury. For example, a stock of 3
					// is transferred as −3.
					float propertyValue = ship.GetPropertyValue("ActionPointStock");
					if (propertyValue > 0f)
					{
						DepartmentOfTheTreasury destinationTreasury = destinationFleet.Empire.GetAgency<DepartmentOfTheTreasury>();
						if (destinationTreasury != null)
						{
							destinationTreasury.TryTransferResources(ship.StockLocationSimulationObject, DepartmentOfTheTreasury.Resources.ActionPoint, -propertyValue);
						}
					}
				}
			}
		}
		// The destination fleet is refreshed once, after all captures are done.
		destinationFleet.Refresh(false);
	}

	/// <summary>
	/// Looks up each damaged ship by GUID; a ship that cannot be found is logged and skipped.
	/// Damage counts as lethal when it is at least the ship's health or approximately equal to it,
	/// for example 50.0001 against 50. Every lethal hit, heroes included, adds the ship's
	/// ExperienceReward to the total returned for the other side.
	/// </summary>
	private void ApplyDamage(Encounter encounter, Dictionary<GameEntityGUID, float> damagePerShip, Empire otherEmpire, out float experienceReward, out List<Ship> survivingShips, out List<Ship> damagedShips, out List<Ship> destroyedShips)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		DepartmentOfDefense departmentOfDefense = null;
		experienceReward = 0f;
		survivingShips = new List<Ship>();
		damagedShips = new List<Ship>();
		destroyedShips = new List<Ship>();
		// Counts lethal non-hero ships per garrison, so the destruction loop can tell which
		// destroyed ship is the last of its garrison.
		Dictionary<GameEntityGUID, int> doomedShipCountByGarrison = new Dictionary<GameEntityGUID, int>();
		List<HeroShip> heroShips = new List<HeroShip>();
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
				float shipDamage = keyValuePair.Value;
				float shipHealth = ship.Health;
				if (shipDamage >= shipHealth || Mathf.Approximately(shipDamage, shipHealth))
				{
					HeroShip heroShip = ship as HeroShip;
					experienceReward += ship.GetPropertyValue(SimulationProperties.Ship.ExperienceReward);
					if (heroShip == null)
					{
						Game.AssertNotNull(destroyedShips);
						destroyedShips.Add(ship);
						if (!doomedShipCountByGarrison.ContainsKey(ship.Garrison.GUID))
						{
							doomedShipCountByGarrison.Add(ship.Garrison.GUID, 0);
						}
						doomedShipCountByGarrison[ship.Garrison.GUID]++;
					}
					else
					{
						heroShips.Add(heroShip);
						// Hero ships are never destroyed here. Their damage is cut to leave 1
						// health (health 40 takes 39), and each hero is unassigned and injured
						// after the loop. They are left out of survivingShips, so they get no
						// experience and no crew damage.
						shipDamage = shipHealth - 1f;
						this.ApplyDamage(heroShip, shipDamage, shipHealth);
					}
				}
				else
				{
					this.ApplyDamage(ship, shipDamage, shipHealth);
					// Surviving ships include those that took no damage; only positive damage puts
					// a ship in damagedShips.
					survivingShips.Add(ship);
					if (shipDamage > 0f)
					{
						damagedShips.Add(ship);
					}
				}
			}
		}
		for (int i = 0; i < heroShips.Count; i++)
		{
			HeroShip injuredHeroShip = heroShips[i];
			injuredHeroShip.Hero.SetRole(null, false);
			injuredHeroShip.Hero.Injure();
		}
		// Destruction waits until all damage is applied. Each count is decremented first, so a
		// garrison with three doomed ships passes true as the last argument for the first two and
		// false for the third. The DepartmentOfDefense comes from the first destroyed ship's
		// empire and is reused for every other ship.
		for (int j = 0; j < destroyedShips.Count; j++)
		{
			Ship destroyedShip = destroyedShips[j];
			doomedShipCountByGarrison[destroyedShip.Garrison.GUID]--;
			if (departmentOfDefense == null)
			{
				departmentOfDefense = destroyedShip.Empire.GetAgency<DepartmentOfDefense>();
			}
			bool isLastShipInGarrison = doomedShipCountByGarrison[destroyedShip.Garrison.GUID] == 0;
			departmentOfDefense.DestroyShip(destroyedShip, true, true, true, otherEmpire.Index, !isLastShipInGarrison);
		}
	}

	/// <summary>
	/// Splits experience evenly and then updates each ship's level. For example, 90 experience over
	/// 3 survivors gives 30 each. Nothing changes when the experience is not positive or there are
	/// no ships.
	/// </summary>
	private void ApplyExperience(List<Ship> ships, float experience)
	{
		if (experience > 0f && ships.Count > 0)
		{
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

	/// <summary>
	/// Sets hull health in proportion instead of subtracting it. The remaining health over
	/// MaximumHealth gives one ratio, which scales the maximum health of every section and module.
	/// For example, a maximum of 200, health of 150 and damage of 50 give a ratio of 0.5, so a
	/// section with a maximum of 80 ends at 40.
	/// </summary>
	private void ApplyDamage(Ship ship, float damage, float health)
	{
		float healthRatio = (health - damage) / ship.MaximumHealth;
		for (int i = 0; i < ship.Sections.Length; i++)
		{
			ShipSection shipSection = ship.Sections[i];
			float propertyValue = shipSection.GetPropertyValue(SimulationProperties.ShipSection.MaximumHealth);
			shipSection.SetPropertyBaseValue(SimulationProperties.ShipModule.Health, healthRatio * propertyValue);
			for (int j = 0; j < shipSection.Modules.Count; j++)
			{
				Module module = shipSection.Modules[j];
				module.SetPropertyBaseValue(SimulationProperties.ShipModule.Health, healthRatio * module.GetPropertyValue(SimulationProperties.ShipModule.MaximumHealth));
			}
		}
		ship.Refresh(false);
	}
}
