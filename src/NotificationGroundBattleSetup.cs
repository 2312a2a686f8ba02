/*
 * Lets an empire pick its strategy (SelectedPlay) before a ground battle and then start the
 * battle. Bind stores the battle and the empire, starts the setup timer and preselects the first
 * strategy available to the empire's side. Load subscribes to three battle events. The battle
 * finishing or its report arriving dismisses the notification. The setup timer ending starts the
 * battle with the current selection for the local player. The notification is never saved:
 * SerializeAttributes marks it obsolete, and Load then refuses it.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationGroundBattleSetup : NotificationBattleSetupCommon
{
	/// <summary>
	/// Set whenever SerializeAttributes runs. Once set, it makes Load return false.
	/// </summary>
	private bool obsolete;
	/// <summary>
	/// Ensures StartBattle posts its strategy order only once.
	/// </summary>
	private bool hasStartedBattle;

	public GroundBattle GroundBattle { get; private set; }
	public Empire Empire { get; private set; }
	public StaticString SelectedPlay { get; set; }

	public override bool IsDismissible
	{
		get
		{
			// The notification becomes dismissible only after the battle has been computed for the
			// current turn.
			return this.GroundBattle != null && this.GroundBattle.HasBeenComputedForThisTurn();
		}
	}

	public override bool HardEndTurnBlocker
	{
		get
		{
			return true;
		}
	}

	public override bool HasLocation
	{
		get { return this.GroundBattle != null; }
	}

	public override bool WatchBattle
	{
		get
		{
			// The value is stored in the application registry under one fixed path, with a default
			// of true, so all setup notifications share it.
			return Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GroundBattleSetupNotificationWindow.WatchGroundBattleToggleRegistryPath, true);
		}
		set
		{
			Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(GroundBattleSetupNotificationWindow.WatchGroundBattleToggleRegistryPath, value);
		}
	}

	public override bool SkipSerialization { get { return true; } }

	public NotificationGroundBattleSetup()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<GroundBattleSetupNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventGroundBattleSetup eventGroundBattleSetup = gameEvent as EventGroundBattleSetup;
		if (eventGroundBattleSetup == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		this.GroundBattle = eventGroundBattleSetup.GroundBattle;
		this.Empire = eventGroundBattleSetup.Empire as Empire;

		// SetupTimeLimit is an absolute game time: a limit of 130 at time 100 gives a duration of
		// 30. A limit of zero or less leaves the timer values untouched.
		IsTimeLimited = this.GroundBattle.SetupTimeLimit > 0;
		if (IsTimeLimited)
		{
			TimerStart = Game.Time;
			TimerDuration = (float)(this.GroundBattle.SetupTimeLimit - TimerStart);
		}

		// Setting the selected strategy to the default by default
		if (this.Empire == this.GroundBattle.DefenderEmpire)
		{
			// AvailableStrategies uses index 0 for the attacker and index 1 for the defender. Any
			// empire that is not the defender gets the attacker list.
			Gui.Assert(this.GroundBattle.SpawnReport.AvailableStrategies[1].Length > 0, "No Defender strategies");
			this.SelectedPlay = this.GroundBattle.SpawnReport.AvailableStrategies[1][0].Name;
		}
		else
		{
			Gui.Assert(this.GroundBattle.SpawnReport.AvailableStrategies[0].Length > 0, "No Attacker strategies");
			this.SelectedPlay = this.GroundBattle.SpawnReport.AvailableStrategies[0][0].Name;
		}
		return true;
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		// Drop out of the notification system if we detect
		// we were obsolete
		if (obsolete)
		{
			return false;
		}
		if (this.GroundBattle != null)
		{
			this.GroundBattle.OnGroundBattleFinished += GroundBattle_OnGroundBattleFinished;
			this.GroundBattle.OnGroundBattleBattleReportReceived += GroundBattle_OnGroundBattleReportReceived;
			this.GroundBattle.OnGroundBattleSetupTimerFinished += GroundBattle_OnGroundBattleSetupTimerFinished;
		}
		return true;
	}

	public override void Unload()
	{
		if (this.GroundBattle != null)
		{
			this.GroundBattle.OnGroundBattleFinished -= GroundBattle_OnGroundBattleFinished;
			this.GroundBattle.OnGroundBattleBattleReportReceived -= GroundBattle_OnGroundBattleReportReceived;
			this.GroundBattle.OnGroundBattleSetupTimerFinished -= GroundBattle_OnGroundBattleSetupTimerFinished;
		}
		base.Unload();
	}

	public override string GetTitle()
	{
		// isPlayerAttacking is true when the attacker is not the local player. This picks the
		// attacker's fleet leader or the defender's system leader, as in the report notification.
		bool isPlayerAttacking = this.GroundBattle.AttackerEmpire != Gui.PlayerEmpire;
		Empire displayedEmpire = isPlayerAttacking ? this.GroundBattle.DisplayedAttackerEmpire : this.GroundBattle.DefenderEmpire;
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(displayedEmpire);
		string text;
		if (isPlayerAttacking)
		{
			text = guiEmpire.GetLeaderAndFaction(this.GroundBattle.AttackerFleetGUID, Gui.PlayerEmpire, false, true);
		}
		else
		{
			text = guiEmpire.GetLeaderAndFaction(this.GroundBattle.DefenderColonizedStarSystemGUID, Gui.PlayerEmpire, false, true);
		}

		string rawDescription = guiElement.Description;
		// Replayed battles use the description key with "Replayed" appended.
		if (this.GroundBattle.HasBeenReplayed)
			rawDescription += "Replayed";

		return Gui.Localize(rawDescription, text, Gui.HighlightText(this.GroundBattle.DefenderNode.LocalizedName));
	}

	public override void ShowLocation()
	{
		if (this.GroundBattle != null && this.GroundBattle.DefenderNode != null)
		{
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.GroundBattle.DefenderNode.GalaxyPosition);
		}
	}

	public void StartBattle()
	{
		if (hasStartedBattle)
		{
			return;
		}
		Gui.AssertNotNull(this.SelectedPlay);

		// Setting the attacker/defender play.
		if (Gui.PlayerEmpire == this.GroundBattle.AttackerEmpire)
		{
			// Each order goes through the client of the side the local player is on. The attacker
			// strategy is used when the player attacks, and the defender strategy otherwise.
			var setAttackerStrategyOrder = new OrderGroundBattleSelectAttackerStrategy(this.GroundBattle.GUID, this.SelectedPlay);
			this.GroundBattle.AttackerEmpire.PlayerControllers.Client.PostOrder(setAttackerStrategyOrder);
		}
		else
		{
			var setDefenderStrategyOrder = new OrderGroundBattleSelectDefenderStrategy(this.GroundBattle.GUID, this.SelectedPlay);
			this.GroundBattle.DefenderEmpire.PlayerControllers.Client.PostOrder(setDefenderStrategyOrder);
		}

		// Because this is set after posting, later calls, including the one from the setup timer,
		// send nothing more.
		hasStartedBattle = true;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Serialization turns this notification into one that will not load again.
		obsolete = true;
	}

	private void GroundBattle_OnGroundBattleFinished(GroundBattle groundBattle)
	{
		Dismiss();
	}

	private void GroundBattle_OnGroundBattleReportReceived(GroundBattle groundBattle)
	{
		Dismiss();
	}

	private void GroundBattle_OnGroundBattleSetupTimerFinished(GroundBattle groundBattle)
	{
		// Only the notification of the local player's empire starts the battle when the setup
		// timer ends.
		if (Gui.PlayerEmpire != this.Empire)
		{
			return;
		}

		StartBattle();
	}
}
