/// <summary>
/// The three outcomes a quest node or step reports for each run: Running keeps it waiting for later
/// events, Success lets QuestExecutable.Execute move on to the next step, and Failure ends the
/// quest as failed.
/// </summary>
public enum QuestExecutionState
{
	Running,
	Success,
	Failure
}
