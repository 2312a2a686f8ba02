/*
 * Validates and carries out five diplomatic orders sent by this empire: cancelling a faction pact,
 * sending a mood message, updating an attitude, taking ownership of a minor empire and setting a
 * minor empire's relation points. Each order has a preprocessor that returns false with a logged
 * warning to reject it, and a processor coroutine that looks its target up again, logs an error
 * and stops if it is missing, and otherwise applies the change. Targets arrive as empire indices
 * resolved through GetEmpireByIndex; GetOtherEmpireForOrder adds the rule that the target must not
 * be this empire.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

[OrderProcessor(typeof(OrderCancelFactionPact), "CancelFactionPact")]
[OrderProcessor(typeof(OrderMoodMessage), "MoodMessage")]
[OrderProcessor(typeof(OrderUpdateAttitude), "UpdateAttitude")]
[OrderProcessor(typeof(OrderSetMinorOwnership), "SetMinorOwnership")]
[OrderProcessor(typeof(OrderSetMinorRelationPoints), "SetMinorRelationPoints")]
public partial class DepartmentOfForeignAffairs
{
	private Empire GetEmpireByIndex(int empireIndex)
	{
		// The agency's own game is used when set; otherwise the game service's game, if it is a
		// Game.
		Game game = this.Game;
		if (game == null)
		{
			IGameService gameService = Services.GetService<IGameService>();
			game = (gameService != null) ? gameService.Game as Game : null;
		}
		// Any index outside the empire array gives null: with four empires, both -1 and 4 do.
		return (game != null && game.Empires != null && empireIndex >= 0 && empireIndex < game.Empires.Length) ? game.Empires[empireIndex] : null;
	}

	/// <summary>
	/// Another empire than this one, or null (with a logged warning) when the index names none.
	/// </summary>
	private Empire GetOtherEmpireForOrder(Order order, int empireIndex)
	{
		Empire otherEmpire = this.GetEmpireByIndex(empireIndex);
		// Naming this empire counts as invalid, so no order here targets its own sender.
		if (otherEmpire == null || otherEmpire == this.empire)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: invalid empire index {2}", new object[]
			{
				this.empire,
				order.GetType(),
				empireIndex
			});
			return null;
		}
		return otherEmpire;
	}

	private DiplomaticFactionPactEffect GetFactionPactWith(int empireIndex)
	{
		// The first pact whose empire has this index, or null when none does.
		return this.diplomaticFactionPacts.Find(match => match.Empire != null && match.Empire.Index == empireIndex);
	}

	private bool CancelFactionPactPreprocessor(OrderCancelFactionPact order)
	{
		if (this.GetOtherEmpireForOrder(order, order.TargetEmpireIndex) == null)
		{
			return false;
		}
		// Cancelling needs an existing pact with that empire, checked only once the index itself
		// is valid.
		if (this.GetFactionPactWith(order.TargetEmpireIndex) == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: no faction pact with empire #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.TargetEmpireIndex
			});
			return false;
		}
		return true;
	}

	private IEnumerator CancelFactionPactProcessor(OrderCancelFactionPact order)
	{
		// The pact is looked up again here, and its absence is logged as an error rather than a
		// warning.
		DiplomaticFactionPactEffect factionPact = this.GetFactionPactWith(order.TargetEmpireIndex);
		if (factionPact == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: no faction pact with empire #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.TargetEmpireIndex
			});
			yield break;
		}
		// The target is read from the pact before the pact is removed, for the event below.
		Empire targetEmpire = factionPact.Empire;
		this.RemoveFactionPact(factionPact);
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			// The event names the pact's other empire first and this empire second.
			eventService.Notify(new EventFactionPactCancelled(targetEmpire, this.empire));
		}
		yield break;
	}

	private bool MoodMessagePreprocessor(OrderMoodMessage order)
	{
		// An empty message ID is rejected before the target index is checked, so only the message
		// warning is logged.
		if (string.IsNullOrEmpty(order.MoodMessageID))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: no mood message", new object[]
			{
				this.empire,
				order.GetType()
			});
			return false;
		}
		return this.GetOtherEmpireForOrder(order, order.TargetEmpireIndex) != null;
	}

	/// <summary>
	/// The target empire hears the message; this empire is its instigator.
	/// </summary>
	private IEnumerator MoodMessageProcessor(OrderMoodMessage order)
	{
		Empire targetEmpire = this.GetEmpireByIndex(order.TargetEmpireIndex);
		IEventService eventService = Services.GetService<IEventService>();
		// Without a target empire or an event service nothing is sent and nothing is logged.
		if (targetEmpire != null && eventService != null)
		{
			eventService.Notify(new EventDiplomaticMoodMessage(targetEmpire, this.empire, new StaticString(order.MoodMessageID)));
		}
		yield break;
	}

	private bool UpdateAttitudePreprocessor(OrderUpdateAttitude order)
	{
		Empire targetEmpire = this.GetOtherEmpireForOrder(order, order.TargetEmpireIndex);
		if (targetEmpire == null)
		{
			return false;
		}
		// The target is checked first; an invalid index logs that warning and never reaches the
		// attitude check.
		if (string.IsNullOrEmpty(order.AttitudeName))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: no attitude", new object[]
			{
				this.empire,
				order.GetType()
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// The attitude is this empire's toward the target (what the target reads of this empire).
	/// </summary>
	private IEnumerator UpdateAttitudeProcessor(OrderUpdateAttitude order)
	{
		DiplomaticRelation relation = this.GetDiplomaticRelation(this.GetEmpireByIndex(order.TargetEmpireIndex));
		if (relation == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: no relation with empire #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.TargetEmpireIndex
			});
			yield break;
		}
		// The order's annotations go along with the new attitude.
		relation.SetAttitude(new StaticString(order.AttitudeName), order.Annotations);
		yield break;
	}

	private bool SetMinorOwnershipPreprocessor(OrderSetMinorOwnership order)
	{
		// A null result also fails the type test, so an invalid index logs two warnings: the
		// invalid-index one and this one.
		if (!(this.GetOtherEmpireForOrder(order, order.MinorEmpireIndex) is MinorEmpire))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: empire #{2} is not a minor empire", new object[]
			{
				this.empire,
				order.GetType(),
				order.MinorEmpireIndex
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// This empire becomes the minor empire's owner; when a relation state is given, both sides of
	/// the relation take it.
	/// </summary>
	private IEnumerator SetMinorOwnershipProcessor(OrderSetMinorOwnership order)
	{
		MinorEmpire minorEmpire = this.GetEmpireByIndex(order.MinorEmpireIndex) as MinorEmpire;
		if (minorEmpire == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: empire #{2} is not a minor empire", new object[]
			{
				this.empire,
				order.GetType(),
				order.MinorEmpireIndex
			});
			yield break;
		}
		minorEmpire.SetOwner(this.empire, order.OwnershipType);
		// With no relation state given, only the ownership changes.
		if (!StaticString.IsNullOrEmpty(order.RelationState))
		{
			this.SetDiplomaticRelationState(minorEmpire, order.RelationState, true);
			DepartmentOfForeignAffairs minorForeignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
			// The minor empire's side of the relation is set only when it has its own foreign
			// affairs agency.
			if (minorForeignAffairs != null)
			{
				minorForeignAffairs.SetDiplomaticRelationState(this.empire, order.RelationState, true);
			}
		}
		yield break;
	}

	private bool SetMinorRelationPointsPreprocessor(OrderSetMinorRelationPoints order)
	{
		MinorEmpire minorEmpire = this.GetOtherEmpireForOrder(order, order.MinorEmpireIndex) as MinorEmpire;
		// A minor empire without its own foreign affairs agency is rejected, since the processor
		// writes the points through that agency.
		if (minorEmpire == null || minorEmpire.GetAgency<DepartmentOfForeignAffairs>() == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: empire #{2} is not a minor empire with diplomacy", new object[]
			{
				this.empire,
				order.GetType(),
				order.MinorEmpireIndex
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// The points are the minor empire's relation toward this empire.
	/// </summary>
	private IEnumerator SetMinorRelationPointsProcessor(OrderSetMinorRelationPoints order)
	{
		MinorEmpire minorEmpire = this.GetEmpireByIndex(order.MinorEmpireIndex) as MinorEmpire;
		DepartmentOfForeignAffairs minorForeignAffairs = (minorEmpire != null) ? minorEmpire.GetAgency<DepartmentOfForeignAffairs>() : null;
		if (minorForeignAffairs == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: empire #{2} is not a minor empire with diplomacy", new object[]
			{
				this.empire,
				order.GetType(),
				order.MinorEmpireIndex
			});
			yield break;
		}
		minorForeignAffairs.SetMinorRelationPoint(order.RelationPoints, this.empire, true);
		yield break;
	}
}
