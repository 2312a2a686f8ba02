/// <summary>
/// Synchronization states reported in state-change events; Unset is the default value.
/// </summary>
public enum SynchronizationState
{
	Unset,
	Undefined,
	Synchronized,
	MethodMismatch,
	TurnMismatch,
	ChecksumMismatch,
	ChecksumMismatchCoolingOffPeriod,
	Rematch
}
