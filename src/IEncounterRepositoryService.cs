/*
 * Holds the game's encounters. It registers and unregisters them, enumerates them, looks one up by
 * GUID with the Try pattern, and announces changes through an event.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IEncounterRepositoryService : IService
{
	event EventHandler<EncounterRepositoryChangeEventArgs> EncounterRepositoryChange;

	IEnumerable<Encounter> Encounters { get; }

	void Register(Encounter instance);

	bool TryGetValue(GameEntityGUID guid, out Encounter encounter);

	void Unregister(Encounter instance);
}
