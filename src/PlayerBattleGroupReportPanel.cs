/*
 * Fills the player's side of a battle report after the base panel refreshes. It binds the flotilla
 * panel with the group's non-reinforcement flotillas, then gathers the earned honor and resource
 * rewards into one dictionary keyed by resource symbol. It builds the experience line and an honor
 * tooltip that breaks the gain down per component. The registry-driven honor settings are read
 * once, lazily, and kept for the panel's lifetime. The rewards table is visible when either of its
 * two labels is.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;

public class PlayerBattleGroupReportPanel : BattleGroupReportPanel
{
	public AgeTransform RewardsTable;

	public AgePrimitiveLabel ResourcesEarnedTitleLabel;

	public AgePrimitiveLabel TotalExperienceTitleLabel;

	public BattleFlotillasPanel BattleFlotillasPanel;

	/// <summary>
	/// Maps a resource symbol string to the summed amount; cleared on each Refresh.
	/// </summary>
	private Dictionary<string, float> resourcesEarned = new Dictionary<string, float>();

	private StaticString[] honorComponents;

	private StaticString[] honorComponentFormats;

	/// <summary>
	/// -1 marks "not read yet" for MaximumHonorGain.
	/// </summary>
	private float maximumHonorGain = -1f;

	private StaticString[] HonorComponents
	{
		get
		{
			if (this.honorComponents == null)
			{
				// Read once; the registry call is given "UNDEFINED" as its default.
				string[] arrayValue = Runtime.Registry.GetArrayValue<string>("Gameplay/Encounter/HonorComponents", "UNDEFINED");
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
				// One localization key per honor component, in the same order; a component named X
				// gives "%NotificationBattleReportXFormat".
				this.honorComponentFormats = new StaticString[this.HonorComponents.Length];
				for (int i = 0; i < this.honorComponentFormats.Length; i++)
				{
					this.honorComponentFormats[i] = string.Concat("%NotificationBattleReport", this.HonorComponents[i], "Format");
				}
			}
			return this.honorComponentFormats;
		}
	}

	private float MaximumHonorGain
	{
		get
		{
			if (this.maximumHonorGain == -1f)
			{
				// Read once from the registry, falling back to 10.
				this.maximumHonorGain = Runtime.Registry.GetValue<float>("Gameplay/Encounter/MaximumHonorGain", 10f);
			}
			return this.maximumHonorGain;
		}
	}

	public PlayerBattleGroupReportPanel()
	{
	}

	protected override void Refresh()
	{
		base.Refresh();
		// The flotilla panel is unbound and hidden before being bound again with this refresh's
		// flotillas.
		this.BattleFlotillasPanel.Unbind();
		this.BattleFlotillasPanel.Hide(true);
		bool hasRetreated = this.EncounterGroup.HasRetreated();
		bool enemyHasRetreated = false;
		if (this.EncounterGroup.Encounter != null && this.EncounterGroup.Encounter.GetEnemyGroup(this.EncounterGroup.Index) != null)
		{
			enemyHasRetreated = this.EncounterGroup.Encounter.GetEnemyGroup(this.EncounterGroup.Index).HasRetreated();
		}
		bool anySideRetreated = enemyHasRetreated || hasRetreated;
		// A retreat counts as failed when the group retreated but its main garrison has no
		// estimated escape node.
		bool failedRetreat = this.EncounterGroup.HasRetreated() && this.EncounterGroup.GetMainGarrison().EstimatedEscapeNode == null;
		List<GuiFlotilla> guiFlotillas = new List<GuiFlotilla>();
		for (int i = 0; i < this.EncounterGroup.Flotillas.Length; i++)
		{
			if (!this.EncounterGroup.Flotillas[i].Reinforcement)
			{
				// Each entry gets its index among all flotillas, while the count covers
				// non-reinforcements only. For example, flotillas [normal, reinforcement, normal]
				// give indexes 0 and 2 with a count of 2.
				guiFlotillas.Add(new GuiFlotilla(this.EncounterGroup.Flotillas[i], i, (
					from flotilla in this.EncounterGroup.Flotillas
					where !flotilla.Reinforcement
					select flotilla).Count<EncounterFlotilla>(), this.EncounterGroup.Status, anySideRetreated, failedRetreat));
			}
		}
		this.BattleFlotillasPanel.Bind(this.mainGuiBattleGarrisons, guiFlotillas, base.gameObject, this.OtherEmpire);
		this.BattleFlotillasPanel.Show(true);
		string honorTooltip = Gui.Localize("%NotificationBattleReportResourcesEarnedDescription");
		this.resourcesEarned.Clear();
		float honorGain = this.EncounterGroup.Encounter.ComputeHonorGain(this.EncounterGroup.Leader.Empire);
		// Honor is listed only for empires that can use it and only when nonzero. A negative gain
		// is listed but gets no per-component breakdown.
		if (this.EncounterGroup.Leader.Empire.CanUseHonor && honorGain != 0f)
		{
			this.resourcesEarned.Add(Gui.GetSymbolString(SimulationProperties.Empire.NetEmpireHonor, true, false), honorGain);
			if (honorGain > 0f)
			{
				float[] honorComponentGains = this.EncounterGroup.Encounter.ComputeHonorGain(this.EncounterGroup.Leader.Empire, this.HonorComponents);
				// Walks the component gains in the same order as the format keys, each shown with
				// one decimal.
				for (int i1 = 0; i1 < this.HonorComponentFormats.Length; i1++)
				{
					honorTooltip = string.Concat(honorTooltip, "\n", Gui.Localize(this.HonorComponentFormats[i1], new object[] { honorComponentGains[i1].ToString(1, false, false) }));
				}
				// When the gain reaches the registry maximum, a note in the "UnaffordableCost"
				// color is added to the tooltip.
				if (honorGain >= this.MaximumHonorGain)
				{
					string maximumHonorText = Gui.Localize("%NotificationBattleReportMaximumHonorReachedFormat", new object[] { this.MaximumHonorGain });
					var colorForAffordability = Gui.GetColor("UnaffordableCost", false);
					honorTooltip = string.Concat(honorTooltip, "\n", Gui.ColorizeText(maximumHonorText, colorForAffordability));
				}
			}
		}
		// Rewards count only when the group did not retreat. Positive amounts other than
		// EmpireBattleWon are summed per symbol, so a reward with the same symbol as honor adds to
		// that entry. Resources without a symbol are skipped.
		if (!this.EncounterGroup.HasRetreated())
		{
			for (int j = 0; j < this.EncounterGroup.EmpireRewards.Count; j++)
			{
				EncounterEmpireReward_Resource item = this.EncounterGroup.EmpireRewards[j] as EncounterEmpireReward_Resource;
				if (item != null && item.Amount > 0f && item.ResourceName != SimulationProperties.Empire.EmpireBattleWon)
				{
					string symbolString = Gui.GetSymbolString(item.ResourceName, true, false);
					if (!string.IsNullOrEmpty(symbolString))
					{
						if (!this.resourcesEarned.ContainsKey(symbolString))
						{
							this.resourcesEarned.Add(symbolString, item.Amount);
						}
						else
						{
							this.resourcesEarned[symbolString] += item.Amount;
						}
					}
				}
			}
		}
		if (!this.EncounterGroup.HasRetreated())
		{
			this.TotalExperienceTitleLabel.Visible = true;
			this.TotalExperienceTitleLabel.Text = Gui.Localize("%NotificationBattleReportTotalExperienceTitle", new object[] { this.EncounterGroup.GetPropertyValue("EarnedExperience") });
			// Hero experience is appended in brackets, with no decimals, only when positive.
			float propertyValue = this.EncounterGroup.GetPropertyValue("EarnedExperienceForHero");
			if (propertyValue > 0f)
			{
				this.TotalExperienceTitleLabel.Text += Gui.HighlightText(string.Format(" ([hero]{0})", propertyValue.ToString(0, false, false)));
			}
		}
		else
		{
			this.TotalExperienceTitleLabel.Visible = false;
		}
		if (this.resourcesEarned.Count > 0)
		{
			this.ResourcesEarnedTitleLabel.Visible = true;
			string resourcesText = string.Empty;
			foreach (KeyValuePair<string, float> keyValuePair in this.resourcesEarned)
			{
				// Amounts under 10 keep one decimal and others none, rounding down; for example
				// 7.46 shows as 7.4 and 12.9 as 12.
				string formattedAmount = Gui.FormatAmount(keyValuePair.Value, false, Gui.Rounding.Floor, false, (keyValuePair.Value < 10f ? 1 : 0));
				// Each entry is the highlighted amount, a non-breaking space, the symbol, then two
				// spaces before the next entry.
				resourcesText = string.Concat(resourcesText, string.Format("{0}\u00A0{1}  ", Gui.HighlightText(formattedAmount), keyValuePair.Key));
			}
			this.ResourcesEarnedTitleLabel.Text = Gui.Localize("%NotificationBattleReportResourcesEarnedTitle", new object[] { resourcesText });
			// The honor tooltip is attached only when the resources line is shown.
			this.ResourcesEarnedTitleLabel.AgeTransform.AgeTooltip.Content = honorTooltip;
		}
		else
		{
			this.ResourcesEarnedTitleLabel.Visible = false;
		}
		this.RewardsTable.Visible = this.ResourcesEarnedTitleLabel.Visible || this.TotalExperienceTitleLabel.Visible;
	}
}
