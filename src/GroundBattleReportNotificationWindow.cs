/*
 * Shows the report for a ground battle: its outcome, both strategy cards, destroyed population and
 * improvements, pirate loot, war exhaust, honor gain, and the replay, stand-by, continue and
 * dismiss buttons. OnBeginShow binds the notification, caches the honor gain, subscribes to honor
 * and replay-timer events and may start a per-frame coroutine that drains the replay sector.
 * OnEndHide undoes each of those steps. Refresh re-reads the notification and rebuilds every
 * panel, while the event handlers only recompute cached values and set Dirty. RefreshReportPanel
 * needs the constructible repository reference that OnGameCreated stores once the service exists.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using UnityEngine;
using Coroutine = UnityEngine.Coroutine;

public class GroundBattleReportNotificationWindow : GroundBattleNotificationWindow
{
	//TitlePanel / Battle Result
	public AgePrimitiveLabel BattleSubTitle;

	//Strategies
	[Header("Strategies")]
	public AgePrimitiveLabel LeftPlayTitle;
	public AgePrimitiveImage LeftPlayImage;
	public AgeTooltip LeftPlayTooltip;

	public AgePrimitiveLabel RightPlayTitle;
	public AgePrimitiveImage RightPlayImage;
	public AgeTooltip RightPlayTooltip;

	//Destroyed Population
	[Header("Report")]
	public AgePrimitiveLabel PopulationDeathTitle;
	public Transform DestroyedPopulationItemPrefab;
	public AgeTransform DestroyedPopulationsTable;

	//Infrastructure Destroyed
	public AgePrimitiveLabel ImprovementsDestroyedTitle;
	public Transform DestroyedImprovementItemPrefab;
	public AgeTransform DestroyedImprovementsTable;

	//System Report Panel
	public AgeTransform SystemReportPanel;

	//WillContinueLabel
	public AgeTransform WillContinueLabel;

	//Pirate Lair destroyed
	[Header("Pirates")]
	public AgePrimitiveLabel PirateLairTitle;
	public AgeTransform LootSeizedPanel;
	public Transform LootSeizedItemPrefab;
	public AgeTransform LootSeizedTable;

	//WarExhaust
	[Header("WarExhaust")]
	public AgePrimitiveLabel WarExhaustLabel;
	public AgePrimitiveLabel HonorGainLabel;

	//Bottom Buttons
	[Header("Bottom Buttons")]
	public AgeTransform StandByButton;
	public AgeTransform ContinueButton;

	public AgeTransform ReplayButton;
	public AgePrimitiveSector ReplayTimerSector;

	/// <summary>
	/// Handle of the running replay countdown, or null when none runs; LaunchTimer and
	/// StopReplayTimer test it so a finished coroutine is never stopped twice.
	/// </summary>
	private Coroutine timerCoroutine;

	/// <summary>
	/// Set in OnGameCreated and cleared in OnGameReleasing; RefreshReportPanel reads its Target to
	/// turn destroyed improvement keys into constructibles.
	/// </summary>
	private WeakReference<IConstructibleRepositoryService> constructibleRepository;

	/// <summary>
	/// Both arrays are built on first use; entry i of the formats array belongs to entry i of the
	/// components array.
	/// </summary>
	private StaticString[] honorComponents;
	private StaticString[] honorComponentFormats;

	protected override GroundBattle GroundBattle
	{
		get
		{
			// Works only while NotificationGroundBattleReport is set; once OnEndHide clears it,
			// reading this property throws.
			return this.NotificationGroundBattleReport.GroundBattle;
		}
	}

	private NotificationGroundBattleReport NotificationGroundBattleReport { get; set; }
	/// <summary>
	/// Honor gain of the notification's empire, cached here; it is 0 when that empire cannot use
	/// honor and is recomputed on HonorGainChanged.
	/// </summary>
	private float HonorGain { get; set; }

	private StaticString[] HonorComponents
	{
		get
		{
			// The registry is read only once; later calls return the cached array.
			if (this.honorComponents == null)
			{
				string[] arrayValue = Cyrotor.Unity.Runtime.Runtime.Registry.GetArrayValue<string>("Gameplay/GroundBattle/HonorComponents", "UNDEFINED");
				this.honorComponents = new StaticString[arrayValue.Length];
				for (int i = 0; i < this.honorComponents.Length; i++)
				{
					this.honorComponents[i] = arrayValue[i];
				}
			}

			return this.honorComponents;
		}
	}

	private StaticString[] HonorComponentFormats
	{
		get
		{
			if (this.honorComponentFormats == null)
			{
				// Each format is a localization key wrapped around a component name, so a
				// component named Kills gives "%NotificationGroundBattleReportKillsFormat".
				this.honorComponentFormats = new StaticString[HonorComponents.Length];
				for (var i = 0; i < this.honorComponentFormats.Length; i++)
				{
					this.honorComponentFormats[i] = "%NotificationGroundBattleReport" + HonorComponents[i] + "Format";
				}
			}

			return this.honorComponentFormats;
		}
	}

	#region OnGameCreated
	protected override IEnumerator OnGameCreated()
	{
		// The base setup finishes before this coroutine starts waiting for the repository service.
		yield return base.OnGameCreated();

		yield return Gui.WaitForServiceThenAssignWeakRef<IConstructibleRepositoryService>(serviceWeakRef =>
		{
			constructibleRepository = serviceWeakRef;
		});
	}

	protected override void OnGameReleasing()
	{
		constructibleRepository = null;
		base.OnGameReleasing();
	}
	#endregion

	#region OnBeginShow
	protected override void OnBeginShow(bool instant)
	{
		// The as-cast gives null for any other notification type, and the assert catches that at
		// once.
		NotificationGroundBattleReport = (GuiNotification as NotificationGroundBattleReport);
		Gui.AssertNotNull(NotificationGroundBattleReport);

		// Paired with the unsubscribe in OnEndHide.
		NotificationGroundBattleReport.HonorGainChanged += NotificationGroundBattleReport_HonorGainChanged;
		// Computed before base.OnBeginShow so the value is ready before the base show runs.
		HonorGain = NotificationGroundBattleReport.Empire.CanUseHonor ? GroundBattle.ComputeHonorGain(NotificationGroundBattleReport.Empire) : 0f;

		base.OnBeginShow(instant);

		// An invalid notification returns here, skipping the replay setup and the timer
		// subscription; OnEndHide still removes the handler, which does nothing for a handler that
		// was never added.
		if (NotificationGroundBattleReport.DismissIfInvalid())
		{
			return;
		}

		// Replay is offered only to the empire holding the replay right, and only while the battle
		// is unfinished.
		ReplayButton.Visible = GroundBattle.CanBeReplayed && GroundBattle.ReplayEmpire == Gui.PlayerEmpire && !GroundBattle.Finished;

		if (ReplayButton.Visible)
		{
			// A positive limit starts a countdown that later disables the button; a limit of zero
			// or less means no countdown, so the sector is hidden and the button stays enabled.
			if (GroundBattle.ReplayTimeLimit > 0)
			{
				LaunchTimer();
			}
			else
			{
				ReplayTimerSector.AgeTransform.Visible = false;
				ReplayButton.Enable = true;
			}
		}

		GroundBattle.OnGroundBattleReplayTimerFinished += this.GroundBattle_OnGroundBattleReplayTimerFinished;
	}

	protected override void OnEndHide()
	{
		// GroundBattle is read through the notification, so this must come before the notification
		// is set to null.
		GroundBattle.OnGroundBattleReplayTimerFinished -= this.GroundBattle_OnGroundBattleReplayTimerFinished;

		if (NotificationGroundBattleReport != null)
		{
			NotificationGroundBattleReport.HonorGainChanged -= NotificationGroundBattleReport_HonorGainChanged;
			NotificationGroundBattleReport = null;
		}

		// Stops the countdown so it no longer polls a notification this window has let go of.
		StopReplayTimer();
		base.OnEndHide();
	}
	#endregion

	protected override void Refresh()
	{
		NotificationGroundBattleReport = (GuiNotification as NotificationGroundBattleReport);
		Gui.AssertNotNull(NotificationGroundBattleReport);

		// Decides which side is shown on the left, and so which strategy, result and buttons
		// apply.
		var isAttackerLeftEmpire = (GroundBattle.AttackerEmpire == LeftEmpire);
		var isPirate = GroundBattle.Location == GroundBattle.GroundBattleLocation.PirateLair;

		base.Refresh();

		var battleReportIsValid = GroundBattle.BattleReport.IsValid;
		BattlePowerGauge.AgeTransform.Visible = battleReportIsValid;

		if (battleReportIsValid)
		{
			var m = Mathf.Round(GroundBattle.BattleReport.OpponentFinalManPowers[LeftEmpireManpowerIndex]);
			var n = Mathf.Round(GroundBattle.BattleReport.OpponentFinalManPowers[RightEmpireManpowerIndex]);
			// After a surrender the gauge ignores manpower and gives everything to the attacker:
			// an attacker on the left gives (1, 0).
			if (!GroundBattle.BattleReport.DefenderSurrendered)
			{
				BattlePowerGauge.Refresh(m, LeftEmpire.DefaultColor, n, DisplayedRightEmpire.DefaultColor, 0.5f);
			}
			else
			{
				BattlePowerGauge.Refresh(isAttackerLeftEmpire ? 1 : 0, LeftEmpire.DefaultColor, isAttackerLeftEmpire ? 0 : 1, DisplayedRightEmpire.DefaultColor, 0.5f);
			}
		}

		//Battle title
		var groundBattleResult = ComputeGroundBattleResult();
		// The enum name builds the element key, so DecisiveVictory reads
		// "EndBattleStatusDecisiveVictory".
		var resultTitle = Gui.GetGuiElement("EndBattleStatus" + groundBattleResult.ToString());
		BattleTitle.Text = Gui.Localize(resultTitle.Title);

		GroundBattleOpponent thirdParty;
		// A third-party empire sees the subtitle, but the war exhaust and honor lines are hidden
		// for it.
		var isEmpireThirdParty = GroundBattle.IsEmpireThirdParty(NotificationGroundBattleReport.Empire, out thirdParty);

		BattleSubTitle.Visible = isEmpireThirdParty;
		//Re-center the battle title if the second one is not visible
		BattleTitle.AgeTransform.PercentBottom = BattleSubTitle.Visible ? 66 : 100;

		// Pirate lairs never show the system report; loot and the lair title appear only on a
		// decisive victory there.
		SystemReportPanel.Visible = battleReportIsValid && !isPirate;
		LootSeizedPanel.Visible = isPirate && groundBattleResult == GroundBattleResult.DecisiveVictory;
		PirateLairTitle.Visible = isPirate && groundBattleResult == GroundBattleResult.DecisiveVictory;

		if (battleReportIsValid)
		{
			if (SystemReportPanel.Visible)
			{
				RefreshReportPanel();
			}

			if (LootSeizedPanel.Visible)
			{
				RefreshLootSeizedPanel();
			}
		}

		// Cards
		var leftPlayName = (string)(isAttackerLeftEmpire ? GroundBattle.AttackerStrategy : GroundBattle.DefenderStrategy);
		// The strategies are cast to string because RefreshPlayCard builds its
		// GuiGroundBattleStrategy from a name.
		var rightPlayName = (string)(isAttackerLeftEmpire ? GroundBattle.DefenderStrategy : GroundBattle.AttackerStrategy);

		RefreshPlayCard(leftPlayName, LeftPlayTitle, LeftPlayImage, LeftPlayTooltip);
		RefreshPlayCard(rightPlayName, RightPlayTitle, RightPlayImage, RightPlayTooltip);

		//Buttons
		if (groundBattleResult == GroundBattleResult.DecisiveDefeat
			|| groundBattleResult == GroundBattleResult.DecisiveVictory
			|| !isAttackerLeftEmpire)
		{
			// A decisive result, or a left empire that is not the attacker, leaves nothing to
			// choose, so only Dismiss shows.
			StandByButton.Visible = false;
			ContinueButton.Visible = false;
			WillContinueLabel.Visible = false;
			DismissButton.Visible = true;
		}
		else
		{
			StandByButton.Visible = true;
			ContinueButton.Visible = true;
			WillContinueLabel.Visible = true;
			DismissButton.Visible = false;
		}

		if (StandByButton.Visible)
		{
			// Stand by is blocked only while another empire holds a replay right with a running
			// time limit; the tooltip then shows the failure reason.
			if (!GroundBattle.CanBeReplayed || GroundBattle.ReplayEmpire == Gui.PlayerEmpire || GroundBattle.ReplayTimeLimit <= 0)
			{
				StandByButton.Enable = true;
				StandByButton.AgeTooltip.Content = "%NotificationGroundBattleReportStandByDescription";
			}
			else
			{
				StandByButton.Enable = false;
				StandByButton.AgeTooltip.Content = Gui.FormatFailure("%NotificationGroundBattleReportStandByDescription", (string)FailureFlags.SystemIsWaitingForGroundBattleReplay);
			}
		}

		if (isPirate)
		{
			// A major or minor victory damages the lair, while a decisive one destroys it and gets
			// the text set below.
			if (groundBattleResult == GroundBattleResult.MajorVictory || groundBattleResult == GroundBattleResult.MinorVictory)
			{
				PirateLairTitle.Text = Gui.Localize("%NotificationGroundBattlePirateLairDamaged");
			}
		}

		if (isPirate && groundBattleResult == GroundBattleResult.DecisiveVictory)
		{
			PirateLairTitle.Text = Gui.Localize("%NotificationGroundBattlePirateLairDestroyed");
		}

		// War exhaust
		WarExhaustLabel.Visible = !isEmpireThirdParty && GroundBattle.AttackerEmpire is MajorEmpire && GroundBattle.DefenderEmpire is MajorEmpire;
		if (WarExhaustLabel.Visible)
		{
			RefreshWarPressureGroup();
		}

		// Honor gain
		HonorGainLabel.Visible = !isEmpireThirdParty && LeftEmpire.CanUseHonor;
		if (HonorGainLabel.Visible)
		{
			// A magnitude above 10 gets precision 0 and anything else gets 1, so 12.34 and 3.46
			// are formatted at different precision.
			string honorGainText = System.Math.Abs(HonorGain) > 10 ? HonorGain.ToString(0, signed: true) : HonorGain.ToString(1, signed: true);
			// The test is strictly greater than zero, so a zero gain takes the negative colour.
			honorGainText = Gui.ColorizeText(honorGainText, HonorGain > 0 ? Gui.GetColor("ColorGrowthPositive") : Gui.GetColor("ColorGrowthNegative"));
			HonorGainLabel.Text = Gui.Localize("%NotificationGroundBattleReportHonorGainedFormat", honorGainText);
			
			var newTooltipContent = Gui.Localize("%NotificationGroundBattleReportHonorGainedDescription");
			// The returned values follow HonorComponents order, so value i fills format i, one
			// tooltip line per component.
			var honorComponentValues = GroundBattle.ComputeHonorGain(LeftEmpire, HonorComponents);
			for (int i = 0; i < HonorComponentFormats.Length; ++i)
			{
				newTooltipContent += "\n" + Gui.Localize(HonorComponentFormats[i], honorComponentValues[i].ToString(1));
			}
			HonorGainLabel.AgeTransform.AgeTooltip.Content = newTooltipContent;
		}
	}

	protected override void OnDismissCb(GameObject obj = null)
	{
		base.OnDismissCb(obj);

       	// Dismissing while this player still holds an open replay right refuses the replay.
       	if (GroundBattle.CanBeReplayed && !GroundBattle.Finished && GroundBattle.ReplayEmpire == Gui.PlayerEmpire)
		{
			NotificationGroundBattleReport.RefuseReplay();
		}
	}

	private void RefreshPlayCard(string playName, AgePrimitiveLabel title, AgePrimitiveImage image, AgeTooltip tooltip)
	{
		GuiGroundBattleStrategy guiGroundBattleStrategy = new GuiGroundBattleStrategy(playName);
		title.Text = guiGroundBattleStrategy.Title;
		image.Image = guiGroundBattleStrategy.GetImage(Gui.ImageSize.Large);
		// Old tooltip data is released before the new class and target are set, so the previous
		// card's data cannot linger.
		tooltip.ReleaseData();
		tooltip.Class = guiGroundBattleStrategy.TooltipClass;
		tooltip.Target = guiGroundBattleStrategy;
	}

	private void RefreshReportPanel()
	{
		Gui.AssertNotNull(GroundBattle);
		Gui.AssertNotNull(GroundBattle.BattleReport);
		// pops
		var destroyedPopulations = GroundBattle.BattleReport.DestroyedPopulations;
		var destroyedInfrastructures = GroundBattle.BattleReport.DestroyedImprovements;

		var destroyedPopulationCount = 0;
		// The title shows the sum of all counts, while the table gets one row per entry: entries
		// of 3 and 2 give a title of 5 and two rows.
		for (int i = 0; i < destroyedPopulations.Count; ++i)
		{
			destroyedPopulationCount += destroyedPopulations[i].Count;
		}
		PopulationDeathTitle.Text = Gui.Localize("%NotificationGroundBattleReportPopulationDeathDescription", destroyedPopulationCount.ToString());

		// Each table follows the same order of calls: reserve rows from the prefab, bind each
		// item, then lay them out.
		this.DestroyedPopulationsTable.ReserveChildren(destroyedPopulations.Count, this.DestroyedPopulationItemPrefab, "DestroyedPopulation");
		this.DestroyedPopulationsTable.RefreshChildrenIList(destroyedPopulations, this.RefreshDestroyedPopulation);
		this.DestroyedPopulationsTable.ArrangeChildren();

		//infra
		var destroyedConstructibles = new List<IGuiConstructible>();

		for (int i = 0; i < destroyedInfrastructures.Count; ++i)
		{
			IConstructible constructible;
			// Keys missing from the repository are skipped, so the improvements count can be lower
			// than the number of report entries.
			if (constructibleRepository.Target.TryGetValue(destroyedInfrastructures[i], out constructible))
				destroyedConstructibles.Add(Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(constructible));
		}

		ImprovementsDestroyedTitle.Text = Gui.Localize("%NotificationGroundBattleReportImprovementsDestroyedDescription", destroyedConstructibles.Count.ToString());

		this.DestroyedImprovementsTable.ReserveChildren(destroyedConstructibles.Count, this.DestroyedImprovementItemPrefab, "DestroyedImprovement");
		this.DestroyedImprovementsTable.RefreshChildrenIList(destroyedConstructibles, this.RefreshDestroyedImprovement);
		this.DestroyedImprovementsTable.ArrangeChildren();
	}

	private void RefreshLootSeizedPanel()
	{
		Gui.AssertNotNull(GroundBattle);
		Gui.AssertNotNull(GroundBattle.BattleReport);
		// Each loot entry maps a resource key to an amount and gets one row.
		var attackerLoots = GroundBattle.BattleReport.AttackerLoot;
		var lootCount = attackerLoots.Count;

		this.LootSeizedTable.ReserveChildren(lootCount, this.LootSeizedItemPrefab, "LootSeized");
		this.LootSeizedTable.RefreshChildrenIDictionary(attackerLoots, this.RefreshLootSeized);
		this.LootSeizedTable.ArrangeChildren();
	}

	private void RefreshDestroyedPopulation(AgeTransform tableItem, GroundBattleBattleReportPopulationCount populationCount, int index)
	{
		var populationGauge = tableItem.GetComponent<PopulationCount>();
		// A row whose prefab lacks the component is left as it is.
		if (populationGauge != null)
		{
			populationGauge.Bind(populationCount);
		}
	}

	private void RefreshDestroyedImprovement(AgeTransform tableItem, IGuiConstructible guiConstructible, int index)
	{
		var improvementItem = tableItem.GetComponent<DestroyedImprovementItem>();
		if (improvementItem != null)
		{
			improvementItem.Bind(guiConstructible);
		}
	}

	private void RefreshLootSeized(AgeTransform tableItem, KeyValuePair<StaticString, float> kvp, int index)
	{
		var lootSeizedItem = tableItem.GetComponent<LootSeizedItem>();
		if (lootSeizedItem != null)
		{
			lootSeizedItem.RefreshLoot(this.GroundBattle.AttackerEmpire, kvp.Key, kvp.Value);
		}
	}

	private void RefreshWarPressureGroup()
	{
		var pressureTrend = NotificationGroundBattleReport.WarExhaustTrendDifference;

		var warExhaustTitle = Gui.GetExtendedGuiElement(DiplomacyScreen.WarExhaustGuiElementName);

		Color colorCapHit = Gui.GetColor("ColorLabelVariable");

		// The sign of the trend picks the colour: positive is blue, negative is red, and zero
		// keeps the default label colour.
		if (pressureTrend > 0f)
		{
			colorCapHit = Gui.GetColor("WarExhaustColorPositiveBlue");
		}
		else if (pressureTrend < 0f)
		{
			colorCapHit = Gui.GetColor("WarExhaustColorNegativeRed");
		}

		var capHitFormat = colorCapHit.ToAgeHexaKey(true);
		var capColorized = Gui.ColorizeText("[pressure]", Color.white);

		var capHitValue = pressureTrend != 0f ? pressureTrend.ToString(1, signed: true) : "0";

		var guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(DisplayedLeftEmpire);
		// The trend is scaled by the game speed multiplier and by 100 before being compared with
		// the cap; a magnitude within 0.01 of the cap replaces the number with the maximum-reached
		// text.
		var exhaustTrendWith = guiEmpire.GetExhaustTrendWith(DisplayedRightEmpire) * DisplayedLeftEmpire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier) * 100f;
		if (System.Math.Abs(System.Math.Abs(exhaustTrendWith) - WarInstance.WarExhaustTrendCap) < 0.01f)
		{
			capHitValue = Gui.Localize(BattleReportNotificationWindow.MaximumWarExhaustReachedLocalizationKey);
		}

		// The result is the placeholder, the localized title, the colour key and the value, with
		// "#REVERT#" ending the colour.
		WarExhaustLabel.Text = string.Format("{0} {1}: {2}{3}{4}", capColorized, Gui.Localize(warExhaustTitle.Title), capHitFormat, capHitValue, "#REVERT#");
	}

	private void LaunchTimer()
	{
		// Any earlier countdown is stopped first, so only one coroutine ever drives the sector.
		if (timerCoroutine != null)
		{
			StopCoroutine(timerCoroutine);
			timerCoroutine = null;
		}

		timerCoroutine = StartCoroutine(UpdateTimer_Coroutine());
	}

	private IEnumerator UpdateTimer_Coroutine()
	{
		ReplayTimerSector.AgeTransform.Visible = true;
		ReplayButton.Enable = true;

		var remainingTimeRatio = NotificationGroundBattleReport.GetReplayTimeLeftRatio();

		while (remainingTimeRatio > 0.0f)
		{
			// The sector angle is the remaining ratio times 360, so a ratio of 0.25 draws 90
			// degrees; the ratio is polled again each frame.
			ReplayTimerSector.MaxAngle = remainingTimeRatio * 360;
			yield return null;
			remainingTimeRatio = NotificationGroundBattleReport.GetReplayTimeLeftRatio();
		}

		// When time runs out the coroutine hides the sector, disables replay and clears its own
		// handle.
		ReplayTimerSector.AgeTransform.Visible = false;
		ReplayButton.Enable = false;
		timerCoroutine = null;
	}

	private void StopReplayTimer()
	{
		if (timerCoroutine != null)
		{
			StopCoroutine(timerCoroutine);
			timerCoroutine = null;
		}
		ReplayTimerSector.AgeTransform.Visible = false;
	}

	private GroundBattleResult ComputeGroundBattleResult()
	{
		GroundBattleOpponent groundBattleOpponent;
		// A third party gets the result of the side it is tied to, and a participant gets the
		// result of the left empire's role.
		if (GroundBattle.IsEmpireThirdParty(NotificationGroundBattleReport.Empire, out groundBattleOpponent))
		{
			return groundBattleOpponent == GroundBattleOpponent.Attacker
				? GroundBattle.GetAttackerResult()
				: GroundBattle.GetDefenderResult();
		}
		else
		{
			return (GroundBattle.AttackerEmpire == LeftEmpire)
				? GroundBattle.GetAttackerResult()
				: GroundBattle.GetDefenderResult();
		}
	}

	private void OnStandByCb(GameObject obj = null)
	{
		GroundBattle.OrderStandBy();
		// Goes through OnDismissCb, so standing by can also refuse a pending replay.
		OnDismissCb();
	}

	private void OnContinueCb(GameObject obj = null)
	{
		this.OnDismissCb();
	}

	private void OnReplayCb(GameObject obj)
	{
		// The countdown is stopped first so it cannot disable the button after the replay is
		// accepted.
		StopReplayTimer();
		NotificationGroundBattleReport.AcceptReplay();
	}

	private void GroundBattle_OnGroundBattleReplayTimerFinished(GroundBattle groundBattle)
	{
		// Only flags the window, so the button and sector states are rebuilt on the next refresh.
		this.Dirty = true;
	}

	private void NotificationGroundBattleReport_HonorGainChanged()
	{
		// Uses the same rule as OnBeginShow: 0 when the empire cannot use honor.
		HonorGain = NotificationGroundBattleReport.Empire.CanUseHonor ? GroundBattle.ComputeHonorGain(NotificationGroundBattleReport.Empire) : 0f;
		this.Dirty = true;
	}
}
