/*
 * Writing side of the war repository, on top of its read contract. It creates a war instance from
 * attacker and defender empire descriptor lists and destroys one by GUID or by instance. It relays
 * force truce state changes and has hooks for the client end of turn and the server start of turn.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IDiplomaticWarRepositoryControl : IDiplomaticWarRepositoryService
{
	WarInstance CreateWarInstance(GameEntityGUID guid, List<WarEmpireDescriptor> attackerEmpireDescriptors, List<WarEmpireDescriptor> defenderEmpireDescriptors);

	void DestroyWarInstance(GameEntityGUID guid, bool autoUnregister);

	void DestroyWarInstance(WarInstance warInstance, bool autoUnregister);

	void NotifyForceTruceStateChanged(ForceTruce forceTruce);

	void OnClientEndTurn();

	void OnServerBeginTurn();
}
