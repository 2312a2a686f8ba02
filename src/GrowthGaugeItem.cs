/*
 * Fills a linear growth gauge with GrowthItem's growth values, tinting the images on its positive
 * and negative diff parts.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GrowthGaugeItem : GrowthItem
{
  public ProgressGauge GlobalGrowthGauge;

  public override void Bind(ColonizedStarSystem colonizedStarSystem)
  {
    base.Bind(colonizedStarSystem);
    float stock;
    float net;
    float min;
    float max;
    this.GetGrowthValues(colonizedStarSystem, out stock, out net, out min, out max);
    ((Component) this.GlobalGrowthGauge.PositiveDiffGauge).GetComponent<AgePrimitiveImage>().TintColor = Gui.GetColor((StaticString) "ColorGrowthPositive", false);
    ((Component) this.GlobalGrowthGauge.NegativeDiffGauge).GetComponent<AgePrimitiveImage>().TintColor = Gui.GetColor((StaticString) "ColorGrowthNegative", false);
    this.GlobalGrowthGauge.Refresh(min, max, stock, net);
  }
}
