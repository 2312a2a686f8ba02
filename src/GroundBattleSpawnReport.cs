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
/// Every per-opponent array is indexed 0 for the attacker and 1 for the defender, and per-troop
/// arrays follow the order of GroundBattleTroopType. The Attacker* and Defender* accessors below
/// rely on these indices.
/// </summary>
[SerializationVersion(3u)]
public class GroundBattleSpawnReport : ISerializable
{
	public float[] OpponentInitManPowers;

	public float[] OpponentTotalManPowers;

	public float[] OpponentManPowerLimits;

	public int[][] OpponentTroopTypeInitCounts;

	public float[] OpponentManpowerLimitsFromGhosts;

	public GroundBattleSpawnReportAdditionalUnitCount[] OpponentAdditionalInitCounts;

	public GroundBattleSpawnReportAdditionalManPower[] OpponentAdditionalInitManpower;

	public GroundBattleSpawnReportAdditionalMultiplier[] OpponentAdditionalMultipliers;

	public float[][] OpponentTroopTypeWeights;

	public float[] OpponentTroopTypeTotalWeight;

	public GroundBattleSpawnReportAvailableStrategy[][] AvailableStrategies;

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

	public int[] AttackerTroopTypeInitCounts
	{
		get
		{
			return this.OpponentTroopTypeInitCounts[0];
		}
	}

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
	/// Returns the largest extra count any strategy gives this troop type, or 0 when there are no
	/// strategies or no data.
	/// </summary>
	public int GetBestAdditionalUnits(int opponentIndex, int troopIndex)
	{
		if (this.OpponentAdditionalInitCounts == null)
		{
			return 0;
		}
		int num = 0;
		foreach (KeyValuePair<StaticString, int[]> current in this.OpponentAdditionalInitCounts[opponentIndex].AdditionalUnitsByStrategies)
		{
			int num2 = current.Value[troopIndex];
			if (num2 > num)
			{
				num = num2;
			}
		}
		return num;
	}

	/// <summary>
	/// True when any strategy of this opponent has a positive maximum bombardment.
	/// </summary>
	public bool CanHaveBombardment(int opponentIndex)
	{
		if (this.OpponentAdditionalInitCounts != null)
		{
			foreach (KeyValuePair<StaticString, float> current in this.OpponentAdditionalMultipliers[opponentIndex].MaximumBombardmentByStrategies)
			{
				if (current.Value > 0f)
				{
					return true;
				}
			}
		}
		return false;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	/// <summary>
	/// The version gates keep older saves loadable. Fields missing from them get neutral defaults:
	/// empty additional entries, limits and totals equal to the starting manpower, and zero ghost
	/// limits.
	/// </summary>
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		uint versionNumber = versionProvider.GetVersionNumber();
		this.OpponentInitManPowers = serializer.SerializeElement<float>("OpponentInitManPowers", this.OpponentInitManPowers);
		this.OpponentTroopTypeInitCounts = serializer.SerializeElement<int[]>("OpponentTroopTypeInitCounts", this.OpponentTroopTypeInitCounts);
		this.OpponentAdditionalInitCounts = serializer.SerializeElement<GroundBattleSpawnReportAdditionalUnitCount>("OpponentAdditionalInitCounts", this.OpponentAdditionalInitCounts);
		this.OpponentTroopTypeWeights = serializer.SerializeElement<float[]>("OpponentTroopTypeWeights", this.OpponentTroopTypeWeights);
		this.OpponentTroopTypeTotalWeight = serializer.SerializeElement<float>("OpponentTroopTypeTotalWeight", this.OpponentTroopTypeTotalWeight);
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
				// Old saves stored no limit or total, so starting manpower stands in for both.
				this.OpponentManPowerLimits[j] = this.OpponentInitManPowers[j];
				this.OpponentTotalManPowers[j] = this.OpponentInitManPowers[j];
			}
		}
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
	/// Builds the report for one attack. It temporarily changes the defender system's property base
	/// values and strategy descriptors, then restores them before returning. Any early exit added
	/// between the change and the restore would leave the system altered.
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
		groundBattleSpawnReport.ComputeTroopTypeWeights(attackerEmpire, defender);
		Empire empire = defender.Empire;
		int num = 0;
		int num2 = 1;
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(service);
		SimulationObject[] array = new SimulationObject[GroundBattle.OpponentCount];
		array[num] = attackerDisplayedEmpire.SimulationObject;
		array[num2] = defender.Empire.SimulationObject;
		groundBattleSpawnReport.AvailableStrategies = new GroundBattleSpawnReportAvailableStrategy[GroundBattle.OpponentCount][];
		IDatabase<GroundBattleStrategyDefinition> database = Databases.GetDatabase<GroundBattleStrategyDefinition>(false);
		Game.AssertNotNull(database);
		List<GroundBattleSpawnReportAvailableStrategy>[] array2 = new List<GroundBattleSpawnReportAvailableStrategy>[GroundBattle.OpponentCount];
		for (int j = 0; j < array2.Length; j++)
		{
			array2[j] = new List<GroundBattleSpawnReportAvailableStrategy>();
		}
		GroundBattleStrategyDefinition[] values = database.GetValues();
		List<StaticString> list = new List<StaticString>();
		PrerequisiteContext prerequisiteContext = new PrerequisiteContext();
		InterpreterContext interpreterContext = new InterpreterContext();
		prerequisiteContext.InterpreterContext = interpreterContext;
		interpreterContext.Register((StaticString)"AttackerEmpire", array[num]);
		interpreterContext.Register((StaticString)"DefenderEmpire", array[num2]);
		interpreterContext.Register((StaticString)"DefenderSystem", defender.SimulationObject);
		// Only the first lost system of the attacker at this node is registered for prerequisite
		// scripts.
		foreach (ColonizedStarSystem current in service.GetValues(defender.NodePosition))
		{
			if (current.Empire == attackerEmpire && current.State == StarSystemState.Lost)
			{
				interpreterContext.Register((StaticString)"AttackerLostSystem", current.SimulationObject);
				break;
			}
		}
		for (int l = 0; l < values.Length; l++)
		{
			GroundBattleStrategyDefinition groundBattleStrategyDefinition = values[l];
			// The strategy's Opponent value selects both whose simulation object is checked and
			// which list receives it.
			int num3 = (int)groundBattleStrategyDefinition.Opponent;
			prerequisiteContext.SimulationObject = array[num3];
			PrerequisiteHelper.CheckPrerequisites(prerequisiteContext, groundBattleStrategyDefinition, ref list);
			// Strategies flagged "Discard" are left out entirely. Other failures are kept as
			// FailureFlags, so a listed strategy may still be unusable.
			if (!list.Contains((StaticString)"Discard"))
			{
				GroundBattleSpawnReportAvailableStrategy groundBattleSpawnReportAvailableStrategy = new GroundBattleSpawnReportAvailableStrategy();
				groundBattleSpawnReportAvailableStrategy.Name = groundBattleStrategyDefinition.Name;
				groundBattleSpawnReportAvailableStrategy.FailureFlags = list.ToArray();
				array2[num3].Add(groundBattleSpawnReportAvailableStrategy);
			}
			list.Clear();
		}
		for (int m = 0; m < array2.Length; m++)
		{
			groundBattleSpawnReport.AvailableStrategies[m] = array2[m].ToArray();
		}
		float propertyValue = defender.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
		// A caller-supplied defender total is kept as is. The system and citadel stocks are added
		// only when it is zero or less.
		if (totalManpower[num2] <= 0f)
		{
			totalManpower[num2] += propertyValue;
			if (defender.Citadel != null)
			{
				float propertyValue2 = defender.Citadel.GetPropertyValue(SimulationProperties.Citadel.CitadelManpowerStock);
				totalManpower[num2] += propertyValue2;
			}
		}
		float num4 = 0f;
		for (int n = 0; n < defender.Node.DockedEntities.Count; n++)
		{
			Fleet fleet = defender.Node.DockedEntities[n];
			if (!fleet.IsInvisible)
			{
				// A fleet counts only when both its real and displayed empire match a side, and
				// invisible fleets never count. Only attacking fleets raise the attacker's limit
				// through AdditionalGroundBattleManpowerLimit.
				if (fleet.Empire == attackerEmpire && fleet.DisplayedEmpire == attackerDisplayedEmpire)
				{
					float propertyValue3 = fleet.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
					totalManpower[num] += propertyValue3;
					if (additionalFleetManpower != null)
					{
						// additionalFleetManpower is an output the caller receives. It is
						// accumulated, not reset, so it must start at zero.
						additionalFleetManpower[num] += propertyValue3;
					}
					num4 += fleet.GetPropertyValue(SimulationProperties.Fleet.AdditionalGroundBattleManpowerLimit);
				}
				else if (fleet.Empire == empire && fleet.DisplayedEmpire == empire)
				{
					float propertyValue4 = fleet.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
					totalManpower[num2] += propertyValue4;
					if (additionalFleetManpower != null)
					{
						additionalFleetManpower[num2] += propertyValue4;
					}
				}
			}
		}
		float num5 = 0f;
		float num6 = 0f;
		foreach (ColonizedStarSystem current2 in service.GetValues(defender.NodePosition))
		{
			if (!(current2 == defender))
			{
				if (current2.State == StarSystemState.Ghost)
				{
					// A ghost system allied to both sides is checked for the defender first and
					// adds only to the defender bonus.
					if (DepartmentOfForeignAffairs.HasDiplomaticAbility(current2.Empire, defender.Empire, DiplomaticAbilityDefinition.Names.ProvideBonusDeploymentLimit))
					{
						num6 += current2.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleManpowerLimitBonusForDefendingAllies);
					}
					else if (DepartmentOfForeignAffairs.HasDiplomaticAbility(current2.Empire, attackerDisplayedEmpire, DiplomaticAbilityDefinition.Names.ProvideBonusDeploymentLimit))
					{
						num5 += current2.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleManpowerLimitBonusForAttackingAllies);
					}
				}
			}
		}
		float propertyValue5 = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromEmpire);
		float propertyValue6 = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromFleets);
		float propertyValue7 = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromGhosts);
		float propertyValue8 = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleDefenderManpowerLimitFromGhosts);
		float propertyValue9 = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleAttackerOwnership);
		float propertyValue10 = attackerEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumManpowerPerGroundBattleTurn);
		float num7 = 0f;
		ColonizedStarSystem colonizedStarSystem;
		if (service.TryGetValue(attackerEmpire, defender.NodePosition, out colonizedStarSystem) && colonizedStarSystem.State == StarSystemState.Lost)
		{
			num7 = colonizedStarSystem.GetOwnership();
		}
		// Deployment limit inputs are written as base values so the following refresh recomputes
		// GroundBattleOpponentManpowerLimit for both sides. The previous values were saved above
		// for the restore at the end.
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromEmpire, propertyValue10);
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromFleets, num4);
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromGhosts, num5);
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleDefenderManpowerLimitFromGhosts, num6);
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerOwnership, num7);
		defender.Refresh(true);
		string[] names = Enum.GetNames(typeof(GroundBattleOpponent));
		string[] names2 = Enum.GetNames(typeof(GroundBattleTroopType));
		Empire[] array3 = new Empire[]
		{
			attackerEmpire,
			empire
		};
		groundBattleSpawnReport.OpponentInitManPowers = new float[GroundBattle.OpponentCount];
		groundBattleSpawnReport.OpponentTotalManPowers = new float[GroundBattle.OpponentCount];
		groundBattleSpawnReport.OpponentManPowerLimits = new float[GroundBattle.OpponentCount];
		groundBattleSpawnReport.OpponentManpowerLimitsFromGhosts = new float[GroundBattle.OpponentCount];
		for (int num8 = 0; num8 < GroundBattle.OpponentCount; num8++)
		{
			groundBattleSpawnReport.OpponentManPowerLimits[num8] = defender.GetPropertyValue(string.Format(SimulationProperties.StarSystem.GroundBattleOpponentManpowerLimit, names[num8]));
			groundBattleSpawnReport.OpponentManPowerLimits[num8] += defender.GetPropertyValue(string.Format(SimulationProperties.StarSystem.GroundBattleOpponentManpowerLimitBonus, names[num8]));
			// Starting manpower is total manpower clamped to the deployment limit. The rest stays
			// in TotalManPowers as reserve.
			groundBattleSpawnReport.OpponentInitManPowers[num8] = Math.Min(totalManpower[num8], groundBattleSpawnReport.OpponentManPowerLimits[num8]);
			groundBattleSpawnReport.OpponentTotalManPowers[num8] = totalManpower[num8];
		}
		groundBattleSpawnReport.OpponentManpowerLimitsFromGhosts[0] = num5;
		groundBattleSpawnReport.OpponentManpowerLimitsFromGhosts[1] = num6;
		groundBattleSpawnReport.OpponentTroopTypeInitCounts = new int[GroundBattle.OpponentCount][];
		for (int num9 = 0; num9 < names.Length; num9++)
		{
			Empire empire2 = array3[num9];
			float num10 = groundBattleSpawnReport.OpponentInitManPowers[num9];
			float num11 = num10;
			if (previousTurnManpowers != null)
			{
				// With a previous turn given, only the manpower added since then is converted to
				// troops. The previous counts are then added back, so earlier flooring is never
				// redone.
				num11 -= previousTurnManpowers[num9];
			}
			groundBattleSpawnReport.OpponentTroopTypeInitCounts[num9] = new int[names2.Length];
			for (int num12 = 0; num12 < names2.Length; num12++)
			{
				string staticString = names2[num12];
				// Each type gets manpower in proportion to its weight, and the count is floored by
				// that type's cost. Example: 100 manpower with weights 2, 1 and 1 gives infantry
				// 50; at cost 10 that is 5 units. A zero total weight or a zero cost makes this
				// division non-finite.
				float num13 = groundBattleSpawnReport.OpponentTroopTypeWeights[num9][num12] / groundBattleSpawnReport.OpponentTroopTypeTotalWeight[num9];
				float num14 = num11 * num13;
				float propertyValue11 = empire2.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeManpowerCost, staticString));
				groundBattleSpawnReport.OpponentTroopTypeInitCounts[num9][num12] = Mathf.FloorToInt(num14 / propertyValue11);
				if (previousTurntroopTypeCounts != null)
				{
					groundBattleSpawnReport.OpponentTroopTypeInitCounts[num9][num12] += previousTurntroopTypeCounts[num9][num12];
				}
			}
		}
		groundBattleSpawnReport.OpponentAdditionalInitCounts = new GroundBattleSpawnReportAdditionalUnitCount[names.Length];
		IDatabase<SimulationDescriptor> database2 = Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(database2);
		for (int num15 = 0; num15 < names.Length; num15++)
		{
			groundBattleSpawnReport.OpponentAdditionalInitCounts[num15] = new GroundBattleSpawnReportAdditionalUnitCount();
		}
		List<SimulationDescriptor> list2 = new List<SimulationDescriptor>();
		// Existing strategy descriptors are stashed and removed so that each candidate strategy is
		// measured alone. They are re-added after the loop. Removing them after the loop instead
		// would also erase the stashed ones.
		defender.FillDescriptorListFromType(GroundBattle.AttackerStrategyDescriptorType, ref list2);
		defender.RemoveDescriptorByType(GroundBattle.AttackerStrategyDescriptorType);
		List<SimulationDescriptor> list3 = new List<SimulationDescriptor>();
		defender.FillDescriptorListFromType(GroundBattle.DefenderStrategyDescriptorType, ref list3);
		defender.RemoveDescriptorByType(GroundBattle.DefenderStrategyDescriptorType);
		IDatabase<GroundBattleStrategyDefinition> database3 = Databases.GetDatabase<GroundBattleStrategyDefinition>(false);
		Game.AssertNotNull(database3);
		groundBattleSpawnReport.OpponentAdditionalInitManpower = new GroundBattleSpawnReportAdditionalManPower[GroundBattle.OpponentCount];
		groundBattleSpawnReport.OpponentAdditionalMultipliers = new GroundBattleSpawnReportAdditionalMultiplier[GroundBattle.OpponentCount];
		for (int num16 = 0; num16 < names.Length; num16++)
		{
			// Index of the other side, used for bombardment properties.
			int num17 = (num16 == 0) ? 1 : 0;
			groundBattleSpawnReport.OpponentAdditionalInitManpower[num16] = new GroundBattleSpawnReportAdditionalManPower();
			groundBattleSpawnReport.OpponentAdditionalMultipliers[num16] = new GroundBattleSpawnReportAdditionalMultiplier();
			string propertyName = string.Format(SimulationProperties.StarSystem.GroundBattleOpponentTroopsMaxHealthMultiplier, names[num16]);
			float propertyValue12 = defender.GetPropertyValue(propertyName);
			groundBattleSpawnReport.OpponentAdditionalMultipliers[num16].BaseHealthMultiplier = propertyValue12;
			string propertyName2 = string.Format(SimulationProperties.StarSystem.GroundBattleOpponentTroopsDamageMultiplier, names[num16]);
			float propertyValue13 = defender.GetPropertyValue(propertyName2);
			groundBattleSpawnReport.OpponentAdditionalMultipliers[num16].BaseDamageMultiplier = propertyValue13;
			for (int num18 = 0; num18 < groundBattleSpawnReport.AvailableStrategies[num16].Length; num18++)
			{
				StaticString name = groundBattleSpawnReport.AvailableStrategies[num16][num18].Name;
				GroundBattleStrategyDefinition groundBattleStrategyDefinition2 = null;
				if (database3.TryGetValue(name, out groundBattleStrategyDefinition2))
				{
					for (int num19 = 0; num19 < groundBattleStrategyDefinition2.EffectDescriptors.Length; num19++)
					{
						// Only this strategy's effects are applied, then the system is refreshed
						// so the limit, multiplier and bombardment properties read below reflect
						// it. Both descriptor types are stripped again at the end of this block,
						// so strategies never stack.
						defender.AddDescriptor(groundBattleStrategyDefinition2.EffectDescriptors[num19], false);
					}
					defender.Refresh(true);
					float num20 = defender.GetPropertyValue(string.Format(SimulationProperties.StarSystem.GroundBattleOpponentManpowerLimit, names[num16]));
					float num21 = defender.GetPropertyValue(string.Format(SimulationProperties.StarSystem.GroundBattleOpponentManpowerLimitBonus, names[num16]));
					num20 += num21;
					float num22 = Math.Min(num20, groundBattleSpawnReport.OpponentTotalManPowers[num16]);
					int[] array4 = groundBattleSpawnReport.OpponentTroopTypeInitCounts[num16];
					float num23 = groundBattleSpawnReport.OpponentInitManPowers[num16];
					// This is the extra manpower the strategy brings: the higher limit, capped by
					// total manpower, minus what already deploys. Example: total 120, base init
					// 80, limit with the strategy 100, so 100 - 80 = 20 extra. The value can be
					// negative if the strategy lowers the limit.
					float num24 = num22 - num23;
					if (num21 != 0f)
					{
						groundBattleSpawnReport.OpponentAdditionalInitManpower[num16].AdditionalManpowerLimitByStrategies.Add(name, num21);
					}
					// Only the defender converts population into manpower. The permanent
					// conversion is taken first and the temporary one only from the population
					// that is left. Example: population 10, permanent 4 at rate 2 gives +8,
					// leaving 6. Temporary 8 is capped to 6, and at rate 1 that gives +6.
					if (num16 == num2)
					{
						int num25 = (int)defender.GetPropertyValue(SimulationProperties.StarSystem.Population);
						float propertyValue14 = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationToManpowerPermanentConversionRate);
						int propertyValue15 = (int)defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationPermanentConversionCount);
						propertyValue15 = Math.Min(propertyValue15, num25);
						num24 += (float)propertyValue15 * propertyValue14;
						num25 -= propertyValue15;
						float propertyValue16 = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationToManpowerTemporaryConversionRate);
						int propertyValue17 = (int)defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationTemporaryConversionCount);
						propertyValue17 = Math.Min(propertyValue17, num25);
						num24 += (float)propertyValue17 * propertyValue16;
					}
					if (num24 != 0f)
					{
						groundBattleSpawnReport.OpponentAdditionalInitManpower[num16].AdditionalManpowerByStrategies.Add(name, num24);
						// The extra manpower is split by troop weight and floored per type, as for
						// the initial counts. Strategies with zero extra manpower get no entry, so
						// GetBestAdditionalUnits treats them as 0.
						int[] array5 = new int[GroundBattle.TroopTypeCount];
						for (int num26 = 0; num26 < names2.Length; num26++)
						{
							string staticString = names2[num26];
							float num27 = groundBattleSpawnReport.OpponentTroopTypeWeights[num16][num26] / groundBattleSpawnReport.OpponentTroopTypeTotalWeight[num16];
							float num28 = num24 * num27;
							float propertyValue18 = array3[num16].GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeManpowerCost, staticString));
							int num29 = Mathf.FloorToInt(num28 / propertyValue18);
							array5[num26] = num29;
						}
						groundBattleSpawnReport.OpponentAdditionalInitCounts[num16].AdditionalUnitsByStrategies.Add(name, array5);
					}
					float propertyValue19 = defender.GetPropertyValue(propertyName);
					if (propertyValue19 != propertyValue12)
					{
						groundBattleSpawnReport.OpponentAdditionalMultipliers[num16].HealthMultiplierByStrategies.Add(name, propertyValue19);
					}
					float propertyValue20 = defender.GetPropertyValue(propertyName2);
					if (propertyValue20 != propertyValue13)
					{
						groundBattleSpawnReport.OpponentAdditionalMultipliers[num16].DamageMultiplierByStrategies.Add(name, propertyValue20);
					}
					// Bombardment values are read from the other opponent's property names, since
					// a side's strategy damages its opponent. A strategy is recorded only when its
					// maximum damage is non-zero.
					float propertyValue21 = defender.GetPropertyValue(string.Format(SimulationProperties.StarSystem.GroundBattleBombardmentOpponentDamagesMin, names[num17]));
					float propertyValue22 = defender.GetPropertyValue(string.Format(SimulationProperties.StarSystem.GroundBattleBombardmentOpponentDamagesMax, names[num17]));
					if (propertyValue22 != 0f)
					{
						groundBattleSpawnReport.OpponentAdditionalMultipliers[num16].MinimumBombardmentByStrategies.Add(name, propertyValue21);
						groundBattleSpawnReport.OpponentAdditionalMultipliers[num16].MaximumBombardmentByStrategies.Add(name, propertyValue22);
					}
					float propertyValue23 = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleBombardmentImprovementDestructionProbability);
					if (propertyValue23 != 0f)
					{
						groundBattleSpawnReport.OpponentAdditionalMultipliers[num16].ImprovementsDestructionByStrategies.Add(name, propertyValue23);
					}
					float propertyValue24 = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleBombardmentPopulationDestructionProbability);
					if (propertyValue24 != 0f)
					{
						groundBattleSpawnReport.OpponentAdditionalMultipliers[num16].PopulationDestructionByStrategies.Add(name, propertyValue24);
					}
					// Both descriptor types are removed, not just this side's, so the next
					// strategy starts from the same baseline.
					defender.RemoveDescriptorByType(GroundBattle.AttackerStrategyDescriptorType);
					defender.RemoveDescriptorByType(GroundBattle.DefenderStrategyDescriptorType);
				}
			}
		}
		if (list2.Count > 0)
		{
			for (int num30 = 0; num30 < list2.Count; num30++)
			{
				defender.AddDescriptor(list2[num30], false);
			}
		}
		if (list3.Count > 0)
		{
			for (int num31 = 0; num31 < list3.Count; num31++)
			{
				defender.AddDescriptor(list3[num31], false);
			}
		}
		// These properties are restored to the values read before the base values were
		// overwritten, and the refresh makes the system consistent again for other readers.
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromEmpire, propertyValue5);
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromFleets, propertyValue6);
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromGhosts, propertyValue7);
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleDefenderManpowerLimitFromGhosts, propertyValue8);
		defender.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerOwnership, propertyValue9);
		defender.Refresh(true);
		return groundBattleSpawnReport;
	}

	/// <summary>
	/// The write order here must match Unpack exactly. Floats are widened to double, and every
	/// fixed-size array is assumed to hold OpponentCount by TroopTypeCount entries.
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
		for (int num6 = 0; num6 < GroundBattle.OpponentCount; num6++)
		{
			GroundBattleSpawnReportAvailableStrategy[] array = this.AvailableStrategies[num6];
			// The strategy list is the only variable-length part, so its count is written first.
			writer.Write(array.Length);
			for (int num7 = 0; num7 < array.Length; num7++)
			{
				array[num7].Pack(writer);
			}
		}
		for (int num8 = 0; num8 < GroundBattle.OpponentCount; num8++)
		{
			writer.Write((double)this.OpponentManpowerLimitsFromGhosts[num8]);
		}
	}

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
			int num7 = reader.ReadInt32();
			// A negative count means the stream is corrupt, so reading stops rather than
			// continuing out of step.
			if (num7 < 0)
			{
				throw new InvalidDataException("Invalid available strategy count.");
			}
			List<GroundBattleSpawnReportAvailableStrategy> list = new List<GroundBattleSpawnReportAvailableStrategy>();
			for (int num8 = 0; num8 < num7; num8++)
			{
				GroundBattleSpawnReportAvailableStrategy groundBattleSpawnReportAvailableStrategy = new GroundBattleSpawnReportAvailableStrategy();
				groundBattleSpawnReportAvailableStrategy.Unpack(reader);
				list.Add(groundBattleSpawnReportAvailableStrategy);
			}
			this.AvailableStrategies[num6] = list.ToArray();
		}
		this.OpponentManpowerLimitsFromGhosts = new float[GroundBattle.OpponentCount];
		for (int num9 = 0; num9 < GroundBattle.OpponentCount; num9++)
		{
			this.OpponentManpowerLimitsFromGhosts[num9] = (float)reader.ReadDouble();
		}
	}

	/// <summary>
	/// Fills the per-troop weights and their sum for both sides. It must run before troop counts
	/// are derived, because they divide by the sum.
	/// </summary>
	public void ComputeTroopTypeWeights(Empire attackerEmpire, ColonizedStarSystem defender)
	{
		string[] names = Enum.GetNames(typeof(GroundBattleTroopType));
		Empire[] array = new Empire[]
		{
			attackerEmpire,
			defender.Empire
		};
		this.OpponentTroopTypeWeights = new float[GroundBattle.OpponentCount][];
		this.OpponentTroopTypeTotalWeight = new float[GroundBattle.OpponentCount];
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			Empire empire = array[i];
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
