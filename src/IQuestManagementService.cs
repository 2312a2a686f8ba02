using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IQuestManagementService : IService
{
	event EventHandler MetaplotFinished;

	// False while a running quest already uses that target.
	bool IsQuestTargetFree(QuestTargetEntity target);

	// Every quest started under this instance ID (one per empire taking part).
	List<Quest> GetQuestsByInstanceId(ulong questInstanceID);

	// Null when the empire takes no part in that quest instance.
	Quest GetQuestByInstanceIdAndEmpire(ulong questInstanceID, int empireIndex);

	void TryCancelQuest(Empire empire, StaticString questDefinitionName);

	// Returns whether a quest is available for the major empire from that minor empire.
	bool HandleMinorFactionQuestRequest(Empire majorEmpire, MinorEmpire minorEmpire, bool checkOnly);

	void NotifyQuestFinished(ulong questInstanceID);

	void NotifyMetaplotFinished();

	QuestEffect GetEffect(GameEntityGUID effectGUID);

	void AddEffect(GameEntityGUID effectGUID, ulong questInstanceID, StaticString effectName, GameEntityGUID contextGUID);

	void RemoveEffect(GameEntityGUID effectGUID);

	void RemoveEffectsOfQuest(ulong questInstanceID);

	void RemoveMarkersOfQuest(ulong questInstanceID);

	void Register(QuestMarker questMarker);

	void Unregister(QuestMarker questMarker);

	// The markers bound to that target (empty when none).
	List<QuestMarker> GetMarkers(GameEntityGUID targetGUID);

	// Quests are not run from LockExecution until UnlockExecution has run.
	void LockExecution();

	IEnumerator UnlockExecution();
}
