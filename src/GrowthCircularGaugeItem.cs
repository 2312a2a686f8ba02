/*
 * Fills a circular growth gauge with GrowthItem's growth values and colours, then rewrites the
 * turn label so counts above 99 show as "99+" and negative counts as "--".
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GrowthCircularGaugeItem : GrowthItem
{
  public ProgressCircularDiffGauge GlobalGrowthGauge;

  public override void Bind(ColonizedStarSystem colonizedStarSystem)
  {
    base.Bind(colonizedStarSystem);
    float stock;
    float net;
    float min;
    float max;
    this.GetGrowthValues(colonizedStarSystem, out stock, out net, out min, out max);
    this.GlobalGrowthGauge.PositiveDiffGauge.TintColor = Gui.GetColor((StaticString) "ColorGrowthPositive", false);
    this.GlobalGrowthGauge.NegativeDiffGauge.TintColor = Gui.GetColor((StaticString) "ColorGrowthNegative", false);
    this.GlobalGrowthGauge.Refresh(min, max, stock, net);
    // Overrides the label set by the base Bind. For example, 150 turns shows "99+" and -1 shows
    // "--".
    this.TurnsBeforeNextPop.Text = (this.TurnsBeforeChange < 0 ? "--" : (this.TurnsBeforeChange > 99 ? "99+" : this.TurnsBeforeChange.ToString())) + "[turnColored]";
  }
}
