/*
 * Definition whose generated programs are backdoor protection defense programs, built from this
 * definition and the given initiator, target and context.
 */
using Cyrotor;

public class BackdoorProtectionDefenseHackingProgramDefinition : DefenseHackingProgramDefinition
{
	public override HackingProgram GenerateProgram(GameEntityGUID guid, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
	{
		return new BackdoorProtectionDefenseHackingProgram(guid, this, initiator, target, context);
	}
}
