/*
 * Reports the result of a ground battle and lets the player accept or refuse a replay. Only the
 * GUIDs of the battle and the empire are stored and serialized. The GroundBattle and Empire
 * properties resolve them lazily through services and cache the results. Bind captures the GUIDs,
 * the war-exhaustion difference and the replay timer. Load subscribes to the battle's finished and
 * replay-timer events and copies the report, and Unload reverses both. AcceptReplay and
 * RefuseReplay post at most one replay order between them. When the replay timer expires, the
 * notification refuses the replay automatically for the local player's empire.
 */
using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationGroundBattleReport : GuiNotification
{
	private GroundBattle groundBattle;
	private GameEntityGUID groundBattleGUID;
	private Empire empire;
	private GameEntityGUID empireGUID;
	/// <summary>
	/// The first call to AcceptReplay or RefuseReplay sets this flag, and later calls then do
	/// nothing. The flag is not serialized.
	/// </summary>
	private bool groundBattleReplayHandled;

	/// <summary>
	/// Invoked when the battle finishes in any state other than the three abort states. A null
	/// value means no listener.
	/// </summary>
	public Action HonorGainChanged;

	public bool IsReplayTimeLimited { get; private set;}
	public float ReplayTimerDuration { get; private set; }
	public double ReplayTimerStart { get; private set; }

	public override bool HasLocation { get { return this.GroundBattle != null; } }
	public override bool HardEndTurnBlocker
	{
		get
		{
			// End of turn stays blocked while the battle can still be replayed.
			return this.GroundBattle != null && this.GroundBattle.CanBeReplayed;
		}
	}

	public GroundBattle GroundBattle
	{
		get
		{
			// The battle is resolved from the repository on first read and then cached. If the
			// service or the entry is missing, it stays null and the lookup is retried on the next
			// read.
			if (groundBattle == null)
			{
				var gameServerInterface = Services.GetService<IGroundBattleRepositoryService>();
				if (gameServerInterface != null)
				{
					gameServerInterface.TryGetValue(groundBattleGUID, out groundBattle);
				}
			}
			return groundBattle;
		}
	}

	public Empire Empire
	{
		get
		{
			// Resolved and cached in the same way as GroundBattle, using empireGUID.
			if (empire == null)
			{
				var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				if (gameEntityRepositoryService != null)
				{
					gameEntityRepositoryService.TryGetValue(empireGUID, out empire);
				}
			}
			return empire;
		}
	}
	public GroundBattleBattleReport BattleReport { get; private set; }
	public float WarExhaustTrendDifference { get; private set; }

	public NotificationGroundBattleReport()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<GroundBattleReportNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		var eventGroundBattleReport = gameEvent as EventGroundBattleReport;
		if (eventGroundBattleReport == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}

		// Only GUIDs are kept. This lets a deserialized notification resolve the objects again
		// through the lazy properties.
		this.groundBattleGUID = eventGroundBattleReport.GroundBattle.GUID;
		// This is a direct cast, so an event empire of another type throws instead of giving null.
		var eventEmpire = (Empire)eventGroundBattleReport.Empire;
		empireGUID = eventEmpire.GUID;
		WarExhaustTrendDifference = eventGroundBattleReport.WarExhaustTrendDifference;

		// This reads the battle through the lazy property, using the GUID just stored.
		// ReplayTimeLimit is an absolute game time: a limit of 130 at time 100 gives a duration of
		// 30.
		IsReplayTimeLimited = this.GroundBattle.ReplayTimeLimit > 0;
		if (IsReplayTimeLimited)
		{
			ReplayTimerStart = Game.Time;
			ReplayTimerDuration = (float)(this.GroundBattle.ReplayTimeLimit - ReplayTimerStart);
		}

		return true;
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		// Load fails when the battle cannot be resolved or has no report yet.
		if (this.GroundBattle == null || this.GroundBattle.BattleReport == null)
		{
			return false;
		}

		this.GroundBattle.OnGroundBattleFinished += GroundBattle_OnGroundBattleFinished;
		this.GroundBattle.OnGroundBattleReplayTimerFinished += GroundBattle_OnGroundBattleReplayTimerFinished;
		// Unload sets BattleReport back to null.
		this.BattleReport = this.GroundBattle.BattleReport;
		return true;
	}

	public override void Unload()
	{
		if(this.GroundBattle != null)
		{
			this.GroundBattle.OnGroundBattleFinished -= GroundBattle_OnGroundBattleFinished;
			this.GroundBattle.OnGroundBattleReplayTimerFinished -= GroundBattle_OnGroundBattleReplayTimerFinished;
		}
		this.BattleReport = null;
		base.Unload();
	}

	public override string GetTitle()
	{
		// An invalid notification is dismissed here, and its title is empty.
		if (DismissIfInvalid())
		{
			return string.Empty;
		}
		GroundBattleOpponent thirdPartyOpponent;
		// For an empire that IsEmpireThirdParty reports as a third party, the alternate
		// description names both the attacker and the defender.
		if (this.GroundBattle.IsEmpireThirdParty(this.Empire, out thirdPartyOpponent))
		{
			GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.GroundBattle.DisplayedAttackerEmpire);
			GuiEmpire guiEmpire2 = Gui.GuiWrapperProviderService.GetGuiEmpire(this.GroundBattle.DefenderEmpire);
			return Gui.Localize(this.guiElement.AltDescription,
				guiEmpire.GetLeaderAndFaction(this.Empire, false, true),
				guiEmpire2.GetLeaderAndFaction(this.Empire, false, true),
				Gui.HighlightText(this.GroundBattle.DefenderNode.LocalizedName)
				);
		}
		// isPlayerAttacking is true when the attacker is not the local player. In that case the
		// attacker's leader for the attacking fleet is shown; otherwise the defender's leader for
		// the defended system is shown.
		bool isPlayerAttacking = this.GroundBattle.AttackerEmpire != Gui.PlayerEmpire;
		Empire displayedEmpire = isPlayerAttacking ? this.GroundBattle.DisplayedAttackerEmpire : this.GroundBattle.DefenderEmpire;
		GuiEmpire guiEmpire3 = Gui.GuiWrapperProviderService.GetGuiEmpire(displayedEmpire);
		string text;
		if (isPlayerAttacking)
		{
			text = Gui.ColorizeText(guiEmpire3.GetLeaderAndFaction(this.GroundBattle.AttackerFleetGUID, Gui.PlayerEmpire, false, false), guiEmpire3.Empire.DefaultColor);
		}
		else
		{
			text = Gui.ColorizeText(guiEmpire3.GetLeaderAndFaction(this.GroundBattle.DefenderColonizedStarSystemGUID, Gui.PlayerEmpire, false, false), guiEmpire3.Empire.DefaultColor);
		}
		return Gui.Localize(this.guiElement.Description, text, Gui.HighlightText(this.GroundBattle.DefenderNode.LocalizedName));
	}

	public override void ShowLocation()
	{
		if (this.GroundBattle != null && this.GroundBattle.DefenderNode != null)
		{
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.GroundBattle.DefenderNode.GalaxyPosition);
		}
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Saved data is matched against this key string, so changing it changes what is read back.
		this.groundBattleGUID = serializer.SerializeAttribute<GameEntityGUID>("GroundBattleGUI", groundBattleGUID);
		empireGUID = serializer.SerializeAttribute<GameEntityGUID>("EmpireGUID", empireGUID);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}

	public bool DismissIfInvalid()
	{
		// Each of these four values is used by GetTitle, so a missing one dismisses the
		// notification instead.
		if (this.GroundBattle == null || this.GroundBattle.DefenderNode == null || this.GroundBattle.AttackerEmpire == null || this.GroundBattle.DefenderEmpire == null)
		{
			Dismiss();
			return true;
		}
		return false;
	}

	public float GetReplayTimeLeftRatio()
	{
		if (IsReplayTimeLimited && ReplayTimerDuration > 0.0f)
		{
			// Same ratio as the outcome timer. For example, with a start of 100, a duration of 30
			// and the time at 110, the result is 1 - 10/30 ≈ 0.67.
			return 1f - (float)((Game.Time - ReplayTimerStart) / ReplayTimerDuration);
		}
		return 0f;
	}
	
	public void AcceptReplay()
	{
		if (groundBattleReplayHandled)
		{
			return;
		}

		// The second argument is false here and true in RefuseReplay. That flag is the only
		// difference between the two orders.
		var replayOrder = new OrderReplayGroundBattle(GroundBattle.GUID, false);
		Gui.GetActivePlayerController().PostOrder(replayOrder);

		var notificationService = Gui.GuiNotificationService;
		// Only accepting toggles the notification off; refusing leaves it in place.
		notificationService.ToggleGuiNotification(this, false);

		groundBattleReplayHandled = true;
	}

	public void RefuseReplay()
	{
		if (groundBattleReplayHandled)
		{
			return;
		}

		var replayOrder = new OrderReplayGroundBattle(this.GroundBattle.GUID, true);
		Gui.GetActivePlayerController().PostOrder(replayOrder);
		
		groundBattleReplayHandled = true;
	}

	private void GroundBattle_OnGroundBattleFinished(GroundBattle groundBattle)
	{
		switch (groundBattle.State)
		{
			// These abort states dismiss the notification. Every other finished state notifies
			// HonorGainChanged instead.
			case GroundBattleState.Aborted_ColonizedStarSystemNotExistingAnymore:
			case GroundBattleState.Aborted_DiplomaticRelationChange:
			case GroundBattleState.Aborted_AttackerEliminated:
				Dismiss();
				break;
			default:
				if (HonorGainChanged != null)
				{
					HonorGainChanged();
				}

				break;
		}
	}

	private void GroundBattle_OnGroundBattleReplayTimerFinished(GroundBattle groundBattle)
	{
		// The automatic refusal happens only on the local player's notification, and only when
		// that empire is the battle's ReplayEmpire.
		if (Gui.PlayerEmpire != this.Empire)
		{
			return;
		}
		if(groundBattle.ReplayEmpire != this.Empire)
		{
			return;
		}
		RefuseReplay();
	}
}
