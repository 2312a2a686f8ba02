/// <summary>
/// Offense hacking program that adds nothing to its base; both constructors pass straight through
/// to OffenseHackingProgram.
/// </summary>
public class BackdoorOffenseHackingProgram : OffenseHackingProgram
{
	public BackdoorOffenseHackingProgram(GameEntityGUID guid, BackdoorOffenseHackingProgramDefinition definition, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
		: base(guid, definition, initiator, target, context)
	{
	}

	protected BackdoorOffenseHackingProgram()
	{
	}
}
