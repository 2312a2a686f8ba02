/*
 * Builds and carries a snapshot of the figures used to spawn troops in a ground battle between two
 * sides, where index 0 is the attacker and index 1 is the defender in every per-side array.
 * Instantiate gathers manpower from the defended system, its citadel and its docked fleets. It
 * briefly writes limit inputs onto the defender system so the simulation can produce manpower
 * limits, and converts the limited manpower into troop counts using per-empire weights and costs.
 * It then tries each available strategy by adding its effect descriptors to the defender and
 * records how limits, multipliers and bombardment values change. Afterwards it restores the
 * system's descriptors and base values. The report is persisted either through versioned
 * SerializeElements or through the fixed-order binary Pack/Unpack pair.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// SerializeElements branches on versions 1, 2 and 3, so data written at an older version still
/// loads with default values for the elements it lacks.
/// </summary>
[SerializationVersion(3u)]
public class GroundBattleSpawnReport : ISerializable
{
	/// <summary>
	/// Per side, the smaller of the total manpower and the manpower limit, as computed in
	/// Instantiate.
	/// </summary>
	public float[] OpponentInitManPowers;

	/// <summary>
	/// Per side, all gathered manpower before the limit is applied.
	/// </summary>
	public float[] OpponentTotalManPowers;

	/// <summary>
	/// Per side, the base limit property plus the limit bonus property, both read from the defender
	/// system after its inputs have been refreshed.
	/// </summary>
	public float[] OpponentManPowerLimits;

	/// <summary>
	/// Rows are sides and columns are troop types in GroundBattleTroopType enum order. Each count
	/// is the floor of that type's weighted share of manpower divided by its cost, plus any counts
	/// carried from the previous turn.
	/// </summary>
	public int[][] OpponentTroopTypeInitCounts;

	/// <summary>
	/// Per side, the limit bonus contributed by allied ghost systems at the same node. Data older
	/// than version 3 loads this as zeros.
	/// </summary>
	public float[] OpponentManpowerLimitsFromGhosts;

	/// <summary>
	/// Per side, the extra unit counts each strategy would add, keyed by strategy name.
	/// GetBestAdditionalUnits reads this field.
	/// </summary>
	public GroundBattleSpawnReportAdditionalUnitCount[] OpponentAdditionalInitCounts;

	/// <summary>
	/// Per side, the extra manpower and manpower-limit bonus each strategy would give, keyed by
	/// strategy name.
	/// </summary>
	public GroundBattleSpawnReportAdditionalManPower[] OpponentAdditionalInitManpower;

	/// <summary>
	/// Per side, the base health and damage multipliers, plus only those per-strategy values that
	/// differ from the base or are non-zero.
	/// </summary>
	public GroundBattleSpawnReportAdditionalMultiplier[] OpponentAdditionalMultipliers;

	/// <summary>
	/// Per side, one weight per troop type read from that side's empire. Filled by
	/// ComputeTroopTypeWeights.
	/// </summary>
	public float[][] OpponentTroopTypeWeights;

	/// <summary>
	/// Per side, the sum of that side's weight row. It is the divisor that turns a weight into a
	/// share of manpower.
	/// </summary>
	public float[] OpponentTroopTypeTotalWeight;

	/// <summary>
	/// Per side, the strategies whose prerequisite check did not yield the Discard flag, each kept
	/// with its remaining failure flags.
	/// </summary>
	public GroundBattleSpawnReportAvailableStrategy[][] AvailableStrategies;

	/// <summary>
	/// Attacker accessors read index 0 of the side arrays. Within a troop row, these properties
	/// treat slot 0 as infantry, slot 1 as tanks and slot 2 as planes.
	/// </summary>
	public int AttackerInfantryInitCount
	{
		get
		{
			return this.AttackerTroopTypeInitCounts[0];
		}
	}

	public float AttackerInitManPower
	{
		get
		{
			return this.OpponentInitManPowers[0];
		}
	}

	public float AttackerTotalManPower
	{
		get
		{
			return this.OpponentTotalManPowers[0];
		}
	}

	public int AttackerPlaneInitCount
	{
		get
		{
			return this.AttackerTroopTypeInitCounts[2];
		}
	}

	public int AttackerTankInitCount
	{
		get
		{
			return this.AttackerTroopTypeInitCounts[1];
		}
	}

	/// <summary>
	/// Returns the stored row itself, so writing into the returned array changes the report.
	/// </summary>
	public int[] AttackerTroopTypeInitCounts
	{
		get
		{
			return this.OpponentTroopTypeInitCounts[0];
		}
	}

	/// <summary>
	/// Defender accessors mirror the attacker ones but read index 1 of each side array.
	/// </summary>
	public int DefenderInfantryInitCount
	{
		get
		{
			return this.DefenderTroopTypeInitCounts[0];
		}
	}

	public float DefenderInitManPower
	{
		get
		{
			return this.OpponentInitManPowers[1];
		}
	}

	public float DefenderTotalManPower
	{
		get
		{
			return this.OpponentTotalManPowers[1];
		}
	}

	public int DefenderPlaneInitCount
	{
		get
		{
			return this.DefenderTroopTypeInitCounts[2];
		}
	}

	public int DefenderTankInitCount
	{
		get
		{
			return this.DefenderTroopTypeInitCounts[1];
		}
	}

	/// <summary>
	/// Returns the defender's stored row itself rather than a copy.
	/// </summary>
	public int[] DefenderTroopTypeInitCounts
	{
		get
		{
			return this.OpponentTroopTypeInitCounts[1];
		}
	}

	public float AttackerManpowerLimitFromGhosts
	{
		get
		{
			return this.OpponentManpowerLimitsFromGhosts[0];
		}
	}

	public float DefenderManpowerLimitFromGhosts
	{
		get
		{
			return this.OpponentManpowerLimitsFromGhosts[1];
		}
	}

	/// <summary>
	/// Returns the largest extra count that any single strategy gives this side for the troop type.
	/// The running best starts at 0, so the result is 0 when there are no strategies or when every
	/// count is negative. For example, strategies giving 3 and 5 return 5, and a single strategy
	/// giving -2 returns 0.
	/// </summary>
	public int GetBestAdditionalUnits(int opponentIndex, int troopIndex)
	{
		if (this.OpponentAdditionalInitCounts == null)
		{
			return 0;
		}
		int bestAdditionalUnits = 0;
		foreach (KeyValuePair<StaticString, int[]> strategyUnitCounts in this.OpponentAdditionalInitCounts[opponentIndex].AdditionalUnitsByStrategies)
		{
			int additionalUnits = strategyUnitCounts.Value[troopIndex];
			if (additionalUnits > bestAdditionalUnits)
			{
				bestAdditionalUnits = additionalUnits;
			}
		}
		return bestAdditionalUnits;
	}

	/// <summary>
	/// A maximum bombardment entry is stored only when it is non-zero, so the result is true as
	/// soon as any strategy of this side records a positive maximum.
	/// </summary>
	public bool CanHaveBombardment(int opponentIndex)
	{
		if (this.OpponentAdditionalInitCounts != null)
		{
			foreach (KeyValuePair<StaticString, float> strategyMaximumBombardment in this.OpponentAdditionalMultipliers[opponentIndex].MaximumBombardmentByStrategies)
			{
				if (strategyMaximumBombardment.Value > 0f)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Nothing is written as attributes; all data goes through SerializeElements.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	/// <summary>
	/// Each SerializeElement call returns the value to keep, so the same code serves both loading
	/// and saving. Elements missing from older versions are replaced with defaults sized by
	/// GroundBattle.OpponentCount.
	/// </summary>
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		uint versionNumber = versionProvider.GetVersionNumber();
		this.OpponentInitManPowers = serializer.SerializeElement<float>("OpponentInitManPowers", this.OpponentInitManPowers);
		this.OpponentTroopTypeInitCounts = serializer.SerializeElement<int[]>("OpponentTroopTypeInitCounts", this.OpponentTroopTypeInitCounts);
		this.OpponentAdditionalInitCounts = serializer.SerializeElement<GroundBattleSpawnReportAdditionalUnitCount>("OpponentAdditionalInitCounts", this.OpponentAdditionalInitCounts);
		this.OpponentTroopTypeWeights = serializer.SerializeElement<float[]>("OpponentTroopTypeWeights", this.OpponentTroopTypeWeights);
		this.OpponentTroopTypeTotalWeight = serializer.SerializeElement<float>("OpponentTroopTypeTotalWeight", this.OpponentTroopTypeTotalWeight);
		// Data older than version 1 has no additional-manpower element. That element is skipped
		// and each side gets an empty holder, so later Pack calls and lookups find an object per
		// side.
		if (versionNumber >= 1u)
		{
			this.OpponentAdditionalInitManpower = serializer.SerializeElement<GroundBattleSpawnReportAdditionalManPower>("OpponentAdditionalInitManpower", this.OpponentAdditionalInitManpower);
		}
		else
		{
			serializer.Skip("OpponentAdditionalInitManpower");
			this.OpponentAdditionalInitManpower = new GroundBattleSpawnReportAdditionalManPower[GroundBattle.OpponentCount];
			for (int i = 0; i < this.OpponentAdditionalInitManpower.Length; i++)
			{
				this.OpponentAdditionalInitManpower[i] = new GroundBattleSpawnReportAdditionalManPower();
			}
		}
		this.AvailableStrategies = serializer.SerializeElement<GroundBattleSpawnReportAvailableStrategy[]>("AvailableStrategies", this.AvailableStrategies);
		// Before version 1 neither limits nor totals were stored. Both are rebuilt from init
		// manpower, so an init of 120 yields a limit of 120 and a total of 120. This requires
		// OpponentInitManPowers to have been read above.
		if (versionNumber >= 1u)
		{
			this.OpponentManPowerLimits = serializer.SerializeElement<float>("OpponentManPowerLimits", this.OpponentManPowerLimits);
			this.OpponentTotalManPowers = serializer.SerializeElement<float>("OpponentTotalManPowers", this.OpponentTotalManPowers);
		}
		else
		{
			this.OpponentManPowerLimits = new float[GroundBattle.OpponentCount];
			this.OpponentTotalManPowers = new float[GroundBattle.OpponentCount];
			for (int j = 0; j < this.OpponentManPowerLimits.Length; j++)
			{
				this.OpponentManPowerLimits[j] = this.OpponentInitManPowers[j];
				this.OpponentTotalManPowers[j] = this.OpponentInitManPowers[j];
			}
		}
		// Data older than version 2 gets a default multiplier object per side, which carries no
		// per-strategy entries.
		if (versionNumber >= 2u)
		{
			this.OpponentAdditionalMultipliers = serializer.SerializeElement<GroundBattleSpawnReportAdditionalMultiplier>("OpponentAdditionalMultipliers", this.OpponentAdditionalMultipliers);
		}
		else
		{
			this.OpponentAdditionalMultipliers = new GroundBattleSpawnReportAdditionalMultiplier[GroundBattle.OpponentCount];
			for (int k = 0; k < this.OpponentAdditionalMultipliers.Length; k++)
			{
				this.OpponentAdditionalMultipliers[k] = new GroundBattleSpawnReportAdditionalMultiplier();
			}
		}
		// Data older than version 3 gets zero ghost limits for both sides.
		if (versionNumber >= 3u)
		{
			this.OpponentManpowerLimitsFromGhosts = serializer.SerializeElement<float>("OpponentManpowerLimitsFromGhosts", this.OpponentManpowerLimitsFromGhosts);
		}
		else
		{
			this.OpponentManpowerLimitsFromGhosts = new float[GroundBattle.OpponentCount];
		}
	}

	/// <summary>
	/// Builds a full report for attackerEmpire invading defender. totalManpower, when given, is
	/// modified in place by the additions below; when null it starts at zero per side.
	/// additionalFleetManpower, when given, receives the fleet manpower counted for each side.
	/// previousTurnManpowers is subtracted before conversion and previousTurntroopTypeCounts is
	/// added back afterwards. The defender system's descriptors and limit base values are changed
	/// during the call and restored before it returns.
	/// </summary>
	public static GroundBattleSpawnReport Instantiate(Empire attackerEmpire, Empire attackerDisplayedEmpire, ColonizedStarSystem defender, float[] totalManpower = null, float[] additionalFleetManpower = null, float[] additionalPopulationManpower = null, float[] previousTurnManpowers = null, int[][] previousTurntroopTypeCounts = null)
	{
		GroundBattleSpawnReport groundBattleSpawnReport = new GroundBattleSpawnReport();
		Game.AssertNotNull(defender);
		if (totalManpower == null)
		{
			totalManpower = new float[GroundBattle.OpponentCount];
			for (int i = 0; i < GroundBattle.OpponentCount; i++)
			{
				totalManpower[i] = 0f;
			}
		}
		// Weights must exist before the troop counts and strategy unit counts below divide by
		// them.
		groundBattleSpawnReport.ComputeTroopTypeWeights(attackerEmpire, defender);
		Empire empire = defender.Empire;
		int attackerIndex = 0;
		int defenderIndex = 1;
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(service);
		SimulationObject[] opponentSimulationObjects = new SimulationObject[GroundBattle.OpponentCount];
		// Prerequisites for the attacker are checked against the displayed empire's object, while
		// weights, costs and the per-turn limit use attackerEmpire itself.
		opponentSimulationObjects[attackerIndex] = attackerDisplayedEmpire.SimulationObject;
		opponentSimulationObjects[defenderIndex] = defender.Empire.SimulationObject;
		groundBattleSpawnReport.AvailableStrategies = new GroundBattleSpawnReportAvailableStrategy[GroundBattle.OpponentCount][];
		IDatabase<GroundBattleStrategyDefinition> strategyDatabase = Databases.GetDatabase<GroundBattleStrategyDefinition>(false);
		Game.AssertNotNull(strategyDatabase);
		List<GroundBattleSpawnReportAvailableStrategy>[] availableStrategiesByOpponent = new List<GroundBattleSpawnReportAvailableStrategy>[GroundBattle.OpponentCount];
		for (int j = 0; j < availableStrategiesByOpponent.Length; j++)
		{
			availableStrategiesByOpponent[j] = new List<GroundBattleSpawnReportAvailableStrategy>();
		}
		GroundBattleStrategyDefinition[] values = strategyDatabase.GetValues();
		// A single flag list is reused for every strategy and cleared after each one, so the flags
		// never leak from one strategy to the next.
		List<StaticString> failureFlags = new List<StaticString>();
		PrerequisiteContext prerequisiteContext = new PrerequisiteContext();
		InterpreterContext interpreterContext = new InterpreterContext();
		prerequisiteContext.InterpreterContext = interpreterContext;
		// These names are registered in the interpreter context that the prerequisite checks
		// evaluate against.
		interpreterContext.Register((StaticString)"AttackerEmpire", opponentSimulationObjects[attackerIndex]);
		interpreterContext.Register((StaticString)"DefenderEmpire", opponentSimulationObjects[defenderIndex]);
		interpreterContext.Register((StaticString)"DefenderSystem", defender.SimulationObject);
		// Registers only the first system at the node that belongs to the attacker and is in the
		// Lost state.
		foreach (ColonizedStarSystem systemAtNode in service.GetValues(defender.NodePosition))
		{
			if (systemAtNode.Empire == attackerEmpire && systemAtNode.State == StarSystemState.Lost)
			{
				interpreterContext.Register((StaticString)"AttackerLostSystem", systemAtNode.SimulationObject);
				break;
			}
		}
		for (int l = 0; l < values.Length; l++)
		{
			GroundBattleStrategyDefinition candidateStrategy = values[l];
			// The strategy's Opponent value, cast to an index, selects both the simulation object
			// checked and the side list that receives the strategy.
			int strategyOpponentIndex = (int)candidateStrategy.Opponent;
			prerequisiteContext.SimulationObject = opponentSimulationObjects[strategyOpponentIndex];
			PrerequisiteHelper.CheckPrerequisites(prerequisiteContext, candidateStrategy, ref failureFlags);
			// Only the Discard flag drops a strategy. Other flags are kept, so the strategy is
			// listed with the reasons it currently fails.
			if (!failureFlags.Contains((StaticString)"Discard"))
			{
				GroundBattleSpawnReportAvailableStrategy groundBattleSpawnReportAvailableStrategy = new GroundBattleSpawnReportAvailableStrategy();
				groundBattleSpawnReportAvailableStrategy.Name = candidateStrategy.Name;
				// The flags are copied into an array because the list is cleared right after.
				groundBattleSpawnReportAvailableStrategy.FailureFlags = failureFlags.ToArray();
				availableStrategiesByOpponent[strategyOpponentIndex].Add(groundBattleSpawnReportAvailableStrategy);
			}
			failureFlags.Clear();
		}
		for (int m = 0; m < availableStrategiesByOpponent.Length; m++)
		{
			groundBattleSpawnReport.AvailableStrategies[m] = availableStrategiesByOpponent[m].ToArray();
		}
		float systemManpowerStock = defender.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
		// The system and citadel stock are added only when the caller's defender total is not
		// positive. A caller passing 0 gets the stock added, while a caller passing 50 keeps 50
		// plus fleets.
		if (totalManpower[defenderIndex] <= 0f)
		{
			totalManpower[defenderIndex] += systemManpowerStock;
			if (defender.Citadel != null)
			{
				float citadelManpowerStock = defender.Citadel.GetPropertyValue(SimulationProperties.Citadel.CitadelManpowerStock);
				totalManpower[defenderIndex] += citadelManpowerStock;
			}
		}
		float attackerManpowerLimitFromFleets = 0f;
		// Invisible fleets are skipped. A fleet counts for the attacker only when both its empire
		// and its displayed empire match. It counts for the defender only when both equal the
		// defender's empire, so other fleets add nothing.
		for (int n = 0; n < defender.Node.DockedEntities.Count; n++)
		{
			Fleet fleet = defender.Node.DockedEntities[n];
			if (!fleet.IsInvisible)
			{
				if (fleet.Empire == attackerEmpire && fleet.DisplayedEmpire == attackerDisplayedEmpire)
				{
					float attackerFleetManpower = fleet.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
					totalManpower[attackerIndex] += attackerFleetManpower;
					if (additionalFleetManpower != null)
					{
						additionalFleetManpower[attackerIndex] += attackerFleetManpower;
					}
					// Only attacker fleets raise the attacker's limit. The sum becomes an input to
					// the limit properties below.
					attackerManpowerLimitFromFleets += fleet.GetPropertyValue(SimulationProperties.Fleet.AdditionalGroundBattleManpowerLimit);
				}
				else if (fleet.Empire == empire && fleet.DisplayedEmpire == empire)
				{
					float defenderFleetManpower = fleet.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
					totalManpower[defenderIndex] += defenderFleetManpower;
					if (additionalFleetManpower != null)
					{
						additionalFleetManpower[defenderIndex] += defenderFleetManpower;
					}
				}
			}
		}
		float attackerManpowerLimitFromGhosts = 0f;
		float defenderManpowerLimitFromGhosts = 0f;
		// Ghost systems at the node grant a limit bonus through the diplomatic ability. The
		// defender's ally test runs first, so a ghost qualifying for both sides counts only for
		// the defender.
		foreach (ColonizedStarSystem otherSystemAtNode in service.GetValues(defender.NodePosition))
		{
			if (!(otherSystemAtNode == defender))
			{
				if (otherSystemAtNode.State == StarSystemState.Ghost)
				{
					if (DepartmentOfForeignAffairs.HasDiplomaticAbility(otherSystemAtNode.Empire, defender.Empire, DiplomaticAbilityDefinition.Names.ProvideBonusDeploymentLimit))
					{
						defenderManpowerLimitFromGhosts += otherSystemAtNode.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleManpowerLimitBonusForDefendingAllies);
					}
					else if (DepartmentOfForeignAffairs.HasDiplomaticAbility(otherSystemAtNode.Empire, attackerDisplayedEmpire, DiplomaticAbilityDefinition.Names.ProvideBonusDeploymentLimit))
					{
						attackerManpowerLimitFromGhosts += otherSystemAtNode.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleManpowerLimitBonusForAttackingAllies);
					}
				}
			}
		}
		// The current base values are saved so that the inputs written below can be put back at
		// the end.
		float previousAttackerManpowerLimitFromEmpire = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromEmpire);
		float previousAttackerManpowerLimitFromFleets = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromFleets);
		float previousAttackerManpowerLimitFromGhosts = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromGhosts);
		float previousDefenderManpowerLimitFromGhosts = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleDefenderManpowerLimitFromGhosts);
		float previousAttackerOwnership = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleAttackerOwnership);
		float attackerMaximumManpowerPerTurn = attackerEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumManpowerPerGroundBattleTurn);
		float attackerOwnership = 0f;
		ColonizedStarSystem attackerSystem;
		// The attacker's ownership input is the ownership of its lost system at this node, or 0
		// when there is no such system.
		if (service.TryGetValue(attackerEmpire, defender.NodePosition, out attackerSystem) && attackerSystem.State == StarSystemState.Lost)
		{
			attackerOwnership = attackerSystem.GetOwnership();
		}
		// The inputs are written as base values, and the Refresh after them lets the defender's
		// derived limit properties take them into account before they are read.
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromEmpire, attackerMaximumManpowerPerTurn);
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromFleets, attackerManpowerLimitFromFleets);
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromGhosts, attackerManpowerLimitFromGhosts);
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleDefenderManpowerLimitFromGhosts, defenderManpowerLimitFromGhosts);
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerOwnership, attackerOwnership);
		defender.Refresh(true);
		// The opponent enum names are used to format per-side property names. The loops below
		// assume enum order matches index order, with 0 as attacker and 1 as defender.
		string[] names = Enum.GetNames(typeof(GroundBattleOpponent));
		string[] troopTypeNames = Enum.GetNames(typeof(GroundBattleTroopType));
		Empire[] opponentEmpires = new Empire[]
		{
			attackerEmpire,
			empire
		};
		groundBattleSpawnReport.OpponentInitManPowers = new float[GroundBattle.OpponentCount];
		groundBattleSpawnReport.OpponentTotalManPowers = new float[GroundBattle.OpponentCount];
		groundBattleSpawnReport.OpponentManPowerLimits = new float[GroundBattle.OpponentCount];
		groundBattleSpawnReport.OpponentManpowerLimitsFromGhosts = new float[GroundBattle.OpponentCount];
		for (int limitSideIndex = 0; limitSideIndex < GroundBattle.OpponentCount; limitSideIndex++)
		{
			groundBattleSpawnReport.OpponentManPowerLimits[limitSideIndex] = defender.GetPropertyValue(string.Format(SimulationProperties.StarSystem.GroundBattleOpponentManpowerLimit, names[limitSideIndex]));
			groundBattleSpawnReport.OpponentManPowerLimits[limitSideIndex] += defender.GetPropertyValue(string.Format(SimulationProperties.StarSystem.GroundBattleOpponentManpowerLimitBonus, names[limitSideIndex]));
			// For example, a total of 300 against a limit of 200 gives an init of 200, while the
			// total stays 300.
			groundBattleSpawnReport.OpponentInitManPowers[limitSideIndex] = Math.Min(totalManpower[limitSideIndex], groundBattleSpawnReport.OpponentManPowerLimits[limitSideIndex]);
			groundBattleSpawnReport.OpponentTotalManPowers[limitSideIndex] = totalManpower[limitSideIndex];
		}
		groundBattleSpawnReport.OpponentManpowerLimitsFromGhosts[0] = attackerManpowerLimitFromGhosts;
		groundBattleSpawnReport.OpponentManpowerLimitsFromGhosts[1] = defenderManpowerLimitFromGhosts;
		groundBattleSpawnReport.OpponentTroopTypeInitCounts = new int[GroundBattle.OpponentCount][];
		// Example: with manpower 100, weights 2, 1 and 1 (total 4) and a cost of 10, the first
		// type gets 100 × 0.5 / 10 = 5 units and the others 2 each, after flooring 2.5. When
		// previousTurnManpowers is 60, only 40 is converted and the previous counts are then added
		// on.
		for (int troopCountSideIndex = 0; troopCountSideIndex < names.Length; troopCountSideIndex++)
		{
			Empire opponentEmpire = opponentEmpires[troopCountSideIndex];
			float initManpower = groundBattleSpawnReport.OpponentInitManPowers[troopCountSideIndex];
			float manpowerToConvert = initManpower;
			if (previousTurnManpowers != null)
			{
				manpowerToConvert -= previousTurnManpowers[troopCountSideIndex];
			}
			groundBattleSpawnReport.OpponentTroopTypeInitCounts[troopCountSideIndex] = new int[troopTypeNames.Length];
			for (int troopTypeIndex = 0; troopTypeIndex < troopTypeNames.Length; troopTypeIndex++)
			{
				string staticString = troopTypeNames[troopTypeIndex];
				float troopTypeWeightShare = groundBattleSpawnReport.OpponentTroopTypeWeights[troopCountSideIndex][troopTypeIndex] / groundBattleSpawnReport.OpponentTroopTypeTotalWeight[troopCountSideIndex];
				float troopTypeManpower = manpowerToConvert * troopTypeWeightShare;
				float troopTypeManpowerCost = opponentEmpire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeManpowerCost, staticString));
				groundBattleSpawnReport.OpponentTroopTypeInitCounts[troopCountSideIndex][troopTypeIndex] = Mathf.FloorToInt(troopTypeManpower / troopTypeManpowerCost);
				if (previousTurntroopTypeCounts != null)
				{
					groundBattleSpawnReport.OpponentTroopTypeInitCounts[troopCountSideIndex][troopTypeIndex] += previousTurntroopTypeCounts[troopCountSideIndex][troopTypeIndex];
				}
			}
		}
		groundBattleSpawnReport.OpponentAdditionalInitCounts = new GroundBattleSpawnReportAdditionalUnitCount[names.Length];
		IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(descriptorDatabase);
		for (int unitCountSideIndex = 0; unitCountSideIndex < names.Length; unitCountSideIndex++)
		{
			groundBattleSpawnReport.OpponentAdditionalInitCounts[unitCountSideIndex] = new GroundBattleSpawnReportAdditionalUnitCount();
		}
		// The defender's current strategy descriptors are saved and removed so that each strategy
		// below is measured on its own. They are added back after the loop.
		List<SimulationDescriptor> attackerStrategyDescriptors = new List<SimulationDescriptor>();
		defender.FillDescriptorListFromType(GroundBattle.AttackerStrategyDescriptorType, ref attackerStrategyDescriptors);
		defender.RemoveDescriptorByType(GroundBattle.AttackerStrategyDescriptorType);
		List<SimulationDescriptor> defenderStrategyDescriptors = new List<SimulationDescriptor>();
		defender.FillDescriptorListFromType(GroundBattle.DefenderStrategyDescriptorType, ref defenderStrategyDescriptors);
		defender.RemoveDescriptorByType(GroundBattle.DefenderStrategyDescriptorType);
		IDatabase<GroundBattleStrategyDefinition> strategyDefinitions = Databases.GetDatabase<GroundBattleStrategyDefinition>(false);
		Game.AssertNotNull(strategyDefinitions);
		groundBattleSpawnReport.OpponentAdditionalInitManpower = new GroundBattleSpawnReportAdditionalManPower[GroundBattle.OpponentCount];
		groundBattleSpawnReport.OpponentAdditionalMultipliers = new GroundBattleSpawnReportAdditionalMultiplier[GroundBattle.OpponentCount];
		for (int sideIndex = 0; sideIndex < names.Length; sideIndex++)
		{
			int otherSideIndex = (sideIndex == 0) ? 1 : 0;
			groundBattleSpawnReport.OpponentAdditionalInitManpower[sideIndex] = new GroundBattleSpawnReportAdditionalManPower();
			groundBattleSpawnReport.OpponentAdditionalMultipliers[sideIndex] = new GroundBattleSpawnReportAdditionalMultiplier();
			string healthMultiplierPropertyName = string.Format(SimulationProperties.StarSystem.GroundBattleOpponentTroopsMaxHealthMultiplier, names[sideIndex]);
			float baseHealthMultiplier = defender.GetPropertyValue(healthMultiplierPropertyName);
			groundBattleSpawnReport.OpponentAdditionalMultipliers[sideIndex].BaseHealthMultiplier = baseHealthMultiplier;
			string damageMultiplierPropertyName = string.Format(SimulationProperties.StarSystem.GroundBattleOpponentTroopsDamageMultiplier, names[sideIndex]);
			float baseDamageMultiplier = defender.GetPropertyValue(damageMultiplierPropertyName);
			groundBattleSpawnReport.OpponentAdditionalMultipliers[sideIndex].BaseDamageMultiplier = baseDamageMultiplier;
			// Each strategy's effects are added to the defender, and the defender is refreshed and
			// read. The strategy's effect on manpower is its capped init minus the base init. For
			// example, a total of 300, a base init of 200 and a strategy limit of 250 give an
			// additional 50.
			for (int strategyIndex = 0; strategyIndex < groundBattleSpawnReport.AvailableStrategies[sideIndex].Length; strategyIndex++)
			{
				StaticString name = groundBattleSpawnReport.AvailableStrategies[sideIndex][strategyIndex].Name;
				GroundBattleStrategyDefinition strategyDefinition = null;
				if (strategyDefinitions.TryGetValue(name, out strategyDefinition))
				{
					for (int effectIndex = 0; effectIndex < strategyDefinition.EffectDescriptors.Length; effectIndex++)
					{
						defender.AddDescriptor(strategyDefinition.EffectDescriptors[effectIndex], false);
					}
					defender.Refresh(true);
					float manpowerLimit = defender.GetPropertyValue(string.Format(SimulationProperties.StarSystem.GroundBattleOpponentManpowerLimit, names[sideIndex]));
					float manpowerLimitBonus = defender.GetPropertyValue(string.Format(SimulationProperties.StarSystem.GroundBattleOpponentManpowerLimitBonus, names[sideIndex]));
					manpowerLimit += manpowerLimitBonus;
					float strategyInitManpower = Math.Min(manpowerLimit, groundBattleSpawnReport.OpponentTotalManPowers[sideIndex]);
					int[] baseTroopTypeInitCounts = groundBattleSpawnReport.OpponentTroopTypeInitCounts[sideIndex];
					float baseInitManpower = groundBattleSpawnReport.OpponentInitManPowers[sideIndex];
					float additionalManpower = strategyInitManpower - baseInitManpower;
					// The limit bonus is recorded under the strategy name only when it is
					// non-zero.
					if (manpowerLimitBonus != 0f)
					{
						groundBattleSpawnReport.OpponentAdditionalInitManpower[sideIndex].AdditionalManpowerLimitByStrategies.Add(name, manpowerLimitBonus);
					}
					// Defender strategies can also convert population into manpower. Permanent
					// conversions are capped by population, and temporary ones by what remains.
					// Example: population 10, permanent count 4 at rate 5 gives +20 with 6 left. A
					// temporary count of 8 is capped to 6, and at rate 3 gives +18.
					if (sideIndex == defenderIndex)
					{
						int remainingPopulation = (int)defender.GetPropertyValue(SimulationProperties.StarSystem.Population);
						float permanentConversionRate = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationToManpowerPermanentConversionRate);
						int permanentConversionCount = (int)defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationPermanentConversionCount);
						permanentConversionCount = Math.Min(permanentConversionCount, remainingPopulation);
						additionalManpower += (float)permanentConversionCount * permanentConversionRate;
						remainingPopulation -= permanentConversionCount;
						float temporaryConversionRate = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationToManpowerTemporaryConversionRate);
						int temporaryConversionCount = (int)defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationTemporaryConversionCount);
						temporaryConversionCount = Math.Min(temporaryConversionCount, remainingPopulation);
						additionalManpower += (float)temporaryConversionCount * temporaryConversionRate;
					}
					// Non-zero extra manpower is converted into units with the same weight share,
					// cost and floor as the base counts. A negative amount therefore yields zero
					// or negative counts.
					if (additionalManpower != 0f)
					{
						groundBattleSpawnReport.OpponentAdditionalInitManpower[sideIndex].AdditionalManpowerByStrategies.Add(name, additionalManpower);
						int[] additionalUnitCounts = new int[GroundBattle.TroopTypeCount];
						for (int additionalTroopTypeIndex = 0; additionalTroopTypeIndex < troopTypeNames.Length; additionalTroopTypeIndex++)
						{
							string staticString = troopTypeNames[additionalTroopTypeIndex];
							float additionalWeightShare = groundBattleSpawnReport.OpponentTroopTypeWeights[sideIndex][additionalTroopTypeIndex] / groundBattleSpawnReport.OpponentTroopTypeTotalWeight[sideIndex];
							float additionalTroopTypeManpower = additionalManpower * additionalWeightShare;
							float additionalTroopTypeManpowerCost = opponentEmpires[sideIndex].GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeManpowerCost, staticString));
							int additionalUnitCount = Mathf.FloorToInt(additionalTroopTypeManpower / additionalTroopTypeManpowerCost);
							additionalUnitCounts[additionalTroopTypeIndex] = additionalUnitCount;
						}
						groundBattleSpawnReport.OpponentAdditionalInitCounts[sideIndex].AdditionalUnitsByStrategies.Add(name, additionalUnitCounts);
					}
					float strategyHealthMultiplier = defender.GetPropertyValue(healthMultiplierPropertyName);
					// The multiplier is stored only when the strategy changed it from the base
					// value read for this side.
					if (strategyHealthMultiplier != baseHealthMultiplier)
					{
						groundBattleSpawnReport.OpponentAdditionalMultipliers[sideIndex].HealthMultiplierByStrategies.Add(name, strategyHealthMultiplier);
					}
					float strategyDamageMultiplier = defender.GetPropertyValue(damageMultiplierPropertyName);
					if (strategyDamageMultiplier != baseDamageMultiplier)
					{
						groundBattleSpawnReport.OpponentAdditionalMultipliers[sideIndex].DamageMultiplierByStrategies.Add(name, strategyDamageMultiplier);
					}
					// Bombardment properties are formatted with the other side's name, so a
					// strategy of one side is recorded with the damage aimed at its opponent.
					float minimumBombardment = defender.GetPropertyValue(string.Format(SimulationProperties.StarSystem.GroundBattleBombardmentOpponentDamagesMin, names[otherSideIndex]));
					float maximumBombardment = defender.GetPropertyValue(string.Format(SimulationProperties.StarSystem.GroundBattleBombardmentOpponentDamagesMax, names[otherSideIndex]));
					// The minimum is stored only together with a non-zero maximum;
					// CanHaveBombardment relies on the maximum entries.
					if (maximumBombardment != 0f)
					{
						groundBattleSpawnReport.OpponentAdditionalMultipliers[sideIndex].MinimumBombardmentByStrategies.Add(name, minimumBombardment);
						groundBattleSpawnReport.OpponentAdditionalMultipliers[sideIndex].MaximumBombardmentByStrategies.Add(name, maximumBombardment);
					}
					float improvementDestructionProbability = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleBombardmentImprovementDestructionProbability);
					if (improvementDestructionProbability != 0f)
					{
						groundBattleSpawnReport.OpponentAdditionalMultipliers[sideIndex].ImprovementsDestructionByStrategies.Add(name, improvementDestructionProbability);
					}
					float populationDestructionProbability = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleBombardmentPopulationDestructionProbability);
					if (populationDestructionProbability != 0f)
					{
						groundBattleSpawnReport.OpponentAdditionalMultipliers[sideIndex].PopulationDestructionByStrategies.Add(name, populationDestructionProbability);
					}
					// Both strategy descriptor types are removed after each strategy, so the next
					// strategy starts without the previous one's effects.
					defender.RemoveDescriptorByType(GroundBattle.AttackerStrategyDescriptorType);
					defender.RemoveDescriptorByType(GroundBattle.DefenderStrategyDescriptorType);
				}
			}
		}
		// The strategy descriptors saved before the loop are added back to the defender.
		if (attackerStrategyDescriptors.Count > 0)
		{
			for (int attackerDescriptorIndex = 0; attackerDescriptorIndex < attackerStrategyDescriptors.Count; attackerDescriptorIndex++)
			{
				defender.AddDescriptor(attackerStrategyDescriptors[attackerDescriptorIndex], false);
			}
		}
		if (defenderStrategyDescriptors.Count > 0)
		{
			for (int defenderDescriptorIndex = 0; defenderDescriptorIndex < defenderStrategyDescriptors.Count; defenderDescriptorIndex++)
			{
				defender.AddDescriptor(defenderStrategyDescriptors[defenderDescriptorIndex], false);
			}
		}
		// The saved base values are written back and the defender is refreshed, so the system ends
		// in its prior state and only the report keeps the computed figures.
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromEmpire, previousAttackerManpowerLimitFromEmpire);
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromFleets, previousAttackerManpowerLimitFromFleets);
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromGhosts, previousAttackerManpowerLimitFromGhosts);
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleDefenderManpowerLimitFromGhosts, previousDefenderManpowerLimitFromGhosts);
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerOwnership, previousAttackerOwnership);
		defender.Refresh(true);
		return groundBattleSpawnReport;
	}

	/// <summary>
	/// Writes every field in a fixed order, widening floats to doubles. Unpack must read in exactly
	/// this order. Array sizes come from GroundBattle.OpponentCount and GroundBattle.TroopTypeCount
	/// rather than from the arrays, so every array must be at least that long.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			writer.Write((double)this.OpponentInitManPowers[i]);
		}
		for (int j = 0; j < GroundBattle.OpponentCount; j++)
		{
			writer.Write((double)this.OpponentTotalManPowers[j]);
		}
		for (int k = 0; k < GroundBattle.OpponentCount; k++)
		{
			writer.Write((double)this.OpponentManPowerLimits[k]);
		}
		for (int l = 0; l < GroundBattle.OpponentCount; l++)
		{
			for (int m = 0; m < GroundBattle.TroopTypeCount; m++)
			{
				writer.Write(this.OpponentTroopTypeInitCounts[l][m]);
			}
		}
		for (int n = 0; n < GroundBattle.OpponentCount; n++)
		{
			this.OpponentAdditionalInitCounts[n].Pack(writer);
		}
		for (int num = 0; num < GroundBattle.OpponentCount; num++)
		{
			this.OpponentAdditionalInitManpower[num].Pack(writer);
		}
		for (int num2 = 0; num2 < GroundBattle.OpponentCount; num2++)
		{
			this.OpponentAdditionalMultipliers[num2].Pack(writer);
		}
		for (int num3 = 0; num3 < GroundBattle.OpponentCount; num3++)
		{
			for (int num4 = 0; num4 < GroundBattle.TroopTypeCount; num4++)
			{
				writer.Write((double)this.OpponentTroopTypeWeights[num3][num4]);
			}
		}
		for (int num5 = 0; num5 < GroundBattle.OpponentCount; num5++)
		{
			writer.Write((double)this.OpponentTroopTypeTotalWeight[num5]);
		}
		// Strategy arrays vary in length, so each side's array is preceded by its count.
		for (int num6 = 0; num6 < GroundBattle.OpponentCount; num6++)
		{
			GroundBattleSpawnReportAvailableStrategy[] availableStrategies = this.AvailableStrategies[num6];
			writer.Write(availableStrategies.Length);
			for (int num7 = 0; num7 < availableStrategies.Length; num7++)
			{
				availableStrategies[num7].Pack(writer);
			}
		}
		for (int num8 = 0; num8 < GroundBattle.OpponentCount; num8++)
		{
			writer.Write((double)this.OpponentManpowerLimitsFromGhosts[num8]);
		}
	}

	/// <summary>
	/// Reads the layout written by Pack in the same order, converting doubles back to floats. All
	/// fixed-size arrays are allocated here, and the nested objects read their own parts.
	/// </summary>
	public void Unpack(BinaryReader reader)
	{
		this.OpponentInitManPowers = new float[GroundBattle.OpponentCount];
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			this.OpponentInitManPowers[i] = (float)reader.ReadDouble();
		}
		this.OpponentTotalManPowers = new float[GroundBattle.OpponentCount];
		for (int j = 0; j < GroundBattle.OpponentCount; j++)
		{
			this.OpponentTotalManPowers[j] = (float)reader.ReadDouble();
		}
		this.OpponentManPowerLimits = new float[GroundBattle.OpponentCount];
		for (int k = 0; k < GroundBattle.OpponentCount; k++)
		{
			this.OpponentManPowerLimits[k] = (float)reader.ReadDouble();
		}
		this.OpponentTroopTypeInitCounts = new int[GroundBattle.OpponentCount][];
		for (int l = 0; l < GroundBattle.OpponentCount; l++)
		{
			this.OpponentTroopTypeInitCounts[l] = new int[GroundBattle.TroopTypeCount];
			for (int m = 0; m < GroundBattle.TroopTypeCount; m++)
			{
				this.OpponentTroopTypeInitCounts[l][m] = reader.ReadInt32();
			}
		}
		this.OpponentAdditionalInitCounts = new GroundBattleSpawnReportAdditionalUnitCount[GroundBattle.OpponentCount];
		for (int n = 0; n < GroundBattle.OpponentCount; n++)
		{
			this.OpponentAdditionalInitCounts[n] = new GroundBattleSpawnReportAdditionalUnitCount();
			this.OpponentAdditionalInitCounts[n].Unpack(reader);
		}
		this.OpponentAdditionalInitManpower = new GroundBattleSpawnReportAdditionalManPower[GroundBattle.OpponentCount];
		for (int num = 0; num < GroundBattle.OpponentCount; num++)
		{
			this.OpponentAdditionalInitManpower[num] = new GroundBattleSpawnReportAdditionalManPower();
			this.OpponentAdditionalInitManpower[num].Unpack(reader);
		}
		this.OpponentAdditionalMultipliers = new GroundBattleSpawnReportAdditionalMultiplier[GroundBattle.OpponentCount];
		for (int num2 = 0; num2 < GroundBattle.OpponentCount; num2++)
		{
			this.OpponentAdditionalMultipliers[num2] = new GroundBattleSpawnReportAdditionalMultiplier();
			this.OpponentAdditionalMultipliers[num2].Unpack(reader);
		}
		this.OpponentTroopTypeWeights = new float[GroundBattle.OpponentCount][];
		for (int num3 = 0; num3 < GroundBattle.OpponentCount; num3++)
		{
			this.OpponentTroopTypeWeights[num3] = new float[GroundBattle.TroopTypeCount];
			for (int num4 = 0; num4 < GroundBattle.TroopTypeCount; num4++)
			{
				this.OpponentTroopTypeWeights[num3][num4] = (float)reader.ReadDouble();
			}
		}
		this.OpponentTroopTypeTotalWeight = new float[GroundBattle.OpponentCount];
		for (int num5 = 0; num5 < GroundBattle.OpponentCount; num5++)
		{
			this.OpponentTroopTypeTotalWeight[num5] = (float)reader.ReadDouble();
		}
		this.AvailableStrategies = new GroundBattleSpawnReportAvailableStrategy[GroundBattle.OpponentCount][];
		for (int num6 = 0; num6 < GroundBattle.OpponentCount; num6++)
		{
			int strategyCount = reader.ReadInt32();
			// A negative count is rejected before any strategy is read, since it cannot come from
			// Pack.
			if (strategyCount < 0)
			{
				throw new InvalidDataException("Invalid available strategy count.");
			}
			List<GroundBattleSpawnReportAvailableStrategy> readStrategies = new List<GroundBattleSpawnReportAvailableStrategy>();
			for (int num8 = 0; num8 < strategyCount; num8++)
			{
				GroundBattleSpawnReportAvailableStrategy groundBattleSpawnReportAvailableStrategy = new GroundBattleSpawnReportAvailableStrategy();
				groundBattleSpawnReportAvailableStrategy.Unpack(reader);
				readStrategies.Add(groundBattleSpawnReportAvailableStrategy);
			}
			this.AvailableStrategies[num6] = readStrategies.ToArray();
		}
		this.OpponentManpowerLimitsFromGhosts = new float[GroundBattle.OpponentCount];
		for (int num9 = 0; num9 < GroundBattle.OpponentCount; num9++)
		{
			this.OpponentManpowerLimitsFromGhosts[num9] = (float)reader.ReadDouble();
		}
	}

	/// <summary>
	/// Fills one weight per troop type for each side from that side's empire property, formatted
	/// with the troop type name, and sums them per side. For example, weights 2, 1 and 1 give a
	/// total of 4. The defender's weights come from the defender system's empire.
	/// </summary>
	public void ComputeTroopTypeWeights(Empire attackerEmpire, ColonizedStarSystem defender)
	{
		string[] names = Enum.GetNames(typeof(GroundBattleTroopType));
		Empire[] opponentEmpires = new Empire[]
		{
			attackerEmpire,
			defender.Empire
		};
		this.OpponentTroopTypeWeights = new float[GroundBattle.OpponentCount][];
		this.OpponentTroopTypeTotalWeight = new float[GroundBattle.OpponentCount];
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			Empire empire = opponentEmpires[i];
			this.OpponentTroopTypeWeights[i] = new float[names.Length];
			this.OpponentTroopTypeTotalWeight[i] = 0f;
			for (int j = 0; j < names.Length; j++)
			{
				string staticString = names[j];
				this.OpponentTroopTypeWeights[i][j] = empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeManpowerWeight, staticString));
				this.OpponentTroopTypeTotalWeight[i] += this.OpponentTroopTypeWeights[i][j];
			}
		}
	}
}
