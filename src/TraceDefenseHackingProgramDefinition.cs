/// <summary>
/// Definition type for TraceDefenseHackingProgram that adds nothing to its base.
/// </summary>
public class TraceDefenseHackingProgramDefinition : DefenseHackingProgramDefinition
{
	public TraceDefenseHackingProgramDefinition()
	{
	}
}
