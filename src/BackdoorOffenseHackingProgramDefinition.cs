/*
 * Definition for backdoor offense programs that blocks direct use: the launch check fails for any
 * arguments without adding failure info, and generating a program yields null.
 */
using System.Collections.Generic;
using Cyrotor;

public class BackdoorOffenseHackingProgramDefinition : OffenseHackingProgramDefinition
{
	public override bool CanBeLaunched(Empire initiator, IHackingProgramTarget target, HackingProgramContext context = null, bool checkContext = false, List<FailureInfo> failureInfos = null)
	{
		return false;
	}

	public override HackingProgram GenerateProgram(GameEntityGUID guid, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
	{
		return null;
	}
}
