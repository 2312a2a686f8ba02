/// <summary>
/// Where an entity action is in its life: initialized, running (Main), waiting for the server's
/// termination signal, terminating, then finalized.
/// </summary>
public enum EntityActionState
{
	None,
	Initialized,
	Main,
	WaitingForTerminationSignal,
	Terminating,
	Finalized
}
