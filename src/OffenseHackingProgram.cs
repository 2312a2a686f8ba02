/*
 * Runtime program built by offensive definitions. It stays valid only while the initiator has a
 * non-trace hacking operation through the targeted star system's node. LoadGame subscribes to the
 * hacking service's operation collection changes, and Dispose unsubscribes. Each removed operation
 * triggers a re-scan of the node, which cancels the program when no such operation is left.
 * Activation on a star-system target needs an operation reaching its node, and an allocated
 * program cannot be cancelled by hand.
 */
#region Using declarations

using System.ComponentModel;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Serialization;

#endregion

public class OffenseHackingProgram : HackingProgram
{
	#region Constructors
	public OffenseHackingProgram(GameEntityGUID guid, OffenseHackingProgramDefinition definition, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
		: base(guid, definition, initiator, target, context)
	{
	}

	protected OffenseHackingProgram()
		: base()
	{
	}
	#endregion


	#region Methods
	/// <summary>
	/// The subscription is made only after the base load succeeds; a failed base load leaves the
	/// program unsubscribed.
	/// </summary>
	public override bool LoadGame(Game game)
	{
		if (base.LoadGame(game) == false)
		{
			return false;
		}

		Game.AssertNotNull(this.HackingService);
		this.HackingService.HackingOperationsCollectionChanged += this.HackingService_HackingOperationsCollectionChanged;

		return true;
	}

	public override bool CanBeActivated()
	{
		if (base.CanBeActivated() == false)
		{
			return false;
		}

		ColonizedStarSystem target = this.Target as ColonizedStarSystem;
		if (target != null)
		{
			// Targets that are not star systems skip this reachability requirement.
			HackingOperation hackingOperationWithCurrentStep = this.HackingService.FindFirstOperationReachingNode(this.Initiator, target.NodePosition);
			if (hackingOperationWithCurrentStep == null)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Does not consult the base rule; only the allocation state decides.
	/// </summary>
	public override bool CanBeCancelled(List<FailureInfo> failureInfos = null)
	{
		if (this.IsAllocated)
		{
			FailureInfo.Add(FailureFlags.CannotManuallyCancelAttackPrograms, failureInfos);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Only the first operation yielded is examined, because the loop breaks after one item. If
	/// none is yielded, or the first is a trace, the program is marked unallocated.
	/// </summary>
	protected override void BuildSimulationObject()
	{
		base.BuildSimulationObject();

		if (this.Definition.TargetType == HackingProgramDefinition.HackingTargetType.ColonizedStarSystem)
		{
			ColonizedStarSystem target = this.Target as ColonizedStarSystem;
			
			IHackingService hackingService = Services.GetService<IHackingService>();
			Game.AssertNotNull(hackingService);
			bool noActionPointOperation = true;
			foreach (HackingOperation operation in hackingService.GetEmpireHackingOperationsThroughNode(this.Initiator, target.NodePosition, true))
			{
				if (operation.IsTraceOperation == false)
				{
					noActionPointOperation = false;
				}
				break;
			}

			if (noActionPointOperation == true)
			{
				this.SetAllocated(false);
			}
		}
	}

	/// <summary>
	/// Unsubscribing before base disposal stops the handler from running on a disposed program; the
	/// null check covers a program that never finished LoadGame.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (this.HackingService != null)
		{
			this.HackingService.HackingOperationsCollectionChanged -= this.HackingService_HackingOperationsCollectionChanged;
		}

		base.Dispose(disposing);
	}
	#endregion


	#region Callbacks reactions
	/// <summary>
	/// The completed operation itself is not used. The method re-scans every operation through the
	/// target's node and cancels this program once no non-trace operation remains.
	/// </summary>
	protected virtual void OnHackingOperationComplete(HackingOperation completedOperation)
	{
		ColonizedStarSystem target = this.Target as ColonizedStarSystem;
		if (target != null)
		{
			GameNode node = target.Node;
			if (node != null)
			{
				bool nodeIsKnown = false;
				foreach (HackingOperation operation in this.HackingService.GetEmpireHackingOperationsThroughNode(this.Initiator, node.NodePosition, false))
				{
					if (operation.IsTraceOperation == false)
					{
						nodeIsKnown = true;
						break;
					}
				}

				if (nodeIsKnown == false)
				{
					this.HackingService.CancelHackingProgram(this);
				}
			}
		}
	}
	#endregion


	#region Callback handlers
	/// <summary>
	/// Only removals count as completions; additions and refreshes are ignored.
	/// </summary>
	private void HackingService_HackingOperationsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (e.Action == CollectionChangeAction.Remove)
		{
			HackingOperation hackingOperation = e.Element as HackingOperation;
			Game.AssertNotNull(hackingOperation);

			this.OnHackingOperationComplete(hackingOperation);
		}
	}
	#endregion
}
