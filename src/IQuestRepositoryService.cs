using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The quests of the game, looked up by GUID.
/// </summary>
public interface IQuestRepositoryService : IService, IRepositoryService<Quest>, IEnumerable<Quest>, IEnumerable
{
	bool TryGetValue(GameEntityGUID guid, out Quest quest);

	// The server's running copy of the quest instance; null off the host or once it ended.
	QuestExecutable GetQuestExecutable(ulong questInstanceID);

	// The quests of one empire.
	IEnumerable<Quest> AsEnumerable(int empireIndex);
}
