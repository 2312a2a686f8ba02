/*
 * Defines a star-system action that starts a siege on a colonized system over time, with no
 * context. CanBeExecuted requires the base checks plus at least one contender. A contender is a
 * fleet docked at the system's node that is alive, foreign and not automated, meets the XML
 * prerequisites on the initiator fleet, is allowed to siege by its displayed empire's diplomacy,
 * and is visible to the defending empire. CheckInitiator rejects lost systems, systems already
 * carrying the besieged tag, and systems with allied defensive power in orbit. GetContenders
 * yields matches lazily, so CanFindAnyContender stops at the first visible one.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;


[XmlRoot("SiegeStarSystemAction")]
[XmlType("SiegeStarSystemAction")]
public class SiegeStarSystemActionDefinition : StarSystemActionDefinition
{
	#region Constants

	/// <summary>
	/// A system whose simulation object carries this tag is refused by CheckInitiator with
	/// SiegeInProgress.
	/// </summary>
	public static readonly StaticString BesiegedSystemTag = (StaticString)"BesiegedColonizedStarSystem";

	#endregion

	#region Serialized fields

	/// <summary>
	/// Each element name maps to a prerequisite type, so the XML can mix path, interpreter and
	/// technology prerequisites in one array, all evaluated against the attacking fleet.
	/// </summary>
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisiteOnInitiatorFleet")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisiteOnInitiatorFleet")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisiteOnInitiatorFleet")]
	public Cyrotor.Unity.Framework.Prerequisite[] XmlSerializablePrerequisitesOnFleet { get; protected set; }

	#endregion

	#region Properties

	public Cyrotor.Unity.Framework.Prerequisite[] PrerequisitesOnFleet
	{
		get { return this.XmlSerializablePrerequisitesOnFleet; }
	}

	#endregion

	#region Overrides

	public override bool IsContextNeeded
	{
		get { return false; }
	}

	public override bool IsAbleToFindAvailableContexts
	{
		get { return false; }
	}

	public override bool ActionOverTime
	{
		get { return true; }
	}


	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(initiator is ColonizedStarSystem))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a ColonizedStarSystem.");
			return null;
		}

		EntityAction entityAction = new SiegeStarSystemAction(entityActionID, this, (ColonizedStarSystem)initiator);
		return entityAction;
	}

	public override bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		if (!base.CanBeExecuted(initiator, context, failureInfos, flag))
			return false;

		ColonizedStarSystem starSystem = initiator as ColonizedStarSystem;
		Game.AssertNotNull(starSystem);

		if (!this.CanFindAnyContender(starSystem))
			return false;

		return true;
	}

	/// <summary>
	/// Iterator: each docked fleet is checked only as the caller enumerates. No failure list is
	/// passed, so the reasons a fleet is rejected are dropped.
	/// </summary>
	public IEnumerable<Fleet> GetContenders(ColonizedStarSystem defendingSystem)
	{
		for (int fleetIndex = 0; fleetIndex < defendingSystem.Node.DockedEntities.Count; fleetIndex++)
		{
			Fleet fleet = defendingSystem.Node.DockedEntities[fleetIndex];

			if (this.CheckContender(defendingSystem, fleet, null))
			{
				yield return fleet;
			}
		}
	}

	public bool CanFindAnyContender(ColonizedStarSystem defendingSystem)
	{
		foreach (Fleet attackerFleet in this.GetContenders(defendingSystem))
		{
			if (attackerFleet == null || attackerFleet.IsDestroyed)
				continue;
			// Fleet visibility below 1 for the defending empire means the system does not see that
			// fleet, so it cannot count as a contender.
			if ((int)attackerFleet.Visibility[defendingSystem.Empire] < 1)
				continue;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Rejects null, destroyed, same-empire and automated fleets before evaluating prerequisites,
	/// then defers to the diplomacy of the fleet's displayed empire.
	/// </summary>
	public bool CheckContender(ColonizedStarSystem defendingSystem, Fleet attackerFleet, List<FailureInfo> failureInfos = null)
	{
		// Own entity
		if (attackerFleet == null || attackerFleet.IsDestroyed || attackerFleet.Empire == defendingSystem.Empire)
		{
			return false;
		}

		if (attackerFleet.IsAutomated)
		{
			return false;
		}

		if (this.PrerequisitesOnFleet != null)
		{
			// The fleet's simulation object is both the prerequisite target and the registered
			// interpreter context, so interpreter prerequisites read the fleet's properties.
			Cyrotor.Unity.Framework.PrerequisiteContext prerequisiteContext = new Cyrotor.Unity.Framework.PrerequisiteContext(attackerFleet.SimulationObject);
			prerequisiteContext.InterpreterContext.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, attackerFleet.SimulationObject);
			List<StaticString> fakeDependencies = new List<StaticString>();
			for (int fakeDependencyIndex = 0; fakeDependencyIndex < this.PrerequisitesOnFleet.Length; fakeDependencyIndex++)
			{
				Cyrotor.Unity.Framework.Prerequisite fakeDependency = this.PrerequisitesOnFleet[fakeDependencyIndex];
				// The first failing prerequisite adds its flags and content and stops the check,
				// so later prerequisites are not evaluated.
				if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(prerequisiteContext, fakeDependency, ref fakeDependencies))
				{
					FailureInfo.AddFlags(fakeDependency.Flags, failureInfos, fakeDependency.PrerequisiteContent);
					return false;
				}
			}
		}

		DepartmentOfForeignAffairs departmentOfForeignAffairs = attackerFleet.DisplayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
		// If the displayed empire has no foreign affairs agency, diplomacy does not block the
		// siege.
		if (departmentOfForeignAffairs != null && !departmentOfForeignAffairs.CanSiege(defendingSystem, failureInfos))
		{
			return false;
		}

		return true;
	}

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		Game.LogError("{0} cannot build a context as it does not use one.", this.GetType());
		return null;
	}

	#endregion

	#region Checks

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos, flag))
		{
			return false;
		}

		ColonizedStarSystem starSystem = initiator as ColonizedStarSystem;
		Game.AssertNotNull(starSystem);

		// Only Lost is rejected here; every other state passes this test.
		if (starSystem.State == StarSystemState.Lost)
		{
			FailureInfo.Add(FailureFlags.StarSystemStateIsntColony, failureInfos);
			return false;
		}

		if (starSystem.SimulationObject.Tags.Contains(BesiegedSystemTag))
		{
			FailureInfo.Add(FailureFlags.SiegeInProgress, failureInfos);
			return false;
		}

		// Any allied defensive power in orbit blocks the siege without adding a failure flag.
		if (starSystem.AlliedFleetsInOrbitDefensiveMilitaryPower > 0f)
			return false;

		return true;
	}

	#endregion
}
