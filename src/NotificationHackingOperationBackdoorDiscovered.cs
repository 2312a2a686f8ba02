/*
 * Uses a different description when the hacked location holds a defense hacking program started by
 * the local player's empire; otherwise the inherited description is used.
 */
using Cyrotor;

public class NotificationHackingOperationBackdoorDiscovered : NotificationHackingStatusChanged
{
	private static readonly StaticString DescriptionWithProgram = "%NotificationHackingOperationBackdoorDiscoveredDescriptionWithProgram";

	public NotificationHackingOperationBackdoorDiscovered()
	{
	}

	public override string GetDescription()
	{
		Empire localPlayer = Gui.PlayerEmpire;
		// The first matching program decides the result. Programs of other types or from other
		// initiators are skipped.
		for (int iProgram = 0; iProgram < Change.Location.HackingPrograms.Count; iProgram++)
		{
			DefenseHackingProgram program = Change.Location.HackingPrograms[iProgram] as DefenseHackingProgram;
			if (program != null && program.Initiator == localPlayer)
			{
				return Gui.Localize(DescriptionWithProgram);
			}
		}
		return base.GetDescription();
	}
}
