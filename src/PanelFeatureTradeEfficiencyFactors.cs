/*
 * Lists the factors behind a system's trade-route efficiency: trading structure, neighbour counts,
 * system level, population, income modifier from improvements, and assigned governor. Both a
 * factors-provider target and an Empire context are required; otherwise the panel fails and hides.
 * Each optional group shows only when its factor is present, and the panel is rearranged at the
 * end so hidden groups collapse.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;


public class PanelFeatureTradeEfficiencyFactors : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		ITradeEfficiencyFactorsProvider tradeEfficiencyFactorsProvider = this.target as ITradeEfficiencyFactorsProvider;
		if (tradeEfficiencyFactorsProvider == null)
		{
			this.FailAndHide("factorsProvider is null.", new object[0]);
			return;
		}
		Empire empire = this.context as Empire;
		if (empire == null)
		{
			this.FailAndHide("inspectedEmpire is null.", new object[0]);
			return;
		}
		string tradingStructureDefinitionName = tradeEfficiencyFactorsProvider.TradingStructureDefinitionName;
		// A null or empty structure name hides the group. Otherwise the same name is the key for
		// both the medium icon and the alternate title.
		this.TradingStructureGroup.Visible = !string.IsNullOrEmpty(tradingStructureDefinitionName);
		if (this.TradingStructureGroup.Visible)
		{
			this.TradingStructureIcon.Image = Gui.GetTexture(tradingStructureDefinitionName, Gui.ImageSize.Medium, null);
			this.TradingStructureLabel.Text = Gui.GetAltTitle(tradingStructureDefinitionName);
		}
		this.NeighborsCountLabel.Text = Gui.Localize("%SystemManagementScanViewNeighboursCountDescription", new object[]
		{
			tradeEfficiencyFactorsProvider.ColonyNeighboursCount,
			tradeEfficiencyFactorsProvider.NodeNeighboursCount
		});
		this.SystemLevelLabel.Text = Gui.Localize("%SystemLevelTitle") + " " + tradeEfficiencyFactorsProvider.SystemLevel.ToString();
		this.SystemPopulationLabel.Text = tradeEfficiencyFactorsProvider.Population.ToString() + " " + Gui.Localize("%StarSystemPopulationModalWindowSystemPopulationTitle");
		float tradingRouteIncomeModifier = tradeEfficiencyFactorsProvider.TradingRouteIncomeModifier;
		// A modifier of exactly 1 means no bonus or malus and hides the group.
		this.SystemImprovementsGroup.Visible = (tradingRouteIncomeModifier != 1f);
		if (this.SystemImprovementsGroup.Visible)
		{
			// Converts the modifier to a signed percentage: 1.25 gives 25, shown as "+25", and
			// 0.75 gives -25, which carries its own minus sign. Only positive values get the
			// prefix.
			float incomeModifierPercent = (tradingRouteIncomeModifier - 1f) * 100f;
			string incomeModifierText = ((incomeModifierPercent <= 0f) ? string.Empty : "+") + incomeModifierPercent;
			this.SystemImprovementsLabel.Text = Gui.Localize("%SystemManagementScanViewTradingRouteIncomeModifierTitle", new object[]
			{
				incomeModifierText
			});
			// The group takes the label's current height so the final arrangement sizes it to the
			// text.
			this.SystemImprovementsGroup.Height = this.SystemImprovementsLabel.AgeTransform.Height;
		}
		this.SystemGovernorGroup.Visible = (tradeEfficiencyFactorsProvider.AssignedHero != null);
		if (this.SystemGovernorGroup.Visible)
		{
			this.SystemGovernorLabel.Text = Gui.Localize("%HeroAssignmentGovernorTitle") + " " + tradeEfficiencyFactorsProvider.AssignedHero.LocalizedName;
		}
		base.AgeTransform.ArrangeChildren(false);
	}

	[Header("Trading Structure")]
	public AgeTransform TradingStructureGroup;

	public AgePrimitiveImage TradingStructureIcon;

	public AgePrimitiveLabel TradingStructureLabel;

	[Header("Neighbors")]
	public AgePrimitiveLabel NeighborsCountLabel;

	[Header("System Level")]
	public AgePrimitiveLabel SystemLevelLabel;

	[Header("System Population")]
	public AgePrimitiveLabel SystemPopulationLabel;

	[Header("System Improvements")]
	public AgeTransform SystemImprovementsGroup;

	public AgePrimitiveLabel SystemImprovementsLabel;

	[Header("System Governor")]
	public AgeTransform SystemGovernorGroup;

	public AgePrimitiveLabel SystemGovernorLabel;
}
