/*
 * Resolves an encounter marked as simple in a single server-side pass, with no battle phases. It
 * then posts the order that applies the outcome and moves the encounter to
 * ServerEncounterState_ReportValidated. An AI, headless or missing player may retreat first, and
 * the defender is checked before the attacker. A retreating side takes a fixed health loss and the
 * side that stays takes none. Otherwise boarding (manpower) damage and hull damage are computed
 * from summed simulation properties and spread over shuffled ships. The shuffles and per-ship
 * rolls all draw from one Random seeded with the encounter id, so the same encounter and inputs
 * give the same result, and changing the order of these calls changes the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;


public class ServerEncounterState_RunSimpleBattle : ServerEncounterState
{
	public ServerEncounterState_RunSimpleBattle(ServerEncounter serverEncounter) : base(serverEncounter)
	{
	}


	/// <summary>
	/// Aborts with RaiseError, before any order or state change, when the encounter is missing or
	/// not simple.
	/// </summary>
	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		Encounter encounter = this.ServerEncounter.GetEncounter();
		if (encounter == null)
		{
			this.ServerEncounter.RaiseError();
			return;
		}

		if (!encounter.IsSimpleEncounter)
		{
			this.ServerEncounter.RaiseError("ServerEncounterState_RunSimpleBattle is for simple encounters only");
			return;
		}
		// Seeding with the encounter id makes each run for the same encounter draw the same
		// sequence. This instance is then shared by every Shuffle and NextDouble call below.
		this.random = new System.Random(this.ServerEncounter.GetEncounterId());

		// Everything is binary
		RunSimplifiedEncounter(encounter);

		this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_ReportValidated));
	}

	public void RunSimplifiedEncounter(Encounter encounter)
	{
		// First() throws if the encounter has no group with the role, so each simple encounter
		// needs at least one attacker group and one defender group; any further groups with the
		// same role are ignored.
		EncounterGroup attacker = encounter.GetGroupsByRole(EncounterGroupRole.Attacker).First();
		EncounterGroup defender = encounter.GetGroupsByRole(EncounterGroupRole.Defender).First();
		// These lists are reordered in place by the Shuffle calls in the repartition methods.
		List<Ship> attackerShips = attacker.GetInitialSetupShips();
		List<Ship> defenderShips = defender.GetInitialSetupShips();

		// The damage maps and captured-ship lists are filled by one of the three branches. On a
		// retreat, both captured lists stay null and both generated GUIDs stay Zero.
		Dictionary<GameEntityGUID, float> shipsClaimedForAttacker = null;
		Dictionary<GameEntityGUID, float> shipsLostForAttacker = null;
		Dictionary<GameEntityGUID, float> shipsClaimedForDefender = null;
		Dictionary<GameEntityGUID, float> shipsLostForDefender = null;
		List<Ship> attackerCapturedShips = null;
		List<Ship> defenderCapturedShips = null;
		GameEntityGUID defenderGeneratedGUID = GameEntityGUID.Zero;
		GameEntityGUID attackerGeneratedGUID = GameEntityGUID.Zero;

		// Besides returning the retreating group, this call has already posted that group's
		// Retreat order. A null return means nobody retreats and the fight is resolved.
		EncounterGroup retreatingGroup = this.CheckForRetreatingGroup(encounter, attacker, defender, attackerShips, defenderShips);
		if (retreatingGroup == attacker)
		{
			// The retreating side loses RetreatDamageRatio of each ship's maximum health, for
			// example 0.6 × 500 = 300 for a 500-health ship. Its claimed map is created empty.
			shipsLostForAttacker = this.GetRetreatDamages(attackerShips);

			shipsClaimedForAttacker = new Dictionary<GameEntityGUID, float>();
			shipsLostForDefender = new Dictionary<GameEntityGUID, float>();
			shipsClaimedForDefender = new Dictionary<GameEntityGUID, float>();

			// Every staying ship gets an explicit 0 entry in both maps, rather than being left
			// out.
			for (int i = 0; i < defenderShips.Count; i++)
			{
				Ship defenderShip = defenderShips[i];

				// The remaining side is considered to have received no damage
				shipsLostForDefender[defenderShip.GUID] = 0f;
				shipsClaimedForDefender[defenderShip.GUID] = 0f;
			}
		}
		else if (retreatingGroup == defender)
		{
			shipsLostForDefender = this.GetRetreatDamages(defenderShips);

			shipsLostForAttacker = new Dictionary<GameEntityGUID, float>();
			shipsClaimedForAttacker = new Dictionary<GameEntityGUID, float>();
			shipsClaimedForDefender = new Dictionary<GameEntityGUID, float>();

			for (int i = 0; i < attackerShips.Count; i++)
			{
				Ship attackerShip = attackerShips[i];

				// The remaining side is considered to have received no damage
				shipsLostForAttacker[attackerShip.GUID] = 0f;
				shipsClaimedForAttacker[attackerShip.GUID] = 0f;
			}
		}
		else
		{
			// Compute how much manpower damage have been dealed to both sides
			float manpowerDamageDealtByAttacker;
			float manpowerDamageDealtByDefender;
			// Manpower damage is computed for both sides before either side's ships are touched,
			// so neither result depends on the other's repartition.
			this.ComputeSimplifiedManpowerDamage(attacker, attackerShips, defender, defenderShips,
				out manpowerDamageDealtByAttacker, out manpowerDamageDealtByDefender);

			// Repartition the dammage 
			shipsClaimedForDefender = this.ComputeSimplifiedManpowerDamageRepartition(defenderShips, manpowerDamageDealtByAttacker, out defenderCapturedShips);
			// The damage each side deals is spread over the opposing fleet. This also fills the
			// captured lists that the GUID checks further down rely on.
			shipsClaimedForAttacker = this.ComputeSimplifiedManpowerDamageRepartition(attackerShips, manpowerDamageDealtByDefender, out attackerCapturedShips);

			float effectiveDamagePercentageForAttacker;
			float effectiveDamagePercentageForDefender;

			// Get all the Citadels
			List<Citadel> attackerCitadels = new List<Citadel>();
			// Citadels only add offensive power, in ComputeSimplifiedEffectiveDamagePercentage,
			// and never receive damage here.
			for (int i = 0; i < attacker.Citadels.Count; i++)
			{
				attackerCitadels.Add(attacker.Citadels[i].Citadel);
			}

			List<Citadel> defenderCitadels = new List<Citadel>();
			for (int i = 0; i < defender.Citadels.Count; i++)
			{
				defenderCitadels.Add(defender.Citadels[i].Citadel);
			}

			// Most important part : process physical damage dealt by and to the fleets
			this.ComputeSimplifiedEffectiveDamagePercentage(attacker, attackerShips, attackerCitadels, defender, defenderShips, defenderCitadels,
				out effectiveDamagePercentageForAttacker, out effectiveDamagePercentageForDefender);

			// Get which ships should be damaged by the above percentageof damage
			shipsLostForDefender = this.ComputeSimplifiedDamageRepartition(defenderShips, effectiveDamagePercentageForAttacker);
			// Each map holds the health lost per ship. It is keyed by GUID and covers every ship
			// of the side.
			shipsLostForAttacker = this.ComputeSimplifiedDamageRepartition(attackerShips, effectiveDamagePercentageForDefender);

			// A captured ship that survives the damage it received gets a new guid
			for (int i = 0; i < attackerCapturedShips.Count; i++)
			{
				Ship ship = attackerCapturedShips[i];

				float maximumHealth = ship.GetPropertyValue(SimulationProperties.Ship.Health);
				float damageReceived = 0f;
				// A captured ship counts as surviving only if its damage stays strictly below its
				// Health value and is not approximately equal to it. A ship missing from the map
				// is skipped.
				if (shipsLostForAttacker.TryGetValue(ship.GUID, out damageReceived) && damageReceived < maximumHealth && !Mathf.Approximately(damageReceived, maximumHealth))
				{
					IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
					// At most one new GUID per side is generated, no matter how many captured
					// ships survive, because the loop breaks at the first one.
					attackerGeneratedGUID = gameEntityRepositoryService.GenerateGUID();
					break;
				}
			}

			for (int i = 0; i < defenderCapturedShips.Count; i++)
			{
				Ship ship = defenderCapturedShips[i];

				float maximumHealth = ship.GetPropertyValue(SimulationProperties.Ship.Health);
				float damageReceived = 0f;
				if (shipsLostForDefender.TryGetValue(ship.GUID, out damageReceived) && damageReceived < maximumHealth && !Mathf.Approximately(damageReceived, maximumHealth))
				{
					IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
					defenderGeneratedGUID = gameEntityRepositoryService.GenerateGUID();
					break;
				}
			}
		}

		// The same order carries either the retreat results or the battle results. The argument
		// order puts the defender GUID before the attacker GUID.
		OrderApplySimplifiedEncounter order = new OrderApplySimplifiedEncounter(encounter.GUID, shipsLostForAttacker, shipsLostForDefender, 
			shipsClaimedForAttacker, shipsClaimedForDefender, defenderGeneratedGUID, attackerGeneratedGUID);
		
		this.ServerEncounter.PostOrder(order);
	}

	/// <summary>
	/// Returns the retreating group after posting its Retreat order, or null when neither side
	/// retreats. It also returns null after RaiseError if the player repository is unavailable.
	/// </summary>
	private EncounterGroup CheckForRetreatingGroup(Encounter encounter, EncounterGroup attacker, EncounterGroup defender, List<Ship> attackerShips, List<Ship> defenderShips)
	{
		IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();

		if (playerRepositoryService == null)
		{
			this.ServerEncounter.RaiseError();
			return null;
		}

		// Dirty hack to make the AI retreat.
		// ShouldRetreat compare the sum of militaryPower which value if fixed per design
		// If an AI have both superior but weakly equipped fleets and inferior but heavy equipped fleets it will choose to retreat against the best even if the others have a 50% chance of winning
		float attackerTotalMilitaryPower = this.SumSimulationProperty(attackerShips, SimulationProperties.Ship.RelativeMilitaryPower);
		float defenderTotalMilitaryPower = this.SumSimulationProperty(defenderShips, SimulationProperties.Ship.RelativeMilitaryPower);
		// Each side's ship list must be non-empty here. Only the garrison of the first ship is
		// tested, and it becomes null when that garrison is not a Fleet.
		Fleet attackerFleet = attackerShips[0].Garrison as Fleet;
		Fleet defenderFleet = defenderShips[0].Garrison as Fleet;

		Player playerDefender = playerRepositoryService.GetPlayerByEmpireIndex(defender.Leader.Empire.Index);
		// Only a missing, headless or forced-simple player is asked to decide. Human players in a
		// normal game never retreat automatically here.
		if (playerDefender == null || playerDefender.Type == PlayerType.Headless || Cyrotor.Unity.Framework.Application.Preferences.ForceSimpleEncounter)
		{
			if (defender.CanRetreat() && this.ShouldRetreat(defenderFleet, defenderTotalMilitaryPower, attackerTotalMilitaryPower))
			{
				// Defender is retreating
				OrderSetEncounterContendersMode defenderRetreat = new OrderSetEncounterContendersMode(encounter.GUID, defender.Index, defender.Leader.Empire.Index, EncounterMode.Retreat);
				this.ServerEncounter.PostOrder(defenderRetreat);
				return defender;
			}
		}

		// Check for attacker confidence second
		Player playerAttacker = playerRepositoryService.GetPlayerByEmpireIndex(attacker.Leader.Empire.Index);
		// This check is reached only when the defender did not retreat, so at most one side
		// retreats.
		if (playerAttacker == null || playerAttacker.Type == PlayerType.Headless || Cyrotor.Unity.Framework.Application.Preferences.ForceSimpleEncounter)
		{
			if (attacker.CanRetreat() && this.ShouldRetreat(attackerFleet, attackerTotalMilitaryPower, defenderTotalMilitaryPower))
			{
				// Attacker is retreating
				OrderSetEncounterContendersMode attackerRetreat = new OrderSetEncounterContendersMode(encounter.GUID, attacker.Index, attacker.Leader.Empire.Index, EncounterMode.Retreat);
				this.ServerEncounter.PostOrder(attackerRetreat);
				return attacker;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns true only when retreat is enabled, the fleet exists and belongs to a MajorEmpire,
	/// its health ratio is above 0.6, its power ratio is within the coefficient, and an escape node
	/// exists.
	/// </summary>
	private bool ShouldRetreat(Fleet fleet, float contenderMilitaryPower, float oppositeMilitaryPower)
	{
		if (Cyrotor.Unity.Framework.Application.Preferences.DisableSimpleEncounterRetreat)
		{
			return false;
		}

		if (fleet == null)
		{
			return false;
		}

		if ((fleet.Empire as MajorEmpire) == null)
		{
			return false;
		}


		// Check percent of strenght (IMPORTED OLD SERVER CODE)
		if (MilitaryPowerCoefficient == -1f)
		{
			// The coefficient is read from the registry on first use and cached in a static field,
			// using -1 as the "not loaded" marker.
			MilitaryPowerCoefficient = Runtime.Registry.GetValue<float>(MilitaryPowerCoefficientKey);
		}

		float fleetCurrentStrenght = this.SumSimulationProperty(fleet.Ships, SimulationProperties.Ship.Health);
		float fleetMaxHealth = this.SumSimulationProperty(fleet.Ships, SimulationProperties.Ship.MaximumHealth);
		// A fleet at or below 60% of its maximum health never retreats. For example, 550/1000 =
		// 0.55 stays and fights.
		float healthRatio = fleetCurrentStrenght / fleetMaxHealth;
		// Check percent of health
		if (healthRatio <= 0.6f)
		{
			return false;
		}

		// Check power of fleet
		bool status = (contenderMilitaryPower / oppositeMilitaryPower) <= MilitaryPowerCoefficient;
		// A contender power of 30 against 100 gives a ratio of 0.3. The fleet then retreats when
		// the coefficient is at least 0.3 and GetEscapeNode finds a node.
		return status && fleet.GetEscapeNode() != null;
	}

	/// <summary>
	/// Both outputs start at 0. A side with no boarding pods deals no manpower damage, whatever its
	/// other stats are.
	/// </summary>
	private void ComputeSimplifiedManpowerDamage(EncounterGroup attacker, List<Ship> attackerShips, EncounterGroup defender, List<Ship> defenderShips, out float manpowerDamageDealtByAttacker, out float manpowerDamageDealtByDefender)
	{
		manpowerDamageDealtByAttacker = 0f;
		manpowerDamageDealtByDefender = 0f;

		// Get raw totals
		float attackerOffensiveManpowerDamage = this.SumSimulationProperty(attackerShips, SimulationProperties.Ship.ManpowerDamageOverTime);
		float attackerDefensiveManpowerDamage = this.SumSimulationProperty(attackerShips, SimulationProperties.Ship.ManpowerDamageOverTimeDefense);
		float attackerClaimWeaponsCount = this.GetWeaponsCountFromType(attackerShips, WeaponType.BoardingPod);
		float attackerPointDefenseWeaponsCount = this.GetWeaponsCountFromType(attackerShips, WeaponType.Flack);
		float attackerMissilesWeaponsCount = this.GetWeaponsCountFromType(attackerShips, WeaponType.Missile);
		float attackerSquadronCount = this.GetModulesCountFromCategory(attackerShips, ModuleCategory.Squadron);

		// Get raw totals
		float defenderOffensiveManpowerDamage = this.SumSimulationProperty(defenderShips, SimulationProperties.Ship.ManpowerDamageOverTime);
		float defenderDefensiveManpowerDamage = this.SumSimulationProperty(defenderShips, SimulationProperties.Ship.ManpowerDamageOverTimeDefense);
		float defenderClaimWeaponsCount = this.GetWeaponsCountFromType(defenderShips, WeaponType.BoardingPod);
		float defenderPointDefenseWeaponsCount = this.GetWeaponsCountFromType(defenderShips, WeaponType.Flack);
		float defenderMissilesWeaponsCount = this.GetWeaponsCountFromType(defenderShips, WeaponType.Missile);
		float defenderSquadronCount = this.GetModulesCountFromCategory(defenderShips, ModuleCategory.Squadron);

		// Compute AttackerPercentageOfManpowerDamageDelivered
		float attackerPercentageOfManpowerDamageDelivered = 0f;
		if (attackerClaimWeaponsCount > 0f)
		{
			// Enemy flak first shoots down escorts (squadrons plus missiles), and the remainder
			// blocks pods. For example, 10 pods against 6 flak with 2 squadrons and 1 missile
			// leaves max(6−3,0)=3 blocked, so max(10−3,0)/10 = 0.7 is delivered.
			attackerPercentageOfManpowerDamageDelivered = Mathf.Max(attackerClaimWeaponsCount - Mathf.Max(defenderPointDefenseWeaponsCount - (attackerSquadronCount + attackerMissilesWeaponsCount), 0f), 0f) / attackerClaimWeaponsCount;
		}

		// Compute DefenderPercentageOfManpowerDamageDelivered
		float defenderPercentageOfManpowerDamageDelivered = 0f;
		if (defenderClaimWeaponsCount > 0f)
		{
			defenderPercentageOfManpowerDamageDelivered = Mathf.Max(defenderClaimWeaponsCount - Mathf.Max(attackerPointDefenseWeaponsCount - (defenderSquadronCount + defenderMissilesWeaponsCount), 0f), 0f) / defenderClaimWeaponsCount;
		}

		// The 60 multiplier scales the per-time rate, and the enemy's defensive value reduces it
		// with a floor of 5%. For example, an offensive rate of 2 at 0.7 delivered against 0.3
		// defense gives 2 × 0.7 × 60 × 0.7 = 58.8.
		manpowerDamageDealtByAttacker = (attackerOffensiveManpowerDamage * attackerPercentageOfManpowerDamageDelivered * 60f * Mathf.Max(1f - defenderDefensiveManpowerDamage, 0.05f));
		manpowerDamageDealtByDefender = (defenderOffensiveManpowerDamage * defenderPercentageOfManpowerDamageDelivered * 60f * Mathf.Max(1f - attackerDefensiveManpowerDamage, 0.05f));
	}

	/// <summary>
	/// Outputs the fraction of the opposing fleet's total Health that each side removes, capped at
	/// 1 before the empire multiplier. Ship power sums are weighted by each ship's health ratio;
	/// citadel sums are not.
	/// </summary>
	private void ComputeSimplifiedEffectiveDamagePercentage(EncounterGroup attacker, List<Ship> attackerShips, List<Citadel> attackerCitadels, EncounterGroup defender, List<Ship> defenderShips, List<Citadel> defenderCitadels,
		out float attackerEffectiveDamagePercentage, out float defenderEffectiveDamagePercentage)
	{
		// Values used for easy balancing
		const float evasionImpactOnRandomness = 0.75f;

		// AttackerDamage (Hull offense + Citadel offense) / DefenderDefendermilitary power
		float attackerTotalOffensiveMilitaryPower = this.SumSimulationProperty(attackerShips, SimulationProperties.Ship.OffensiveMilitaryPowerForSimplifiedBattles, true) + this.SumSimulationProperty(attackerCitadels, SimulationProperties.Citadel.OffensiveMilitaryPowerForSimplifiedBattles, false);
		float attackerTotalDefensiveMilitaryPower = this.SumSimulationProperty(attackerShips, SimulationProperties.Ship.DefensiveMilitaryPower, true);

		// Get raw totals
		float attackerTotalMissilesDPS = this.SumSimulationProperty(attackerShips, SimulationProperties.Ship.DamagePerSecondMissile) + this.SumSimulationProperty(attackerShips, SimulationProperties.Ship.DamagePerSecondKinetic);
		float attackerTotalBeamsDPS = this.SumSimulationProperty(attackerShips, SimulationProperties.Ship.DamagePerSecondLaser) + this.SumSimulationProperty(attackerShips, SimulationProperties.Ship.DamagePerSecondBeam);
		float attackerTotalDPS = attackerTotalMissilesDPS + attackerTotalBeamsDPS;
		float attackerPercentageOfMissilesDealt = ((attackerTotalDPS > 0f) ? (attackerTotalMissilesDPS / attackerTotalDPS) : 0f);
		float attackerPercentageOfBeamsDealt = ((attackerTotalDPS > 0f) ? (attackerTotalBeamsDPS / attackerTotalDPS) : 0f);

		// Get raw totals
		float attackerHullPlatingAbsorption = this.SumSimulationProperty(attackerShips, SimulationProperties.Ship.HullPlatingAbsorption);
		float attackerShieldAbsorption = this.SumSimulationProperty(attackerShips, SimulationProperties.Ship.ShieldAbsorption);
		float attackerTotalDefenses = attackerHullPlatingAbsorption + attackerShieldAbsorption;
		float attackerPercentageOfHullPlatingDefenseShared = ((attackerTotalDefenses > 0f) ? (attackerHullPlatingAbsorption / attackerTotalDefenses) : 0f);
		float attackerPercentageOfShieldsDefenseShared = ((attackerTotalDefenses > 0f) ? (attackerShieldAbsorption / attackerTotalDefenses) : 0f);

		// Get raw totals
		float defenderTotalOffensiveMilitaryPower = this.SumSimulationProperty(defenderShips, SimulationProperties.Ship.OffensiveMilitaryPowerForSimplifiedBattles, true) + this.SumSimulationProperty(defenderCitadels, SimulationProperties.Citadel.OffensiveMilitaryPowerForSimplifiedBattles, false);
		float defenderTotalDefensiveMilitaryPower = this.SumSimulationProperty(defenderShips, SimulationProperties.Ship.DefensiveMilitaryPower, true);

		// Get raw totals
		float defenderTotalMissilesDPS = this.SumSimulationProperty(defenderShips, SimulationProperties.Ship.DamagePerSecondMissile) + this.SumSimulationProperty(defenderShips, SimulationProperties.Ship.DamagePerSecondKinetic);
		float defenderTotalBeamsDPS = this.SumSimulationProperty(defenderShips, SimulationProperties.Ship.DamagePerSecondLaser) + this.SumSimulationProperty(defenderShips, SimulationProperties.Ship.DamagePerSecondBeam);
		float defenderTotalDPS = defenderTotalMissilesDPS + defenderTotalBeamsDPS;
		float defenderPercentageOfMissilesDealt = ((defenderTotalDPS > 0f) ? (defenderTotalMissilesDPS / defenderTotalDPS) : 0f);
		float defenderPercentageOfBeamsDealt = ((defenderTotalDPS > 0f) ? (defenderTotalBeamsDPS / defenderTotalDPS) : 0f);

		// Get raw totals
		float defenderHullPlatingAbsorption = this.SumSimulationProperty(defenderShips, SimulationProperties.Ship.HullPlatingAbsorption);
		float defenderShieldAbsorption = this.SumSimulationProperty(defenderShips, SimulationProperties.Ship.ShieldAbsorption);
		float defenderTotalDefenses = defenderHullPlatingAbsorption + defenderShieldAbsorption;
		float defenderPercentageOfHullPlatingDefenseShared = ((defenderTotalDefenses > 0f) ? (defenderHullPlatingAbsorption / defenderTotalDefenses) : 0f);
		float defenderPercentageOfShieldsDefenseShared = ((defenderTotalDefenses > 0f) ? (defenderShieldAbsorption / defenderTotalDefenses) : 0f);

		// Compute AttackerEffectiveDamagePercentage
		float attackerDamageDone = (attackerTotalOffensiveMilitaryPower * (evasionImpactOnRandomness + (1f - (attackerPercentageOfMissilesDealt * defenderPercentageOfHullPlatingDefenseShared + attackerPercentageOfBeamsDealt * defenderPercentageOfShieldsDefenseShared)) / (1f / (1f - evasionImpactOnRandomness))));
		// The damage factor is 0.75 + 0.25 × (1 − match), where match is high when missiles meet
		// hull plating or beams meet shields. A full match gives 0.75 and no match gives 1.0. The
		// result is then divided by the opposing defensive power.
		float attackerRawEffectiveDamagePercentage = attackerDamageDone / defenderTotalDefensiveMilitaryPower;

		// Compute DefenderEffectiveDamagePercentage
		float defenderDamageDone = (defenderTotalOffensiveMilitaryPower * (evasionImpactOnRandomness + (1f - (defenderPercentageOfMissilesDealt * attackerPercentageOfHullPlatingDefenseShared + defenderPercentageOfBeamsDealt * attackerPercentageOfShieldsDefenseShared)) / (1f / (1f - evasionImpactOnRandomness))));
		float defenderRawEffectiveDamagePercentage = defenderDamageDone / attackerTotalDefensiveMilitaryPower;

		// Simplified Battle Damage Multiplier
		float attackerSimplifiedBattleDamageMultiplier = 1f;
		// A missing empire property leaves the multiplier at 1, so damage is unchanged.
		SimulationProperty attackerSimplifiedBattleDamageMultiplierProperty = attacker.Leader.Empire.SimulationObject.GetProperty(SimulationProperties.Empire.SimplifiedBattleDamageMultiplier);
		if (attackerSimplifiedBattleDamageMultiplierProperty != null)
		{
			attackerSimplifiedBattleDamageMultiplier = attackerSimplifiedBattleDamageMultiplierProperty.Value;
		}
		float defenderSimplifiedBattleDamageMultiplier = 1f;
		SimulationProperty defenderSimplifiedBattleDamageMultiplierProperty = defender.Leader.Empire.SimulationObject.GetProperty(SimulationProperties.Empire.SimplifiedBattleDamageMultiplier);
		if (defenderSimplifiedBattleDamageMultiplierProperty != null)
		{
			defenderSimplifiedBattleDamageMultiplier = defenderSimplifiedBattleDamageMultiplierProperty.Value;
		}

		// Note that with the current algo, it is possible to have Xeffective% + Yeffective% > 100%
		// For example, you have 20% Xeffective and 20% Yeffective it means you lose 40% of each fleet, so you will lose more than what you could lose as a whole

		attackerEffectiveDamagePercentage = Mathf.Min(1f, (Mathf.Min(1f, 1f / defenderRawEffectiveDamagePercentage) * attackerRawEffectiveDamagePercentage)) * attackerSimplifiedBattleDamageMultiplier;
		// The opponent's raw ratio only matters when it exceeds 1. With attacker 2 and defender
		// 0.5, the attacker gets min(1, 1×2) = 1 and the defender gets min(1, min(1, 1/2) × 0.5) =
		// 0.25. With 0.5 and 0.25 they get 0.5 and 0.25.
		defenderEffectiveDamagePercentage = Mathf.Min(1f, (Mathf.Min(1f, 1f / attackerRawEffectiveDamagePercentage) * defenderRawEffectiveDamagePercentage)) * defenderSimplifiedBattleDamageMultiplier;
	}

	/// <summary>
	/// Half of the manpower damage goes in order through the shuffled ships until it runs out. The
	/// other half is shared equally by the ship where it ran out and every ship after it. Ships
	/// whose stock is used up and that can be captured go into capturedShips.
	/// </summary>
	private Dictionary<GameEntityGUID, float> ComputeSimplifiedManpowerDamageRepartition(List<Ship> ships, float manpowerDamage, out List<Ship> capturedShips)
	{
		capturedShips = new List<Ship>();

		Dictionary<GameEntityGUID, float> shipsTookDamages = new Dictionary<GameEntityGUID, float>(ships.Count);

		// Negligible damage returns an empty map and an empty captured list without shuffling, so
		// no Random value is consumed.
		if (manpowerDamage <= Single.Epsilon)
		{
			return shipsTookDamages;
		}
		ships.Shuffle(this.random);

		// First get some Hull damages
		float hullDamages = manpowerDamage / 2f;
		// For example, 100 manpower damage puts 50 into the first pass and leaves 50 for the
		// shared pass.
		manpowerDamage = manpowerDamage - hullDamages;

		// Then spread the hull damages over the ships
		int hullIndex = 0;
		// With 50 to spread and stocks 30, 40 and 20, the first ship takes all 30, leaving 20. The
		// second ship takes the remaining 20 and the loop stops at index 1.
		for (; hullIndex < ships.Count; hullIndex++)
		{
			Ship ship = ships[hullIndex];

			float totalManpower = ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);

			// Roll hull damage
			if (totalManpower - hullDamages <= 0f)
			{
				// Fully destroy, pass to shield
				float hullDamage = totalManpower;
				hullDamages -= hullDamage;

				shipsTookDamages.Add(ship.GUID, hullDamage);

				if (ship.CanBeCapturedAfterEncounter)
				{
					// Add to catpured list
					capturedShips.Add(ship);
				}
				continue;
			}

			// Partial damage
			float totalHullDamage = hullDamages;
			hullDamages = 0f;

			shipsTookDamages.Add(ship.GUID, totalHullDamage);
			break;
		}

		// Split remaining damages on other ships, or the same if the fleet have only one ship
		int remainingShips = ships.Count - hullIndex;
		// If the first pass uses up every ship, hullIndex equals Count and the second half is not
		// assigned.
		if (remainingShips > 0)
		{
			// Continuing the example, 50 / 2 ships = 25 each. The ship at index 1 ends at 45 and
			// the ship at index 2 at 25.
			float shieldDamage = manpowerDamage / remainingShips;
			for (; hullIndex < ships.Count; hullIndex++)
			{
				Ship ship = ships[hullIndex];

				if (!shipsTookDamages.ContainsKey(ship.GUID))
				{
					shipsTookDamages.Add(ship.GUID, shieldDamage);
				}
				else
				{
					// Only happen for one ship fleets
					shipsTookDamages[ship.GUID] += shieldDamage;
				}

				float totalManpower = ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
				// Both ships from the example, 40−45 and 20−25, end at or below zero and are
				// captured if they can be. A ship destroyed in the first pass never reaches this
				// point, so no ship is added twice.
				if (totalManpower - shipsTookDamages[ship.GUID] <= 0f && ship.CanBeCapturedAfterEncounter)
				{
					capturedShips.Add(ship);
				}
			}
		}

		return shipsTookDamages;
	}

	/// <summary>
	/// Returns the health lost per ship, not the health left. The loss matches damagePercentage ×
	/// total Health unless the loss would need more than every ship's Health. Kamikaze ships always
	/// lose their full Health.
	/// </summary>
	private Dictionary<GameEntityGUID, float> ComputeSimplifiedDamageRepartition(List<Ship> ships, float damagePercentage)
	{
		float totalMaximumHealth = this.SumSimulationProperty(ships, SimulationProperties.Ship.Health);
		// This is based on current Health, not MaximumHealth, so an already damaged fleet loses
		// less in absolute terms.
		float totalDamageDone = damagePercentage * totalMaximumHealth;

		// A second shuffle of the same list that was reordered for manpower, so its order depends
		// on the earlier Random draws.
		ships.Shuffle(this.random);

		Dictionary<GameEntityGUID, float> shipsHealthAfterEncounter = new Dictionary<GameEntityGUID, float>(ships.Count);
		for (int i = 0; i < ships.Count; i++)
		{
			Ship ship = ships[i];

			float shipDamageDone = 0f;
			if (totalDamageDone > 0)
			{
				float shipDamageThreshold = Mathf.Min(ship.Health, totalDamageDone);
				// Each ship takes a random share of whatever is smaller, its Health or the damage
				// still left. For example, with 100 to deal over two 100-health ships, rolls of
				// 0.4 and 0.5 give 40 and 30, leaving 30.
				shipDamageDone = (float)this.random.NextDouble() * shipDamageThreshold;
				totalDamageDone -= shipDamageDone;
			}

			shipsHealthAfterEncounter.Add(ship.GUID, shipDamageDone);
		}

		// Give remaining health loss to others
		for (int i = 0; i < ships.Count; i++)
		{
			// The second pass gives the rest, in shuffled order, to ships that still have Health
			// left. In the example the first ship takes min(100−40, 30) = 30, ending at 70.
			if (totalDamageDone <= 0)
			{
				break;
			}

			Ship ship = ships[i];
			float shipDamageDone = shipsHealthAfterEncounter[ship.GUID];
			if (shipDamageDone == ship.Health)
			{
				continue;
			}

			// Get maximum chunk from this ship
			float shipDamageThreshold = Mathf.Min(ship.Health - shipDamageDone, totalDamageDone);
			shipsHealthAfterEncounter[ship.GUID] = shipsHealthAfterEncounter[ship.GUID] + shipDamageThreshold;
			totalDamageDone -= shipDamageThreshold;
		}

		// Death for kamikaze
		for (int i = 0; i < ships.Count; i++)
		{
			// Kamikaze ships are always set to lose their full Health after the distribution, even
			// when the total loss then goes beyond the target.
			Ship ship = ships[i];
			if (ship.IsKamikaze)
			{
				shipsHealthAfterEncounter[ship.GUID] = ship.Health;
			}
		}

		return shipsHealthAfterEncounter;
	}

	/// <summary>
	/// Every ship gets an entry, including ships with zero maximum health.
	/// </summary>
	private Dictionary<GameEntityGUID, float> GetRetreatDamages(List<Ship> ships)
	{
		Dictionary<GameEntityGUID, float> retreatDamages = new Dictionary<GameEntityGUID, float>();

		for (int i = 0; i < ships.Count; i++)
		{
			Ship ship = ships[i];
			retreatDamages.Add(ship.GUID, ship.MaximumHealth * RetreatDamageRatio);
		}

		return retreatDamages;
	}

	private int GetModulesCountFromCategory(List<Ship> availableShips, ModuleCategory moduleCategory)
	{
		int result = 0;
		for (int j = 0; j < availableShips.Count; j++)
		{
			Ship ship = availableShips[j];
			result += ship.GetModulesCountOfCategory(moduleCategory);
		}
		return result;
	}

	/// <summary>
	/// This sums weapon modules by type. The int result is converted to float by the manpower
	/// formulas.
	/// </summary>
	private int GetWeaponsCountFromType(List<Ship> availableShips, WeaponType weaponType)
	{
		int result = 0;
		for (int j = 0; j < availableShips.Count; j++)
		{
			Ship ship = availableShips[j];
			result += ship.GetWeaponModulesCountOfType(weaponType);
		}
		return result;
	}

	/// <summary>
	/// Sums one property over ships or citadels. When multiplyByHealthRatio is set, each value is
	/// scaled by Ship.Health / Ship.MaximumHealth, so 200 power at 50/100 health adds 100.
	/// </summary>
	private float SumSimulationProperty<T>(IList<T> simulationObjects, StaticString propertyName, bool multiplyByHealthRatio = false) where T : SimulationObjectWrapper
	{
		float totalSum = 0f;

		for (int i = 0; i < simulationObjects.Count; i++)
		{
			SimulationObjectWrapper simulationObjectWrapper = simulationObjects[i];
			float propertyValue = simulationObjectWrapper.GetPropertyValue(propertyName);
			if (multiplyByHealthRatio)
			{
				float healthRatio = simulationObjectWrapper.GetPropertyValue(SimulationProperties.Ship.Health) / simulationObjectWrapper.GetPropertyValue(SimulationProperties.Ship.MaximumHealth);
				propertyValue = propertyValue * healthRatio;
			}
			
			totalSum += propertyValue;
		}

		return totalSum;
	}


	/// <summary>
	/// Fraction of maximum health that each ship of a retreating side loses.
	/// </summary>
	private const float RetreatDamageRatio = 0.6f;
	private static readonly StaticString MilitaryPowerCoefficientKey = "Gameplay/Encounter/SimpleEncounterMaximumMPCoefForRetreat";
	/// <summary>
	/// Static, so the registry value is loaded once and shared by every instance of this state.
	/// </summary>
	private static float MilitaryPowerCoefficient = -1f;
	/// <summary>
	/// Recreated in Begin for each encounter, and used by every shuffle and damage roll.
	/// </summary>
	private System.Random random;
}
