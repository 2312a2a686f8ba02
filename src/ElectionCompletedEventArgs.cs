/*
 * Carries the senate election result to handlers of an election-completed event.
 */
using System;

public class ElectionCompletedEventArgs : EventArgs
{
	public ElectionCompletedEventArgs(ElectionResult senateElectionResult)
	{
		this.SenateElectionResult = senateElectionResult;
	}

	public ElectionResult SenateElectionResult { get; private set; }
}
