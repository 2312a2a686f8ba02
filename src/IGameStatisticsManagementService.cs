/*
 * Keeps end-game summaries, with events for collection changes and for finished loading, and takes
 * a statistics Snapshot for a given turn.
 */
using System;
using System.ComponentModel;
using Cyrotor.Unity.Framework;

public interface IGameStatisticsManagementService : IService
{
	event EventHandler<CollectionChangeEventArgs> EndGameSummariesCollectionChange;

	event EventHandler FinishedLoadingEndGameSummaries;

	Snapshot Snapshot { get; }

	void LoadEndGameSummaries();

	void SaveEndGameSummary(EndGameSummary endGameSummary);

	Snapshot TakeSnapshot(int turn);
}
