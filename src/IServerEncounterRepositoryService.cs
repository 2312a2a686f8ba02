/*
 * Server service holding encounters: it counts all of them and the active ones, enumerates them,
 * looks one up by entity GUID, and clears them.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IServerEncounterRepositoryService : IService
{
	int ActiveServerEncountersCount { get; }

	void ClearServerEncounters();

	IEnumerator<ServerEncounter> GetEnumerator();

	int ServerEncountersCount { get; }

	bool TryGetValue(GameEntityGUID guid, out ServerEncounter serverEncounter);
}
