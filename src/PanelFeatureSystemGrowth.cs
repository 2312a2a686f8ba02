/*
 * Fills a system growth panel from an ISystemGrowthProvider: stock against maximum, net growth,
 * turns until the next population change, and which population will change. The panel hides itself
 * when there is no colonized system, the maximum is negative, or no population type should grow.
 * Net growth drives the rest: zero growth shows a grey no-progress title and hides both the turns
 * line and the next-population line.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Simulation;
using UnityEngine;


public class PanelFeatureSystemGrowth : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		ISystemGrowthProvider systemGrowthProvider = this.target as ISystemGrowthProvider;
		if (systemGrowthProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a ISystemGrowthProvider.", new object[]
			{
				this.target
			});
			return;
		}
		// A negative maximum counts as having no growth to show, so the panel is hidden without
		// logging a failure.
		if (systemGrowthProvider.ColonizedStarSystem == null || systemGrowthProvider.RelativeSystemGrowthMax < 0f)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		if (systemGrowthProvider.ColonizedStarSystem.PopulationTypesWhichShouldGrowCount == 0)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		this.StockValue.Text = string.Format("{0}/{1}", new object[]
		{
			systemGrowthProvider.RelativeSystemGrowthStock.ToString(0, false, false),
			systemGrowthProvider.RelativeSystemGrowthMax.ToString(0, false, false)
		});
		PopulationChange nextChange = systemGrowthProvider.NextChange;
		float netSystemGrowth = systemGrowthProvider.NetSystemGrowth;
		if (netSystemGrowth == 0f)
		{
			this.GainValue.Text = "%PanelFeatureGrowthNoProgressTitle";
			this.GainValue.TintColor = Color.grey;
		}
		else
		{
			this.GainValue.Text = netSystemGrowth.ToString(0, false, true);
			this.GainValue.TintColor = ((netSystemGrowth <= 0f) ? Gui.GetColor("ColorGrowthNegative", false) : Gui.GetColor("ColorGrowthPositive", false));
		}
		this.GrowthTurnsLine.Visible = (netSystemGrowth != 0f);
		int turnsBeforeChange = systemGrowthProvider.TurnsBeforeChange;
		if (this.GrowthTurnsLine.Visible)
		{
			// A negative turn count means no change is scheduled. If at least one population is
			// already present, this reads as the planets being full; otherwise it shows a bare
			// dash with the turn icon.
			if (turnsBeforeChange < 0)
			{
				if (systemGrowthProvider.PopulationCount > 0)
				{
					this.TurnsValue.Text = "%PanelFeatureGrowthNextPopulationPlanetsFullTitle";
				}
				else
				{
					this.TurnsValue.Text = "--[turnColored]";
				}
			}
			else
			{
				this.TurnsValue.Text = turnsBeforeChange.ToString() + "[turnColored]";
			}
			// Only Loss gets its own turns title; Gain and every other value, None included, share
			// the gain title.
			switch (nextChange)
			{
			case PopulationChange.Gain:
				this.TurnsTitle.Text = "%PanelFeatureGrowthTurnsGainTitle";
				break;
			case PopulationChange.Loss:
				this.TurnsTitle.Text = "%PanelFeatureGrowthTurnsLossTitle";
				break;
			default:
				this.TurnsTitle.Text = "%PanelFeatureGrowthTurnsGainTitle";
				break;
			}
		}
		// The next-population line needs both non-zero growth and a known turn count. For example,
		// growth 3 with turns -1 shows the turns line but hides this one.
		this.NextPopulationLine.Visible = (this.GrowthTurnsLine.Visible && turnsBeforeChange >= 0);
		if (this.NextPopulationLine.Visible)
		{
			switch (nextChange)
			{
			case PopulationChange.Gain:
				this.NextPopulationTitle.Text = "%PanelFeatureGrowthNextPopulationGainTitle";
				break;
			case PopulationChange.Loss:
				this.NextPopulationTitle.Text = "%PanelFeatureGrowthNextPopulationLossTitle";
				break;
			case PopulationChange.None:
				this.NextPopulationTitle.Text = "%PanelFeatureGrowthNextPopulationNoneTitle";
				break;
			}
			Population nextChangingPopulation = systemGrowthProvider.NextChangingPopulation;
			// When no population is named, the value label keeps whatever text it had and only the
			// title is updated.
			if (nextChangingPopulation != null)
			{
				GuiPopulationDefinition guiPopulationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(nextChangingPopulation.Affinity);
				this.NextPopulationValue.Text = guiPopulationDefinition.GetFullTitle(true, true);
			}
		}
		base.AgeTransform.ArrangeChildren(false);
	}

	public AgeTransform GrowthStockLine;

	public AgePrimitiveLabel StockTitle;

	public AgePrimitiveLabel StockValue;

	public AgeTransform GrowthGainLine;

	public AgePrimitiveLabel GainTitle;

	public AgePrimitiveLabel GainValue;

	public AgeTransform GrowthTurnsLine;

	public AgePrimitiveLabel TurnsTitle;

	public AgePrimitiveLabel TurnsValue;

	public AgeTransform NextPopulationLine;

	public AgePrimitiveLabel NextPopulationTitle;

	public AgePrimitiveLabel NextPopulationValue;
}
