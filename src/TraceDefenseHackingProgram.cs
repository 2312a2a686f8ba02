/*
 * Defense hacking program built from a TraceDefenseHackingProgramDefinition. Its constructors
 * defer to the base, and LoadGame returns false without running the base load.
 */
using Cyrotor.Unity.Framework;

public class TraceDefenseHackingProgram : DefenseHackingProgram
{
    private static readonly InterpreterContext interpreterContext = new InterpreterContext();

    public TraceDefenseHackingProgram(GameEntityGUID guid, TraceDefenseHackingProgramDefinition definition, Empire initiator, IHackingProgramTarget target, HackingProgramContext context) : base(guid, definition, initiator, target, context)
    {
    }

    protected TraceDefenseHackingProgram()
    {
    }

    public override bool LoadGame(Game game)
    {
        return false;
    }
}
