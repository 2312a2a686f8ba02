/*
 * A sleep that lasts at most the current turn: it keeps every wake-up rule of the base action but
 * cancels itself at each client end turn.
 */
using Cyrotor;

public class SleepForThisTurnFleetAction : SleepFleetAction
{
	public static readonly StaticString ActionDefinitionReference = "SleepForThisTurnFleetAction";

	public SleepForThisTurnFleetAction(ulong entityActionID, SleepFleetActionDefinition definition, Fleet initiator)
		: base(entityActionID, definition, initiator)
	{
	}

	protected SleepForThisTurnFleetAction()
	{
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		CancelAction();
	}
}
