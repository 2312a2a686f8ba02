/*
 * Read side of the diplomatic contract repository. It finds a contract by GUID, or the proposed or
 * active contract between a proposing and a receiving empire. Each lookup uses the Try pattern
 * with an out parameter. It raises events when the repository's content or a contract's state
 * changes.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IDiplomaticContractRepositoryService : IService
{
	event EventHandler<DiplomaticContractRepositoryChangeEventArgs> DiplomaticContractRepositoryChange;

	event EventHandler<DiplomaticContractStateChangeEventArgs> DiplomaticContractStateChange;

	bool TryGetValue(GameEntityGUID guid, out DiplomaticContract diplomaticContract);

	bool TryGetProposedDiplomaticContract(Empire empireWhichProposes, Empire empireWhichReceives, out DiplomaticContract diplomaticContract);

	bool TryGetActiveDiplomaticContract(Empire empireWhichProposes, Empire empireWhichReceives, out DiplomaticContract diplomaticContract);
}
