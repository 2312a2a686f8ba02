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

	// Tries to start the quests whose tags match for the empires (only the named quest when a name
	// is given); the context entity and event, when given, are what the quest is about. Returns
	// whether a quest started (or, with checkOnly, could start).
	bool TryTriggerQuests(Tags tags, Empire[] empires, StaticString questDefinitionName, IGameEntity context, Cyrotor.Unity.Event.GameEvent triggeringEvent, bool ignoreProbability, bool checkOnly);

	// Tries to start the tutorials whose tags and start keys match for the empire.
	bool TryTriggerTutorials(Tags tags, Empire empire);

	// Sends the instructions the executable gathered to the clients.
	void PostInstructions(QuestExecutable questExecutable);

	// Schedules the quests the executable asked to start.
	void ActivateTriggers(QuestExecutable questExecutable);

	void Unregister(QuestExecutable questExecutable);

	// Quests are not run from LockExecution until UnlockExecution has run.
	void LockExecution();

	IEnumerator UnlockExecution();
}
