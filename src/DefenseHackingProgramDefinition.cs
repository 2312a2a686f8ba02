/*
 * Restricts defense program targets to colonized star systems owned by the launching empire,
 * adding a failure flag for the first rule broken. It generates plain defense programs.
 */
using System.Collections.Generic;
using Cyrotor;

public class DefenseHackingProgramDefinition : HackingProgramDefinition
{
	public override HackingTargetType TargetType => HackingTargetType.ColonizedStarSystem;

	public override bool CheckTarget(Empire initiator, IHackingProgramTarget target, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckTarget(initiator, target, failureInfos))
		{
			return false;
		}
		// The base target check runs first, and any failure there returns before a colony rule is
		// tested.
		if (!(target is ColonizedStarSystem colonizedStarSystem))
		{
			FailureInfo.Add(FailureFlags.ProgramTargetMustBeAColony, failureInfos);
			return false;
		}
		if (colonizedStarSystem.Empire != initiator)
		{
			FailureInfo.Add(FailureFlags.MustOwnProgramTarget, failureInfos);
			return false;
		}
		return true;
	}

	public override HackingProgram GenerateProgram(GameEntityGUID guid, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
	{
		return new DefenseHackingProgram(guid, this, initiator, target, context);
	}
}
