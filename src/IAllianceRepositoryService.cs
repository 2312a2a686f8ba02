/*
 * Service contract for the game's alliances. It can be enumerated over every alliance and finds an
 * empire's alliance or one by GUID. It creates, refreshes and destroys alliances, with a notify
 * flag on creation and destruction, and raises an event when the collection changes. For a
 * diplomatic contract, it takes a lock on the alliances involved and releases it later through a
 * separate call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IAllianceRepositoryService : IService, IEnumerable<Alliance>
{
	event CollectionChangeEventHandler OnAllianceCollectionChange;

	int AllianceCount { get; }

	int MaxEmpiresPerAlliance { get; }

	bool CanCreateAlliance { get; }

	Alliance FindAllianceOf(Cyrotor.Unity.Game.Empire empire);

	bool TryGetAlliance(GameEntityGUID guid, out Alliance alliance);

	StaticString GetAllianceGuiElement();

	Alliance CreateAlliance(GameEntityGUID guid, AllianceGuiElement allianceGuiElement, bool isTeam, bool notify);

	void DestroyAlliance(Alliance alliance, bool notify);

	void RefreshAlliance(Alliance alliance);

	// An alliance taking part in a pending contract is locked until the contract is answered.
	bool IsAllianceLocked(DiplomaticContract contract);

	void GetLockOnAlliances(DiplomaticContract contract);

	void ReleaseLockOnAlliances(DiplomaticContract contract);
}
