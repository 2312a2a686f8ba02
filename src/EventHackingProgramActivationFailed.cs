/// <summary>
/// Hacking status event on the target node that keeps the program definition whose activation is
/// reported.
/// </summary>
public class EventHackingProgramActivationFailed : EventHackingStatusChanged
{
	public HackingProgramDefinition ProgramDefinition { get; private set; }

	public EventHackingProgramActivationFailed(Cyrotor.Unity.Game.Empire empire, HackingProgramDefinition definition, GameNode targetNode)
		: base(empire, targetNode)
	{
		this.ProgramDefinition = definition;
	}
}
