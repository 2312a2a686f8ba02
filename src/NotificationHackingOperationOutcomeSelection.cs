/*
 * Lets the local player choose the outcome of a hacking operation on a game node. Only the GUIDs
 * of the operation and the empire are stored and serialized; the properties resolve them lazily
 * through services and cache the results. The timer values are read live from the operation rather
 * than kept here. Load subscribes to the operation's outcome-timer and finalization events.
 * Finalization dismisses the notification, and the timer ending posts an outcome for the local
 * player. End of turn stays blocked until the operation is finalized or can no longer be found.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;

public class NotificationHackingOperationOutcomeSelection : NotificationOnGameNode
{
	private HackingOperation hackingOperation;
	private GameEntityGUID hackingOperationGUID;

	private Empire empire;
	private GameEntityGUID empireGUID;
	
	public NotificationHackingOperationOutcomeSelection()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<HackingOperationOutcomeSelectionNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}
	public HackingOperation HackingOperation
	{
		get
		{
			// If the service is missing, this returns null without caching. A null lookup result
			// is also retried on the next read.
			if (hackingOperation == null)
			{
				IHackingService hackingService = Services.GetService<IHackingService>();
				if (hackingService == null)
					return null;

				hackingOperation = hackingService.GetHackingOperationByGUID(hackingOperationGUID);
			}
			return hackingOperation;
		}
	}
	public Empire Empire
	{
		get
		{
			if (empire == null)
			{
				var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				if (gameEntityRepositoryService == null)
					return null;

				// A failed lookup logs a warning and leaves the empire null, so the next read
				// tries again.
				if (!gameEntityRepositoryService.TryGetValue(empireGUID, out empire))
				{
					Gui.LogWarning("Failed to retrieve entity #{0}", new object[]
					{
						empireGUID
					});
				}
			}
			return empire;
		}
	}
	public override bool IsDismissible
	{
		get
		{
			// The notification can be dismissed once the operation is gone or finalized.
			// HardEndTurnBlocker is the inverse of this.
			if (this.HackingOperation == null || this.HackingOperation.IsFinalized)
			{
				return true;
			}
			return false;
		}
	}
	public override bool HardEndTurnBlocker
	{
		get
		{
			return !IsDismissible;
		}
	}

	public bool IsTimeLimited
	{
		get
		{
			return this.HackingOperation != null && this.HackingOperation.OutcomeTimeLimit > 0;
		}
	}

	public float TimerDuration
	{
		get
		{
			// OutcomeTimeLimit is an absolute game time, so a start of 100 and a limit of 130 give
			// a duration of 30. Without an operation, the duration is 0.
			return this.HackingOperation != null ? (float)(this.HackingOperation.OutcomeTimeLimit - this.HackingOperation.OutcomeTimerStart) : 0;
		}
	}

	public double TimerStart
	{
		get
		{
			return this.HackingOperation != null ? this.HackingOperation.OutcomeTimerStart : 0;
		}
	}

	public override string GetTitle()
	{
		// Trace operations use the raw title key with "Trace" appended.
		if (this.HackingOperation.IsTraceOperation)
			return Gui.Localize(GetRawTitle() + "Trace", new string[]
			{
				Gui.HighlightText(this.GameNode.LocalizedName),
				this.InstigatorToString
			});

		return base.GetTitle();
	}
	public override string GetDescription()
	{
		if (this.HackingOperation.IsTraceOperation)
			return Gui.Localize(GetRawTitle() + "Trace", new string[]
			{
				Gui.HighlightText(this.GameNode.LocalizedName),
				this.InstigatorToString
			});

		return base.GetDescription();
	}
	public float GetTimeLeftRatio()
	{
		// This uses the operation's own start time. For example, at time 115 with a start of 100
		// and a duration of 30, the ratio is 0.5.
		if (IsTimeLimited && TimerDuration > 0.0f)
		{
			return 1f - (float)((Game.Time - TimerStart) / TimerDuration);
		}
		return 0f;
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventHackingOperationOutcomeSelection eventHackingOperationOutcomeSelection = gameEvent as EventHackingOperationOutcomeSelection;
		if (eventHackingOperationOutcomeSelection == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// Only GUIDs are kept; HackingOperation and Empire resolve the objects on demand.
		this.hackingOperationGUID = eventHackingOperationOutcomeSelection.HackingOperation.GUID;
		// This is a direct cast, so an event empire of another type throws.
		this.empireGUID = ((Empire)eventHackingOperationOutcomeSelection.Empire).GUID;
		return true;
	}
	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		if (this.HackingOperation == null)
		{
			// Load fails when the operation cannot be resolved, so no handlers are attached.
			return false;
		}

		this.HackingOperation.OnHackingOperationOutcomeTimerFinished += HackingOperation_OnHackingOperationOutcomeTimerFinished;
		this.HackingOperation.OnFinalized += HackingOperation_OnFinalized;
		return true;
	}
	public override void Unload()
	{
		if(this.HackingOperation != null)
		{
			this.HackingOperation.OnHackingOperationOutcomeTimerFinished -= HackingOperation_OnHackingOperationOutcomeTimerFinished;
			this.HackingOperation.OnFinalized -= HackingOperation_OnFinalized;
		}
		base.Unload();
	}

	public override Texture2D GetImage()
	{
		// The path starts from the large icon. "Trace" is appended for trace operations, and
		// "HomeSystem" when the target is a major empire's BestSystem. If no dynamic texture
		// exists for the resulting path, the base image is used.
		string path = this.guiElement.Icons[Gui.ImageSize.Large];
		if (this.HackingOperation.IsTraceOperation)
		{
			path += "Trace";
		}
		else if (this.HackingOperation.TargetSystem != null && this.HackingOperation.TargetSystem.Empire is MajorEmpire)
		{
			DepartmentOfTheInterior agency = this.HackingOperation.TargetSystem.Empire.GetAgency<DepartmentOfTheInterior>();
			if (agency.BestSystem != null && this.HackingOperation.TargetSystem.GUID == agency.BestSystem.GUID)
				path += "HomeSystem";
		}

		Texture2D dynTexture = AgeManager.Instance.FindDynamicTexture(path, true, false);
		if (dynTexture != null)
		{
			return dynTexture;
		}
		return base.GetImage();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		hackingOperationGUID = serializer.SerializeAttribute<GameEntityGUID>("HackingOperationGUID", this.hackingOperationGUID);
		empireGUID = serializer.SerializeAttribute<GameEntityGUID>("EmpireGUID", empireGUID);
	}

	private void HackingOperation_OnHackingOperationOutcomeTimerFinished()
	{
		// Only the notification of the local player's empire submits an outcome when the timer
		// ends.
		if (this.Empire != Gui.PlayerEmpire)
			return;

		// Nothing is posted for an operation that is already finalized.
		if (this.HackingOperation.IsFinalized)
			return;

		StaticString outcome, hackingProgramClassName;
		// The operation supplies both the outcome and the hacking program class name that the
		// order needs.
		HackingOperation.GetSelectedOrBestValidOutcome(out outcome, out hackingProgramClassName);

		// If there is no outcome, an error is logged and no order is sent.
		if (StaticString.IsNullOrEmpty(outcome))
		{
			Game.LogError("{0} has no outcomes available...", this);
			return;
		}

		OrderSelectHackingOperationOutcome orderSelectHackingOperationOutcome = new OrderSelectHackingOperationOutcome(this.hackingOperationGUID, outcome, hackingProgramClassName, true);

		// The order is posted through the active player controller, not through the empire's own
		// client.
		Gui.GetActivePlayerController().PostOrder(orderSelectHackingOperationOutcome);
	}

	private void HackingOperation_OnFinalized(object sender, EventArgs e)
	{
		this.Dismiss();
	}
}
