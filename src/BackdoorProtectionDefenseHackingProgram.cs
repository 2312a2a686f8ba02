/*
 * Defense program that records each hacking operation it detects on the client and registers
 * itself on that operation as an encountered backdoor protection, then undoes those registrations
 * when disposed. Two parallel lists hold the operations and their GUIDs. Only the GUIDs are saved,
 * and LoadGame rebuilds the operation list from them and registers again. Removals from the entity
 * repository prune both lists so they stay aligned.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;

public class BackdoorProtectionDefenseHackingProgram : DefenseHackingProgram
{
	/// <summary>
	/// Index-aligned with affectedOperations. This is the persisted half, and removal looks up
	/// positions here.
	/// </summary>
	private List<GameEntityGUID> affectedOperationGUIDs = new List<GameEntityGUID>();

	private List<HackingOperation> affectedOperations = new List<HackingOperation>();

	public BackdoorProtectionDefenseHackingProgram(GameEntityGUID guid, BackdoorProtectionDefenseHackingProgramDefinition definition, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
		: base(guid, definition, initiator, target, context)
	{
	}

	protected BackdoorProtectionDefenseHackingProgram()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The operation objects are not serialized; LoadGame resolves them from these GUIDs after
		// load.
		affectedOperationGUIDs = serializer.SerializeElement("AffectedOperationGUIDs", affectedOperationGUIDs);
	}

	public override void ClientOnHackingOperationDetected(HackingOperation operation)
	{
		base.ClientOnHackingOperationDetected(operation);
		affectedOperations.Add(operation);
		affectedOperationGUIDs.Add(operation.GUID);
		operation.AddEncounteredBackdoorProtection(this);
	}

	public override bool LoadGame(Game game)
	{
		if (!base.LoadGame(game))
		{
			return false;
		}
		for (int i = 0; i < affectedOperationGUIDs.Count; i++)
		{
			if (!GameEntityRepositoryService.TryGetValue<HackingOperation>(affectedOperationGUIDs[i], out var operation))
			{
				Game.LogError("Could not retrieve entity#{0}", affectedOperationGUIDs[i]);
				// Stops at the first missing GUID, leaving the earlier entries already registered
				// and added.
				return false;
			}
			operation.AddEncounteredBackdoorProtection(this);
			affectedOperations.Add(operation);
		}
		return true;
	}

	protected override void Dispose(bool disposing)
	{
		for (int i = 0; i < affectedOperations.Count; i++)
		{
			affectedOperations[i].RemoveEncounteredBackdoorProtection(this);
		}
		affectedOperations.Clear();
		affectedOperationGUIDs.Clear();
		base.Dispose(disposing);
	}

	protected override void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
	{
		base.GameEntityRepositoryService_GameEntityRepositoryChange(sender, e);
		if (e.Action != GameEntityRepositoryChangeAction.Remove)
		{
			return;
		}
		int index = affectedOperationGUIDs.IndexOf(e.GameEntityGuid);
		if (index != -1)
		{
			// One index serves both lists because every add and remove touches them together.
			affectedOperations.RemoveAt(index);
			affectedOperationGUIDs.RemoveAt(index);
		}
	}
}
