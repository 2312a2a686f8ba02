/*
 * Defense program placed on an owned colonized star system that decides which incoming hacking
 * operations it can detect and reacts to each detection. On the server, a detection posts an order
 * that starts a counter operation from the colony back along the intruder's route. On the client,
 * it records the encounter for the operation and for any trace operation. LoadGame subscribes to
 * the colony's state changes and Dispose unsubscribes, so losing the colony cancels the program.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class DefenseHackingProgram : HackingProgram
{
	private List<HackingOperation> hackingOperationsCache = new List<HackingOperation>();

	/// <summary>
	/// Null when the target is not a colony. LoadGame and the detection methods assume it is set.
	/// </summary>
	public ColonizedStarSystem ColonizedStarSystem => Target as ColonizedStarSystem;

	public DefenseHackingProgram(GameEntityGUID guid, HackingProgramDefinition definition, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
		: base(guid, definition, initiator, target, context)
	{
	}

	protected DefenseHackingProgram()
	{
	}

	public override bool LoadGame(Game game)
	{
		if (!base.LoadGame(game))
		{
			return false;
		}
		ColonizedStarSystem.OnStarSystemStateChanged += ColonizedStarSystem_OnStarSystemStateChanged;
		return true;
	}

	public bool CanDetectOperation(HackingOperation operation)
	{
		if (operation.Start.NodePosition == ColonizedStarSystem.NodePosition)
		{
			return false;
		}
		Empire empire = operation.Start.Empire;
		// Refused only when neither the operation's starting empire nor the initiator is a major
		// empire.
		if (!(empire is MajorEmpire) && !(Initiator is MajorEmpire))
		{
			return false;
		}
		// An operation this initiator has already traced is not detected again.
		if (HackingService.GetTraceOperation(operation.GUID, Initiator) != null)
		{
			return false;
		}
		if (!(Initiator is MajorEmpire))
		{
			DepartmentOfForeignAffairs departmentOfForeignAffairs = Initiator.GetAgency<DepartmentOfForeignAffairs>();
			if (departmentOfForeignAffairs != null)
			{
				DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empire);
				if (!diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.MinorToMajorHackInitiate))
				{
					return false;
				}
			}
		}
		return true;
	}

	public virtual void ServerOnHackingOperationDetected(HackingOperation operation)
	{
		List<NodePosition> path = new List<NodePosition>();
		path.Add(ColonizedStarSystem.NodePosition);
		bool isOnPath = false;
		// Walks the steps from last to first. Once it finds a move ending at the colony, it
		// appends that move's start and the start of every earlier move. For moves A→B, B→C and
		// C→D with the colony at C, the path is [C, B, A].
		for (int index = operation.Steps.Length - 1; index >= 0; index--)
		{
			if (!(operation.Steps[index] is MoveHackingOperationStep moveHackingOperationStep))
			{
				continue;
			}
			if (moveHackingOperationStep.Position == ColonizedStarSystem.NodePosition)
			{
				isOnPath = true;
			}
			if (isOnPath)
			{
				path.Add(moveHackingOperationStep.StartPosition);
			}
		}
		OrderStartHackingOperation order = new OrderStartHackingOperation(ColonizedStarSystem.GUID, operation.Start.GUID, path.ToArray(), operation.GUID);
		Initiator.PlayerControllers.Server.PostOrder(order);
	}

	public virtual void ClientOnHackingOperationDetected(HackingOperation operation)
	{
		HackingService.AddDefenseHackingProgramEncounter(ColonizedStarSystem.NodePosition, operation, this);
		HackingOperation traceOperation = HackingService.GetTraceOperation(operation.GUID, Initiator);
		if (traceOperation != null)
		{
			HackingService.AddDefenseHackingProgramEncounter(ColonizedStarSystem.NodePosition, traceOperation, this);
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (ColonizedStarSystem != null)
		{
			ColonizedStarSystem.OnStarSystemStateChanged -= ColonizedStarSystem_OnStarSystemStateChanged;
		}
		base.Dispose(disposing);
	}

	private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
	{
		if (ColonizedStarSystem.State == StarSystemState.Lost)
		{
			HackingService.CancelHackingProgram(this);
		}
	}
}
