/*
 * Shows the choice of outcome for a ground battle and tracks a countdown for that choice. Bind
 * starts the timer, Load subscribes to the battle's outcome-timer event, and Unload removes that
 * subscription. When the timer ends, the local player's notification posts whatever outcome the
 * attacker's department of defense has recorded. Once that order is processed, the notification
 * dismisses itself if IsDismissible allows it.
 */
using Cyrotor.Unity.Gui;

public class NotificationGroundBattleOutcomeSelection : NotificationOnGroundBattleOutcome
{
	public override bool IsDismissible
	{
		get
		{
			// If the battle or its attacker is missing, the notification can be dismissed instead
			// of doing the lookup below.
			if (this.GroundBattle == null || this.GroundBattle.AttackerEmpire == null)
			{
				return true;
			}
			DepartmentOfDefense agency = this.GroundBattle.AttackerEmpire.GetAgency<DepartmentOfDefense>();
			Gui.AssertNotNull(agency);
			// The outcome is read from the attacker empire's department of defense, keyed by the
			// battle GUID. A null or empty selection gives true.
			return string.IsNullOrEmpty(agency.GetSelectedGroundBattleOutcome(this.GroundBattle.GUID));
		}
	}

	public override bool HardEndTurnBlocker
	{
		get
		{
			// End of turn is blocked exactly when the notification cannot be dismissed.
			return !IsDismissible;
		}
	}

	public bool IsTimeLimited { get; protected set; }

	public float TimerDuration { get; protected set; }

	public double TimerStart { get; private set; }

	public NotificationGroundBattleOutcomeSelection()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<GroundBattleOutcomeSelectionNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public float GetTimeLeftRatio()
	{
		if (IsTimeLimited && TimerDuration > 0.0f)
		{
			// For example, with a start of 100, a duration of 30 and Game.Time at 115, the result
			// is 1 - 15/30 = 0.5.
			return 1f - (float)((Game.Time - TimerStart) / TimerDuration);
		}
		return 0f;
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventGroundBattleOutcomeSelection eventGroundBattleOutcomeSelection = gameEvent as EventGroundBattleOutcomeSelection;
		if (eventGroundBattleOutcomeSelection == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// A limit of zero or less means no timer, and TimerStart and TimerDuration keep their
		// earlier values.
		IsTimeLimited = this.GroundBattle.OutcomeTimeLimit > 0.0;
		if (IsTimeLimited)
		{
			TimerStart = Game.Time;
			// The limit is an absolute game time, so the duration is what remains from now. A
			// limit of 130 at time 100 gives 30.
			TimerDuration = (float)(this.GroundBattle.OutcomeTimeLimit - TimerStart);
		}
		return true;
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		if (this.GroundBattle == null)
		{
			return false;
		}
		// Unload removes this handler, so Load and Unload must stay paired.
		this.GroundBattle.OnGroundBattleOutcomeTimerFinished += GroundBattle_OnGroundBattleOutcomeTimerFinished;
		return true;
	}

	public override void Unload()
	{
		if (this.GroundBattle != null)
		{
			this.GroundBattle.OnGroundBattleOutcomeTimerFinished -= GroundBattle_OnGroundBattleOutcomeTimerFinished;
		}
		base.Unload();
	}

	private void GroundBattle_OnGroundBattleOutcomeTimerFinished(GroundBattle groundBattle)
	{
		// Only the notification of the local player's empire posts an order.
		if (this.Empire != Gui.PlayerEmpire)
		{
			return;
		}
		DepartmentOfDefense agency = this.Empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(agency);
		var outcome = agency.GetSelectedGroundBattleOutcome(this.GroundBattle.GUID);
		// Nothing is sent when no outcome has been selected.
		if (Cyrotor.StaticString.IsNullOrEmpty(outcome))
		{
			return;
		}
		OrderSelectGroundBattleOutcome order = new OrderSelectGroundBattleOutcome(this.Empire.Index, this.GroundBattle.GUID, outcome, true);
		// OnOrderProcessed runs after the order is handled and then checks IsDismissible again.
		this.Empire.PlayerControllers.Client.PostOrder(order, OnOrderProcessed);
	}

	private void OnOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		if (IsDismissible)
		{
			Dismiss();
		}
	}
}
