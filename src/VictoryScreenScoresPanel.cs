/*
 * Fills the victory screen scores panel: victory type and difficulty labels, a radio group of up
 * to 12 empire toggles, and, for the selected empire, its status texts, portrait, score, rank,
 * trivia and graphs. OnBind creates the trivia slots and binds the graph section before binding
 * the empires. Binding the empires highlights the player's empire, which fills trivia slots and
 * calls Graphs.HighlightEmpire. Selecting a toggle re-highlights the empire at the same position
 * in empireToggles.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Unity.Localization;

public class VictoryScreenScoresPanel : VictoryScreenPanel
{
	// Members
	public static readonly string GameDifficultyLocKey = "%SettingGameDifficulty{0}Title";
	public static readonly string RankLocKey = "%EmpireVictoryRank{0}Title";
	public static readonly string ExAequoLocKey = "%VictoryScreenExAequo";
	private static readonly int EmpireTogglesMax = 12;

	[SerializeField]
	public AgePrimitiveLabel VictoryTypeLabel;

	[SerializeField]
	public AgePrimitiveLabel DifficultyLabel;

	[SerializeField]
	public GuiRadioGroup EmpireRadioGroup;

	[SerializeField]
	public GameObject EmpireTogglePrefab;

	[SerializeField]
	public AgePrimitiveLabel ScoresScreenTitle;

	[SerializeField]
	public AnimatedPortraitDisplay FactionAnimatedPortrait;

	[SerializeField]
	public AgePrimitiveLabel ScoreLabel;

	[SerializeField]
	public AgePrimitiveLabel RankLabel;

	[SerializeField]
	public AgePrimitiveLabel LoreResumeLabel;

	[SerializeField]
	public AgeTransform TriviasGroup;

	[SerializeField]
	public AgeTransform TriviasTable;

	[SerializeField]
	public GameObject TriviaPrefab;

	[SerializeField]
	public VictoryScreenGraphSection Graphs;

	// Fields
	private VictoryScreenTriviaItem[] trivias;
	private System.Collections.Generic.List<VictoryScreenEmpireToggle> empireToggles = new System.Collections.Generic.List<VictoryScreenEmpireToggle>();

	// Methods
	public override void OnLoad()
	{
		base.OnLoad();
		// Twelve toggle children are reserved before Load, so the radio group has its toggles when
		// it loads.
		this.EmpireRadioGroup.TogglesTable.ReserveChildren(EmpireTogglesMax, this.EmpireTogglePrefab.transform, "Item");
		this.EmpireRadioGroup.Load();
	}

	public override void OnUnload()
	{
		// Unloads the group before destroying the children it was loaded with.
		this.EmpireRadioGroup.Unload();
		this.EmpireRadioGroup.TogglesTable.DestroyAllChildren();
		base.OnUnload();
	}

	protected override void OnBind(VictoryScreenGuiElement guiElement)
	{
		Game.AssertNotNull(this.EndGameSummary);
		this.CreateTrivias();
		this.BindGlobalInformation(this.EndGameSummary.GameDifficulty, this.EndGameSummary.AchievedVictory);
		this.Graphs.Bind(this.EndGameSummary, guiElement);
		this.BindEmpires();
	}

	protected override void OnUnbind()
	{
		this.UnbindTrivias();
		this.UnbindEmpires();
		this.Graphs.Unbind();
	}

	// Methods
	private void BindGlobalInformation(StaticString difficulty, VictoryConditionDefinition victory)
	{
		this.VictoryTypeLabel.Text = Gui.GetLocalizedTitle(victory.Name, false);
		this.VictoryTypeLabel.AgeTransform.AgeTooltip.Content = Gui.GetLocalizedDescription(victory.Name);
		// A difficulty value D gives the key %SettingGameDifficultyDTitle.
		string difficultyTitleKey = string.Format(VictoryScreenScoresPanel.GameDifficultyLocKey, difficulty);
		this.DifficultyLabel.Text = Gui.Localize(difficultyTitleKey);
	}

	private void BindEmpires()
	{
		AgeTransform togglesTable = this.EmpireRadioGroup.TogglesTable;
		togglesTable.ReserveChildren(EmpireTogglesMax, this.EmpireTogglePrefab.transform, "Item");

		// Slot 0 is always the player, and opponents follow in OtherEmpires order; empireToggles
		// is filled in the same order, which lets OnEmpireSelectedCb map a toggle index to an
		// empire.
		this.BindEmpire(togglesTable.Children[0], this.EndGameSummary.PlayerEmpire);

		int togglesIndex = 1;
		foreach (OfflineEmpire opponent in this.EndGameSummary.OtherEmpires)
		{
			this.BindEmpire(togglesTable.Children[togglesIndex], opponent);
			++togglesIndex;
		}
		// Leftover reserved slots are hidden and disabled; for example, 5 empires leave slots 5 to
		// 11 unused.
		while (togglesIndex < togglesTable.Children.Count)
		{
			AgeTransform toggle = togglesTable.Children[togglesIndex];
			toggle.Visible = false;
			toggle.Enable = false;
			++togglesIndex;
		}
		this.EmpireRadioGroup.CurrentSelection = 0;
		this.HighlightEmpire(this.EndGameSummary.PlayerEmpire);
	}

	private void BindEmpire(AgeTransform toggle, OfflineEmpire empire)
	{
		VictoryScreenEmpireToggle empireToggle = toggle.GetComponent<VictoryScreenEmpireToggle>();
		Gui.AssertNotNull(empireToggle);
		// The won flag is set only once the game is over and the empire has won the achieved
		// victory.
		empireToggle.Bind(empire, !this.EndGameSummary.GameInProgress && empire.HasWon(this.EndGameSummary.AchievedVictory.Name));
		empireToggles.Add(empireToggle);
	}

	private void UnbindEmpires()
	{
		this.empireToggles.Clear();
	}

	private void HighlightEmpire(OfflineEmpire empire)
	{
		// Because this clears first, an early return below leaves the score, rank and trivia blank
		// rather than showing the previous empire.
		this.UnhighlightEmpire();

		VictoryConditionDefinition victory = this.EndGameSummary.AchievedVictory;
		OfflineEmpire.VictoryStatus victoryStatus = null;
		if (!empire.VictoryStatusTable.TryGetValue(victory.Name, out victoryStatus))
		{
			return;
		}

		// Only an empire out of play can be victorious: while the game runs, a living empire
		// counts as playing.
		bool isAlliedToPlayer = this.EndGameSummary.IsAlliedToPlayer(empire.Index);
		bool isPlaying = this.EndGameSummary.GameInProgress && !empire.IsEliminated;
		bool isVictorious = !isPlaying && empire.HasWon(this.EndGameSummary.AchievedVictory.Name);
		this.ShowVictoryStatus(empire.Faction, isPlaying, isVictorious, isAlliedToPlayer);
		this.BindAnimatedPortrait(empire.Faction);

		this.ScoreLabel.Text = FloatExtensions.ToString(victoryStatus.Score, 0, false, false);
		// The rank number fills the key, so rank 2 gives %EmpireVictoryRank2Title.
		this.RankLabel.Text = Gui.Localize(string.Format(RankLocKey, victoryStatus.Rank.ToString()));

		// Trivia are placed by type into the fixed slots made in CreateTrivias.
		if (null != empire.Trivias)
		{
			this.TriviasGroup.Visible = true;
			for (int index = 0; index < empire.Trivias.Count; ++index)
			{
				this.BindTrivia(empire.Trivias[index]);
			}
		}
		else
		{
			this.TriviasGroup.Visible = false;
		}

		this.Graphs.HighlightEmpire(empire);
	}

	private void BindAnimatedPortrait(GuiFaction faction)
	{
		GameObject model = (faction != null) ? faction.LoadModel() : null;
		if (null != model)
		{
			this.FactionAnimatedPortrait.Bind(model);
			this.FactionAnimatedPortrait.AgeTransform.Visible = true;
		}
		else
		{
			this.FactionAnimatedPortrait.AgeTransform.Visible = false;
		}
	}

	private void UnhighlightEmpire()
	{
		this.UnbindTrivias();
		this.ScoreLabel.Text = string.Empty;
		this.RankLabel.Text = string.Empty;
	}

	private void ShowVictoryStatus(GuiFaction faction, bool isPlaying, bool isVictorious, bool isPlayer)
	{
		// Compose the keys
		string factionName = (faction != null) ? faction.Faction.AffinityMapping.ToString().Replace("AffinityMapping", "Faction") : GuiEndGameSummary.FactionUnknown.ToString();
		string status = isPlaying ? "Playing" : (isVictorious ? "Victory" : "Defeat");
		// The side suffix is empty for non-allies, so a defeated non-allied empire gets the title
		// key %VictoryScreenDefeatTitle and an allied winner gets
		// %VictoryScreenVictoryPlayerTitle.
		string side = isPlayer ? "Player" : string.Empty;

		// Refresh description field
		this.LoreResumeLabel.Text = !isPlaying ? Gui.Localize(string.Format("%VictoryScreen{0}{1}{2}Description", factionName, status, side)) : string.Empty;
		this.ScoresScreenTitle.Text = Gui.Localize(string.Format("%VictoryScreen{0}{1}Title", status, side));
	}

	private void CreateTrivias()
	{
		if (this.trivias == null)
		{
			// One slot per trivia type, created once and reused on later binds; slot i is named
			// after TriviaType i.
			this.trivias = new VictoryScreenTriviaItem[4];
			for (int triviaTypeIndex = 0; triviaTypeIndex < this.trivias.Length; ++triviaTypeIndex)
			{
				AgeTransform child = this.TriviasTable.InstantiateChild(this.TriviaPrefab, "Trivia_" + ((OfflineEmpire.TriviaType)triviaTypeIndex).ToString());
				VictoryScreenTriviaItem screenTriviaItem = child.GetComponent<VictoryScreenTriviaItem>();
				this.trivias[triviaTypeIndex] = screenTriviaItem;
			}
		}
	}

	private void BindTrivia(OfflineEmpire.Trivia trivia)
	{
        if (this.trivias != null)
        {
            // A second trivia of the same type overwrites the first one in its slot.
            this.trivias[(int)trivia.Type].Bind(trivia);
        }
	}

	private void UnbindTrivias()
	{
		if (this.trivias != null)
		{
			for (int triviaTypeIndex = 0; triviaTypeIndex < this.trivias.Length; ++triviaTypeIndex)
			{
				VictoryScreenTriviaItem screenTriviaItem = this.trivias[triviaTypeIndex];
				if (screenTriviaItem != null)
				{
					screenTriviaItem.Unbind();
				}
			}
		}
	}

	private void OnEmpireSelectedCb(int index)
	{
		// Out-of-range indices, such as those of hidden slots, are ignored.
		if (0 <= index && index < empireToggles.Count)
		{
			this.HighlightEmpire(empireToggles[index].Empire);
		}
	}
}
