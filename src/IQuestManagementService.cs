using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IQuestManagementService : IService
{
	// Every quest started under this instance ID (one per empire taking part).
	List<Quest> GetQuestsByInstanceId(ulong questInstanceID);
}
