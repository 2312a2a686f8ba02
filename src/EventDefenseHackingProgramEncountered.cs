using Cyrotor.Unity.Game;

/// <summary>
/// The empire's hacking operation ran into a defense program at a node.
/// </summary>
public class EventDefenseHackingProgramEncountered : EventOnHackingOperation
{
	public EventDefenseHackingProgramEncountered(Empire empire, GameNode gameNode, HackingOperation hackingOperation) : base(empire, gameNode, hackingOperation)
	{
	}
}
