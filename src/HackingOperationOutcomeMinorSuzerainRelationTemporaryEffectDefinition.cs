/*
 * Narrows the minor-relation outcome to minors that have a major-empire suzerain other than the
 * hacker. It redirects the temporary effect to the minor's relation with that suzerain rather than
 * with the hacker, and passes the suzerain as the additional empire parameter.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class HackingOperationOutcomeMinorSuzerainRelationTemporaryEffectDefinition : HackingOperationOutcomeMinorRelationTemporaryEffectDefinition
{
	public override bool CheckHackingEmpireAndTarget(Empire hackingEmpire, IHackingOperationTarget target, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckHackingEmpireAndTarget(hackingEmpire, target, failureInfos))
		{
			return false;
		}
		ColonizedStarSystem targetSystem = HackingOperation.GetTargetSystem(target);
		Game.AssertNotNull(targetSystem);
		MinorEmpire minorEmpire = targetSystem.Empire as MinorEmpire;
		Game.AssertNotNull(minorEmpire);
		// An owner that is null or not a major empire counts as no suzerain. This runs only after
		// the base checks have confirmed a minor owner.
		if (!(minorEmpire.Owner is MajorEmpire))
		{
			FailureInfo.Add(FailureFlags.MinorEmpireHasNoSuzerain, failureInfos);
			return false;
		}
		if (minorEmpire.Owner == hackingEmpire)
		{
			FailureInfo.Add(FailureFlags.YouAreMinorEmpireSuzerain, failureInfos);
			return false;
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
		// Unlike the base class, the relation wrapper is looked up for the minor's owner. The
		// hacker therefore affects a relationship between two other empires.
		MajorEmpire empire = minorEmpire.Owner as MajorEmpire;
		Game.AssertNotNull(empire);
		return agency.GetMinorRelationSimulationWrapper(empire);
	}

	/// <summary>
	/// Resolves the same suzerain again from the target colony. It asserts rather than reporting
	/// failure, relying on CheckHackingEmpireAndTarget having passed.
	/// </summary>
	protected override Empire GetAdditionalEmpireParameter(HackingOperation hackingOperation)
	{
		ColonizedStarSystem colonyOnTargetNode = hackingOperation.GetColonyOnTargetNode();
		Game.AssertNotNull(colonyOnTargetNode);
		MinorEmpire minorEmpire = colonyOnTargetNode.Empire as MinorEmpire;
		Game.AssertNotNull(minorEmpire);
		MajorEmpire majorEmpire = minorEmpire.Owner as MajorEmpire;
		Game.AssertNotNull(majorEmpire);
		return majorEmpire;
	}
}
