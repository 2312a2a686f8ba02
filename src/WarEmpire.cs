/*
 * Represents one empire's side in a war: its war points, the split of those points by source, and
 * the diplomatic marker it places on each opposing empire. On construction or LoadGame it picks
 * the attacker or defender simulation descriptor for its group role. It adds that descriptor to
 * the diplomacy simulation object this empire keeps for each opponent, and remembers each object
 * so Release can remove it. AddOpponent does the same for a single opponent. TransferWarPoints
 * moves points either way without letting the total go below zero, keeping per-source totals in
 * step.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;


/// <summary>
/// Version 1 added the per-source dictionary to the save; see SerializeElements.
/// </summary>
[SerializationVersion(1u)]
public class WarEmpire : ISerializable
{
	/// <summary>
	/// Keys for warPointsSources naming where war points came from.
	/// </summary>
	public static class Sources
	{
		public static readonly StaticString Debug = "DEBUG";

		public static readonly StaticString SpaceBattle = "%WarExhaustSourceSpaceBattleTitle";

		public static readonly StaticString GroundBattle = "%WarExhaustSourceGroundBattleTitle";

		public static readonly StaticString InfluenceConversion = "%WarExhaustSourceInfluenceConversionTitle";

		public static readonly StaticString Blockade = "%WarExhaustSourceBlockadeTitle";

		public static readonly StaticString BlockadedTradingRoutes = "%WarExhaustSourceBlockadedTradingRoutesTitle";
	}

	/// <summary>
	/// Database names of the simulation descriptors that mark a relation as defender or attacker.
	/// </summary>
	private static readonly StaticString DefenderDescriptorName = "IsWarDefender";

	private static readonly StaticString AttackerDescriptorName = "IsWarAttacker";

	private SimulationDescriptor relationSimulationDescriptor;

	/// <summary>
	/// Saved index, resolved to Empire in LoadGame; -1 means not set.
	/// </summary>
	private int empireIndex = -1;

	private Dictionary<StaticString, float> warPointsSources = new Dictionary<StaticString, float>();

	/// <summary>
	/// Diplomacy simulation objects that received the relation descriptor, kept so Release can
	/// remove it.
	/// </summary>
	private List<SimulationObject> opponentRelationWrappers = new List<SimulationObject>();

	/// <summary>
	/// Requires empire and warGroup. Opponents already present in warInstance receive the relation
	/// descriptor immediately.
	/// </summary>
	public WarEmpire(Empire empire, WarInstance warInstance, WarGroup warGroup)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		if (warGroup == null)
		{
			throw new ArgumentNullException("warGroup");
		}
		this.empireIndex = empire.Index;
		this.Empire = empire;
		this.WarGroup = warGroup;
		this.ApplyRoleDescriptors(warInstance);
	}

	private WarEmpire()
	{
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// Writes the live empire's index when resolved, otherwise the one kept from loading.
		this.empireIndex = serializer.SerializeAttribute<int>("EmpireIndex", (this.Empire != null) ? this.Empire.Index : this.empireIndex);
		this.WarPoints = serializer.SerializeAttribute<float>("WarPoints", this.WarPoints);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Saves from before version 1 have no source breakdown, so the dictionary stays empty for
		// them.
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.warPointsSources = serializer.SerializeElement<StaticString, float>("warPointsSources", this.warPointsSources);
		}
	}

	public Empire Empire { get; private set; }

	public int EmpireIndex
	{
		get
		{
			if (this.Empire == null)
			{
				return -1;
			}
			return this.Empire.Index;
		}
	}

	public WarGroup WarGroup { get; private set; }

	public float WarPoints { get; private set; }

	public Dictionary<StaticString, float> WarPointsSources
	{
		get
		{
			return this.warPointsSources;
		}
	}

	public Color Color
	{
		get
		{
			return this.Empire.Color;
		}
	}

	/// <summary>
	/// Looked up by group role only when nothing is cached and WarGroup is set. Any group that is
	/// not Defender uses the attacker descriptor. A failed lookup is logged and leaves the result
	/// null.
	/// </summary>
	public SimulationDescriptor RelationSimulationDescriptor
	{
		get
		{
			if (this.relationSimulationDescriptor == null && this.WarGroup != null)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				Game.AssertNotNull(database);
				if (this.WarGroup.GroupRole == WarGroup.Role.Defender)
				{
					if (!database.TryGetValue(DefenderDescriptorName, out this.relationSimulationDescriptor))
					{
						Data.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[]
						{
							DefenderDescriptorName
						});
					}
				}
				else if (!database.TryGetValue(AttackerDescriptorName, out this.relationSimulationDescriptor))
				{
					Data.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[]
					{
						AttackerDescriptorName
					});
				}
			}
			return this.relationSimulationDescriptor;
		}
	}

	/// <summary>
	/// A negative saved index is logged and the method returns early, leaving Empire and WarGroup
	/// unset and no descriptors applied.
	/// </summary>
	public void LoadGame(Game game, WarInstance warInstance, WarGroup warGroup)
	{
		if (this.empireIndex < 0)
		{
			Game.LogError("Empire index is negative.", new object[0]);
			return;
		}
		this.Empire = game.Empires[this.empireIndex];
		this.WarGroup = warGroup;
		this.ApplyRoleDescriptors(warInstance);
	}

	/// <summary>
	/// Removes the relation descriptor from each tracked opponent object and forgets them.
	/// </summary>
	public void Release()
	{
		this.Empire = null;
		this.WarGroup = null;
		if (this.RelationSimulationDescriptor != null)
		{
			for (int i = 0; i < this.opponentRelationWrappers.Count; i++)
			{
				this.opponentRelationWrappers[i].RemoveDescriptor(this.RelationSimulationDescriptor);
			}
		}
		this.opponentRelationWrappers.Clear();
	}

	/// <summary>
	/// Adds this side's relation descriptor to one opponent's diplomacy object, tracks it for
	/// Release and refreshes the diplomacy simulation.
	/// </summary>
	public void AddOpponent(WarEmpire warEmpire)
	{
		DepartmentOfForeignAffairs agency = this.Empire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(agency);
		Game.AssertNotNull(this.RelationSimulationDescriptor);
		SimulationObjectWrapper diplomaticEmpireSimulationObject = agency.GetDiplomaticEmpireSimulationObject(warEmpire.empireIndex);
		diplomaticEmpireSimulationObject.AddDescriptor(this.RelationSimulationDescriptor, false);
		this.opponentRelationWrappers.Add(diplomaticEmpireSimulationObject.SimulationObject);
		agency.DiplomacySimulationObject.Refresh(false);
	}

	/// <summary>
	/// The amount is clamped so WarPoints never goes below zero, and the source total records the
	/// clamped amount. Example: with 5 points, a transfer of -8 becomes -5, leaving 0 points and
	/// reducing that source by 5.
	/// </summary>
	public void TransferWarPoints(float amount, StaticString sourceName)
	{
		amount = Math.Max(amount, -this.WarPoints);
		this.WarPoints += amount;
		if (!this.warPointsSources.ContainsKey(sourceName))
		{
			this.warPointsSources[sourceName] = 0f;
		}
		this.warPointsSources[sourceName] += amount;
	}

	/// <summary>
	/// Applies a descriptor's points with the same clamp and scales each source by the fraction
	/// actually applied. Example: with 4 points and a descriptor of -8 split as A -6 and B -2, the
	/// applied amount is -4 and the ratio 0.5, so A gets -3 and B gets -1. A zero total returns
	/// early, which also avoids dividing by zero.
	/// </summary>
	public void TransferWarPoints(WarEmpireDescriptor descriptor)
	{
		if (descriptor.WarPoints == 0f)
		{
			return;
		}
		float appliedWarPoints = Math.Max(descriptor.WarPoints, -this.WarPoints);
		float appliedRatio = appliedWarPoints / descriptor.WarPoints;
		this.WarPoints += appliedWarPoints;
		foreach (KeyValuePair<StaticString, float> warPointsSource in descriptor.WarPointsSources)
		{
			if (!this.warPointsSources.ContainsKey(warPointsSource.Key))
			{
				this.warPointsSources[warPointsSource.Key] = 0f;
			}
			this.warPointsSources[warPointsSource.Key] += warPointsSource.Value * appliedRatio;
		}
	}

	/// <summary>
	/// Finds the group opposing this group's role. If there is one, it marks each opposing empire's
	/// diplomacy object with this side's descriptor and refreshes once after the loop.
	/// </summary>
	private void ApplyRoleDescriptors(WarInstance warInstance)
	{
		WarGroup opponentWarGroup = warInstance.GetOpponentWarGroup(this.WarGroup.GroupRole);
		if (opponentWarGroup != null)
		{
			DepartmentOfForeignAffairs agency = this.Empire.GetAgency<DepartmentOfForeignAffairs>();
			Game.AssertNotNull(agency);
			Game.AssertNotNull(this.RelationSimulationDescriptor);
			for (int i = 0; i < opponentWarGroup.WarEmpires.Count; i++)
			{
				// These asserts catch opponents never loaded and an empire on both sides of the
				// same war.
				Game.Assert(opponentWarGroup.WarEmpires[i].empireIndex != -1, "Invalid EmpireIndex in opponent WarGroup");
				Game.Assert(opponentWarGroup.WarEmpires[i].empireIndex != this.Empire.Index, "Same EmpireIndex in both WarGroups");
				SimulationObjectWrapper diplomaticEmpireSimulationObject = agency.GetDiplomaticEmpireSimulationObject(opponentWarGroup.WarEmpires[i].empireIndex);
				diplomaticEmpireSimulationObject.AddDescriptor(this.RelationSimulationDescriptor, false);
				this.opponentRelationWrappers.Add(diplomaticEmpireSimulationObject.SimulationObject);
			}
			agency.DiplomacySimulationObject.Refresh(false);
		}
	}
}
