/*
 * Shows the extra values that a colonized planet receives from mining probes. The enumerator is
 * loaded and refreshed only for a GuiPlanet target whose planet is colonized and whose
 * mining-probe bonus property is above float.Epsilon. Other non-null targets hide the panel
 * without a failure.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureFidsiFromMiningProbe : GuiPanelFeature
{
    public FidsiEnumerator FidsiEnumerator;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            FailAndHide("Target is null.");
            return;
        }
        GuiPlanet guiPlanet = this.target as GuiPlanet;
        if (guiPlanet == null)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        ColonizedPlanet colonizedPlanet = guiPlanet.Planet.ColonizedPlanet;
        if (colonizedPlanet == null)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        // Comparing against float.Epsilon rather than 0 treats zero and every negative value as
        // having no bonus.
        if(colonizedPlanet.GetPropertyValue(SimulationProperties.Planet.PlanetHasBonusesFromMiningProbes) <= float.Epsilon)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        this.FidsiEnumerator.LoadMiningProbePlanet(null, AgeTooltipAnchorMode.BottomSide);
        this.FidsiEnumerator.Refresh(colonizedPlanet, 1f);
        base.AgeTransform.ArrangeChildren(false);
    }
}
