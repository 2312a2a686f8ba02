/*
 * Restricts a temporary-effect hacking outcome to star systems owned by a minor empire. The effect
 * is applied to that minor empire's relation with the hacking major empire. Validation runs the
 * base checks, then the minor-owner test, then any diplomatic prerequisites set in XML. GetTarget
 * then supplies the relation simulation wrapper that the inherited temporary-effect logic acts on.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class HackingOperationOutcomeMinorRelationTemporaryEffectDefinition : HackingOperationOutcomeTemporaryEffectDefinition
{
	[XmlAttribute("WarnIfMinorUnknown", typeof(bool))]
	[DefaultValue(false)]
	public bool WarnIfMinorUnknown { get; private set; }

	[XmlElement(Type = typeof(EmpireDiplomaticRelationPointsPrerequisite), ElementName = "PointsPrerequisite")]
	[XmlElement(Type = typeof(EmpireDiplomaticRelationStatePrerequisite), ElementName = "StatePrerequisite")]
	[XmlElement(Type = typeof(EmpireDiplomaticBestRelationPrerequisite), ElementName = "BestRelationPrerequisite")]
	public EmpireDiplomaticRelationPrerequisite[] DiplomacyPrerequisites { get; protected set; }

	public override bool CheckHackingEmpireAndTarget(Empire hackingEmpire, IHackingOperationTarget target, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckHackingEmpireAndTarget(hackingEmpire, target, failureInfos))
		{
			return false;
		}
		ColonizedStarSystem targetSystem = HackingOperation.GetTargetSystem(target);
		Game.AssertNotNull(targetSystem);
		// A system whose owner is not a minor empire fails with the generic Discard flag.
		if (!(targetSystem.Empire is MinorEmpire minorEmpire))
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		if (DiplomacyPrerequisites != null)
		{
			// Prerequisites are checked in their declared order, between the hacker and the minor.
			// The first one that fails reports its own flags and string and ends the check. A null
			// array means there are no prerequisites.
			for (int i = 0; i < DiplomacyPrerequisites.Length; i++)
			{
				EmpireDiplomaticRelationPrerequisite empireDiplomaticRelationPrerequisite = DiplomacyPrerequisites[i];
				if (!empireDiplomaticRelationPrerequisite.Check(hackingEmpire, minorEmpire))
				{
					FailureInfo.AddFlags(empireDiplomaticRelationPrerequisite.Flags, failureInfos, empireDiplomaticRelationPrerequisite.StringValue);
					return false;
				}
			}
		}
		return true;
	}

	protected override SimulationObjectWrapper GetTarget(HackingOperation hackingOperation)
	{
		ColonizedStarSystem colonyOnTargetNode = hackingOperation.GetColonyOnTargetNode();
		Game.AssertNotNull(colonyOnTargetNode);
		MinorEmpire minorEmpire = colonyOnTargetNode.Empire as MinorEmpire;
		Game.AssertNotNull(minorEmpire);
		DepartmentOfForeignAffairs agency = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(agency);
		// The operation's starting empire must be a major empire. The wrapper returned is the one
		// the minor keeps for its relation with that empire.
		MajorEmpire empire = hackingOperation.Start.Empire as MajorEmpire;
		Game.AssertNotNull(empire);
		return agency.GetMinorRelationSimulationWrapper(empire);
	}
}
