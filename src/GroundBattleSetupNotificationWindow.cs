/*
 * Shows the ground battle setup step for the empire on the left side. That empire picks one of the
 * strategies the battle's spawn report offers its side, then starts the battle. OnBeginShow fixes
 * the chosen play, binds one accordion card per strategy and starts an optional countdown. Card
 * toggles and strategy-changed events from the battle only store the play and mark the window
 * dirty; Refresh then rebuilds panels, gauges, destruction estimates and the ready state from that
 * play. Slot 0 of AvailableStrategies and OpponentAdditionalMultipliers is read for the attacker
 * and slot 1 for the defender.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;
using Coroutine = UnityEngine.Coroutine;

public class GroundBattleSetupNotificationWindow : GroundBattleNotificationWindow
{
	/// <summary>
	/// Reads through the notification, so OnBeginShow or Refresh must store a
	/// NotificationGroundBattleSetup before this is used.
	/// </summary>
	protected override GroundBattle GroundBattle
	{
		get
		{
			return this.NotificationGroundBattleSetup.GroundBattle;
		}
	}

	private NotificationGroundBattleSetup NotificationGroundBattleSetup { get; set; }

	/// <summary>
	/// Compares the left-side empire with the battle's attacker, and IsDefender does the same with
	/// the defender; when the left empire is neither, both are false and BindPlays logs an error
	/// without binding any cards.
	/// </summary>
	private bool IsAttacker
	{
		get
		{
			return base.LeftEmpire == this.GroundBattle.AttackerEmpire;
		}
	}

	private bool IsDefender
	{
		get
		{
			return base.LeftEmpire == this.GroundBattle.DefenderEmpire;
		}
	}

	/// <summary>
	/// True once the battle holds a strategy for the left empire's own side; the other side's
	/// choice does not count. Refresh passes it to RefreshReadyState to lock or unlock the cards.
	/// </summary>
	private bool IsReady
	{
		get
		{
			return (this.IsAttacker && this.GroundBattle.IsAttackerStrategySet) || (this.IsDefender && this.GroundBattle.IsDefenderStrategySet);
		}
	}

	/// <summary>
	/// Stored on the notification rather than on the window, so OnBeginShow can pass the previous
	/// choice to FindStrategy when the window is shown again.
	/// </summary>
	private StaticString SelectedPlay
	{
		get
		{
			return this.NotificationGroundBattleSetup.SelectedPlay;
		}
		set
		{
			this.NotificationGroundBattleSetup.SelectedPlay = value;
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		// The notification must be stored first because GroundBattle, IsAttacker and SelectedPlay
		// all read through it; base.OnBeginShow runs only after this check passes.
		this.NotificationGroundBattleSetup = (this.GuiNotification as NotificationGroundBattleSetup);
		if (this.NotificationGroundBattleSetup == null)
		{
			Gui.LogWarning("Trying to show a GroundBattleSetupNotificationWindow without any GuiNotification.");
			Gui.GuiService.HideWindow(this, false);
			return;
		}
		base.OnBeginShow(instant);
		Gui.AssertNotNull(this.GroundBattle);
		// Subscribed here and removed in OnEndHide, so the window follows strategy changes only
		// while it is shown.
		this.GroundBattle.OnGroundBattleStrategyChanged += new GroundBattle.GroundBattleEvent(this.GroundBattle_OnGroundBattleStrategyChanged);
		this.ReplayFeedback.Visible = this.GroundBattle.CanBeReplayed;
		// A strategy already set on the battle wins. Otherwise the stored play is kept if it is
		// still offered to this side, else the side's first strategy is used. Any empire that is
		// not the attacker takes the defender branch here.
		if (this.IsAttacker)
		{
			if (StaticString.IsNullOrEmpty(this.GroundBattle.AttackerStrategy))
			{
				this.SelectedPlay = this.FindStrategy(this.SelectedPlay, this.GroundBattle.SpawnReport.AvailableStrategies[0]);
				Gui.Assert(!StaticString.IsNullOrEmpty(this.SelectedPlay), "Invalid play", new object[0]);
			}
			else
			{
				this.SelectedPlay = this.GroundBattle.AttackerStrategy;
			}
		}
		else if (StaticString.IsNullOrEmpty(this.GroundBattle.DefenderStrategy))
		{
			this.SelectedPlay = this.FindStrategy(this.SelectedPlay, this.GroundBattle.SpawnReport.AvailableStrategies[1]);
			Gui.Assert(!StaticString.IsNullOrEmpty(this.SelectedPlay), "Invalid play", new object[0]);
		}
		else
		{
			this.SelectedPlay = this.GroundBattle.DefenderStrategy;
		}
		this.BindPlays();
		// On the first show the slider stays hidden during the show animation, and OnEndShow
		// reveals it and starts its modifiers; on later shows it is visible at once with its
		// modifiers reset.
		if (base.FirstShow)
		{
			this.GroundBattlePlayCardAccordionSlider.AgeTransform.Visible = false;
		}
		else
		{
			this.GroundBattlePlayCardAccordionSlider.AgeTransform.Visible = true;
			this.GroundBattlePlayCardAccordionSlider.AgeTransform.ResetAllModifiers(false, false, true);
		}
		// The countdown runs only for time-limited notifications, and RefreshReadyState keeps the
		// gauge hidden otherwise.
		if (this.NotificationGroundBattleSetup.IsTimeLimited)
		{
			this.LaunchTimer();
		}
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		if (base.FirstShow)
		{
			this.GroundBattlePlayCardAccordionSlider.AgeTransform.Visible = true;
			this.GroundBattlePlayCardAccordionSlider.AgeTransform.StartAllModifiers(true, false);
		}
	}

	protected override void OnEndHide()
	{
		if (this.GroundBattle != null)
		{
			// Removes the handler added in OnBeginShow, so the battle no longer marks a hidden
			// window dirty.
			this.GroundBattle.OnGroundBattleStrategyChanged -= new GroundBattle.GroundBattleEvent(this.GroundBattle_OnGroundBattleStrategyChanged);
		}
		base.OnEndHide();
		this.GroundBattlePlayCardAccordionSlider.Unbind();
	}

	protected override void Refresh()
	{
		this.NotificationGroundBattleSetup = (this.GuiNotification as NotificationGroundBattleSetup);
		Gui.AssertNotNull(this.NotificationGroundBattleSetup);
		base.LeftContenderPanel.SelectedPlayName = this.SelectedPlay;
		base.RightContenderPanel.SelectedPlayName = this.SelectedPlay;
		// cardIndex counts cards in table order, so it matches the slider index only while GetChildren
		// returns cards in the order they were bound.
		int cardIndex = 0;
		foreach (GroundBattlePlayCard current in this.GroundBattlePlayCardAccordionSlider.CardTable.GetChildren<GroundBattlePlayCard>(true))
		{
			if (current.PlayName == this.SelectedPlay)
			{
				this.GroundBattlePlayCardAccordionSlider.SelectSliderCard(cardIndex, true);
				break;
			}
			cardIndex++;
		}
		base.Refresh();
		// Manpowers are rounded to whole numbers before they size the gauge, e.g. 12.6 against 7.4
		// becomes 13 against 7.
		float leftManpower = Mathf.Round(this.GroundBattle.SpawnReport.OpponentInitManPowers[this.LeftEmpireManpowerIndex]);
		float rightManpower = Mathf.Round(this.GroundBattle.SpawnReport.OpponentInitManPowers[this.RightEmpireManpowerIndex]);
		this.BattlePowerGauge.Refresh(leftManpower, base.LeftEmpire.DefaultColor, rightManpower, this.DisplayedRightEmpire.DefaultColor, 0.5f, false);
		this.WatchBattleToggle.State = this.NotificationGroundBattleSetup.WatchBattle;
		string systemName = string.Empty;
		ColonizedStarSystem defenderColonizedStarSystem = this.GroundBattle.DefenderColonizedStarSystem;
		if (defenderColonizedStarSystem != null)
		{
			systemName = defenderColonizedStarSystem.Node.LocalizedName;
		}
		// The replayed title format is used once the battle has been replayed; the system name
		// stays empty when the defender has no colonized star system.
		this.BattleTitle.Text = Gui.Localize((!this.GroundBattle.HasBeenReplayed) ? "%NotificationGroundBattleSetupTitleFormat" : "%NotificationGroundBattleSetupTitleFormatReplayed", new object[]
		{
			systemName
		});
		this.RefreshReadyState(this.IsReady);
		// Same side slot as in BindPlays: 0 for the attacker, 1 otherwise.
		int index = (!this.IsAttacker) ? 1 : 0;
		float improvementDestruction;
		// TryGetValue leaves the value at 0 when the selected play has no entry, so the labels
		// then show 0.
		this.GroundBattle.SpawnReport.OpponentAdditionalMultipliers[index].ImprovementsDestructionByStrategies.TryGetValue(this.SelectedPlay, out improvementDestruction);
		float populationDestruction;
		this.GroundBattle.SpawnReport.OpponentAdditionalMultipliers[index].PopulationDestructionByStrategies.TryGetValue(this.SelectedPlay, out populationDestruction);
		this.PopulationDeathLabel.Text = populationDestruction.ToString(0, true, true);
		this.ConstructionDestroyedLabel.Text = improvementDestruction.ToString(0, true, true);
	}

	protected override void OnMouseEnterTroopCell(TroopCell troopCell)
	{
		// A cell on the left highlights its troop in the right panel, and a cell on the right in
		// the left panel.
		GroundBattleContenderBasePanel groundBattleContenderBasePanel = (!troopCell.IsOnLeft) ? base.LeftContenderPanel : base.RightContenderPanel;
		groundBattleContenderBasePanel.RefreshHighlight(troopCell.GuiTroop, true);
	}

	protected override void OnMouseLeaveTroopCell(TroopCell troopCell)
	{
		GroundBattleContenderBasePanel groundBattleContenderBasePanel = (!troopCell.IsOnLeft) ? base.LeftContenderPanel : base.RightContenderPanel;
		groundBattleContenderBasePanel.RefreshHighlight(null, false);
	}

	/// <summary>
	/// Rebuilds availableStrategies from the left empire's side of the spawn report and binds them
	/// to the slider, preselecting the card whose name equals SelectedPlay.
	/// </summary>
	private void BindPlays()
	{
		this.availableStrategies.Clear();
		int selectedStrategyIndex = 0;
		if (this.IsAttacker)
		{
			for (int i = 0; i < this.GroundBattle.SpawnReport.AvailableStrategies[0].Length; i++)
			{
				GroundBattleSpawnReportAvailableStrategy attackerAvailableStrategy = this.GroundBattle.SpawnReport.AvailableStrategies[0][i];
				GuiGroundBattleStrategy attackerGuiStrategy = new GuiGroundBattleStrategy(attackerAvailableStrategy.Name, attackerAvailableStrategy.FailureFlags);
				// If SelectedPlay is not found, selectedStrategyIndex stays 0, so the first card is preselected.
				if (!string.IsNullOrEmpty(this.SelectedPlay) && attackerAvailableStrategy.Name == this.SelectedPlay)
				{
					selectedStrategyIndex = this.availableStrategies.Count;
				}
				this.availableStrategies.Add(attackerGuiStrategy);
			}
		}
		else if (this.IsDefender)
		{
			for (int j = 0; j < this.GroundBattle.SpawnReport.AvailableStrategies[1].Length; j++)
			{
				GroundBattleSpawnReportAvailableStrategy defenderAvailableStrategy = this.GroundBattle.SpawnReport.AvailableStrategies[1][j];
				GuiGroundBattleStrategy defenderGuiStrategy = new GuiGroundBattleStrategy(defenderAvailableStrategy.Name, defenderAvailableStrategy.FailureFlags);
				if (!string.IsNullOrEmpty(this.SelectedPlay) && defenderAvailableStrategy.Name == this.SelectedPlay)
				{
					selectedStrategyIndex = this.availableStrategies.Count;
				}
				this.availableStrategies.Add(defenderGuiStrategy);
			}
		}
		else
		{
			Gui.LogError("Left Empire is neither the attacker nor the defender. Wtf ?");
			return;
		}
		// Indexing at selectedStrategyIndex assumes the list is not empty. An empty strategy list would throw here;
		// FindStrategy only asserts this.
		if (((GuiGroundBattleStrategy)this.availableStrategies[selectedStrategyIndex]).FailureInfos.Count > 0)
		{
			// A failing preselection is replaced by the first other strategy without failures,
			// e.g. with A failing, B and C fine and A selected, index 1 (B) is bound. When every
			// strategy fails, the original index stays.
			for (int k = 0; k < this.availableStrategies.Count; k++)
			{
				GuiGroundBattleStrategy candidateStrategy = (GuiGroundBattleStrategy)this.availableStrategies[k];
				if (k != selectedStrategyIndex && candidateStrategy.FailureInfos.Count == 0)
				{
					selectedStrategyIndex = k;
					break;
				}
			}
		}
		this.GroundBattlePlayCardAccordionSlider.Bind(this.availableStrategies, base.gameObject, selectedStrategyIndex);
	}

	/// <summary>
	/// Locks the setup once this side is ready: Start is disabled and so is every card. When not
	/// ready, each card regains its own IsEnabled value and the ready icon's animations are paused
	/// and set to their end.
	/// </summary>
	private void RefreshReadyState(bool state)
	{
		GroundBattlePlayCard[] componentsInChildren = this.GroundBattlePlayCardAccordionSlider.CardTable.GetComponentsInChildren<GroundBattlePlayCard>();
		if (state)
		{
			this.StartBattleLabel.Visible = false;
			this.ReadyLabel.Visible = true;
			this.StartBattleButton.Enable = false;
			this.StartBattleButton.AgeTooltip.Content = Gui.Localize("%NotificationBattleSetupReadyDescription");
			this.StartBattleIcon.Visible = false;
			this.StartBattleReadyIconModifier.AgeTransform.Visible = true;
			this.StartBattleReadyIconModifier.StartModifiers(true);
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].AgeTransform.Enable = false;
			}
		}
		else
		{
			this.StartBattleLabel.Visible = true;
			this.ReadyLabel.Visible = false;
			this.StartBattleButton.Enable = true;
			this.StartBattleButton.AgeTooltip.Content = Gui.Localize("%NotificationBattleSetupStartBattleDescription");
			this.StartBattleIcon.Visible = true;
			this.StartBattleReadyIconModifier.AgeTransform.Visible = false;
			foreach (AgeModifierItem current in this.StartBattleReadyIconModifier.ModifierItems)
			{
				current.PauseAnimation();
				current.ResetToEnd(false);
			}
			for (int j = 0; j < componentsInChildren.Length; j++)
			{
				componentsInChildren[j].AgeTransform.Enable = componentsInChildren[j].IsEnabled;
			}
		}
		// The aligner must use whichever label is visible, so this runs after the branch above has
		// set visibility.
		this.StartBattleButtonAligner.ButtonText = ((!this.StartBattleLabel.Visible) ? this.ReadyLabel : this.StartBattleLabel);
		this.StartBattleButtonAligner.Align();
		// Appended after the branch has replaced the tooltip content, so the replay note appears
		// once per call instead of piling up.
		if (this.ReplayFeedback.Visible)
		{
			AgeTooltip ageTooltip = this.StartBattleButton.AgeTooltip;
			ageTooltip.Content += "\n" + Gui.Localize("%NotificationBattleSetupStartButtonDescriptionReplayable");
		}
		// The countdown gauge shows only while this side can still choose and the notification has
		// a time limit.
		this.TimerGauge.Visible = (!state && this.NotificationGroundBattleSetup.IsTimeLimited);
	}

	/// <summary>
	/// Stops a running countdown first, so only one coroutine writes the gauge.
	/// </summary>
	private void LaunchTimer()
	{
		if (this.timerCoroutine != null)
		{
			base.StopCoroutine(this.timerCoroutine);
			this.timerCoroutine = null;
		}
		this.timerCoroutine = base.StartCoroutine(this.UpdateTimer_Coroutine());
	}

	/// <summary>
	/// Each frame while shown, the gauge shrinks symmetrically around the centre: a ratio of 1
	/// gives 0 to 100, 0.25 gives 37.5 to 62.5, and 0 puts both edges at 50. Once the window is no
	/// longer shown, the gauge is hidden and the handle cleared so LaunchTimer sees no running
	/// coroutine.
	/// </summary>
	private IEnumerator UpdateTimer_Coroutine()
	{
		while (this.Shown)
		{
			float timeLeftRatio = this.NotificationGroundBattleSetup.GetTimeLeftRatio();
			this.TimerGauge.PercentLeft = 50f - 50f * timeLeftRatio;
			this.TimerGauge.PercentRight = 50f + 50f * timeLeftRatio;
			yield return null;
		}
        this.TimerGauge.Visible = false;
        this.timerCoroutine = null;
	}

	/// <summary>
	/// Keeps selectedPlay when it names one of the strategies, else falls back to the first one;
	/// e.g. Z against X and Y gives X.
	/// </summary>
	private StaticString FindStrategy(StaticString selectedPlay, GroundBattleSpawnReportAvailableStrategy[] strategies)
	{
		Gui.Assert(strategies.Length > 0, "No available strategies", new object[0]);
		for (int i = 0; i < strategies.Length; i++)
		{
			if (selectedPlay == strategies[i].Name)
			{
				return selectedPlay;
			}
		}
		return strategies[0].Name;
	}

	/// <summary>
	/// Persists the toggle under the user-options registry key and also on the notification, so
	/// both the stored preference and this battle follow the player's choice.
	/// </summary>
	private void OnSwitchWatchBattleCb(GameObject obj = null)
	{
		Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(GroundBattleSetupNotificationWindow.WatchGroundBattleToggleRegistryPath, this.WatchBattleToggle.State);
		this.NotificationGroundBattleSetup.WatchBattle = this.WatchBattleToggle.State;
	}

	private void OnStartBattleCb(GameObject obj = null)
	{
		this.NotificationGroundBattleSetup.StartBattle();
		Gui.PlaySound(1515154789u);
	}

	/// <summary>
	/// Only records the play and marks the window dirty; Refresh applies it to the panels, labels
	/// and slider.
	/// </summary>
	private void OnToggleSliderCard(GroundBattlePlayCard playCard)
	{
		if (playCard == null)
		{
			return;
		}
		this.SelectedPlay = playCard.PlayName;
		this.Dirty = true;
	}

	private void NotificationBattleSetupCommon_BattleStarted()
	{
		this.RefreshReadyState(true);
	}

	/// <summary>
	/// Adopts the strategy the battle now records for this window's side, if one is set; otherwise
	/// the local play is kept. The window is marked dirty either way.
	/// </summary>
	private void GroundBattle_OnGroundBattleStrategyChanged(GroundBattle groundBattle)
	{
		if (this.IsAttacker && this.GroundBattle.IsAttackerStrategySet)
		{
			this.SelectedPlay = this.GroundBattle.AttackerStrategy;
		}
		else if (this.IsDefender && this.GroundBattle.IsDefenderStrategySet)
		{
			this.SelectedPlay = this.GroundBattle.DefenderStrategy;
		}
		this.Dirty = true;
	}
	
	/// <summary>
	/// Registry key under which OnSwitchWatchBattleCb stores the watch-battle toggle.
	/// </summary>
	public static readonly StaticString WatchGroundBattleToggleRegistryPath = "UserOptions/WatchGroundBattleToggle";

	public AgeControlToggle WatchBattleToggle;

	public AccordionSlider GroundBattlePlayCardAccordionSlider;

	public AgeTransform StartBattleButton;

	public GuiButtonAligner StartBattleButtonAligner;

	public AgePrimitiveLabel StartBattleLabel;

	public AgeTransform ReplayFeedback;

	public AgePrimitiveLabel ReadyLabel;

	public AgeTransform StartBattleIcon;

	public AgeModifierSet StartBattleReadyIconModifier;

	public AgeTransform TimerGauge;

	public AgePrimitiveLabel PopulationDeathLabel;

	public AgePrimitiveLabel ConstructionDestroyedLabel;

	private Coroutine timerCoroutine;

	private GroundBattlePlayCard selectedPlayCard;

	/// <summary>
	/// Rebuilt by each BindPlays call and handed to the slider; its order defines the card indices
	/// used for preselection.
	/// </summary>
	private List<IAccordionSliderCardData> availableStrategies = new List<IAccordionSliderCardData>();
}
