/*
 * Shows the output of a planet's mining probe under a title that counts its remaining turns. A
 * target that is not a simulation object provider is reported as a failure, and only a GuiPlanet
 * that is mining gets displayed. The enumerator is refreshed from the probe itself, scaled by the
 * planet's mining stats multiplier.
 */
using Cyrotor.Unity.Gui;
using Cyrotor;
using UnityEngine;

public class PanelFeatureFidsiMiningProbe : GuiPanelFeature
{
    public AgePrimitiveLabel Title;
    public FidsiEnumerator FidsiEnumerator;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            FailAndHide("Target is null.");
            return;
        }
        ISimulationObjectProvider simulationObjectProvider = this.target as ISimulationObjectProvider;
        if (simulationObjectProvider == null)
        {
            FailAndHide("Target '{0}' is not a ISimulationObjectProvider.", new object[]
            {
                this.target
            });
            return;
        }
        GuiPlanet guiPlanet = this.target as GuiPlanet;
        if (guiPlanet == null || !guiPlanet.IsMining)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        // Joins the localized title with the highlighted remaining lifetime, e.g. a lifetime of 3
        // gives "<title> (3[turn])" with 3 highlighted.
        this.Title.Text = string.Format("{0} ({1}[turn])",
            Gui.Localize("%PanelFeatureFidsiMiningProbeOutputTitle"),
            Gui.HighlightText(guiPlanet.Planet.MiningProbe.RemainingLifetime.ToString()));
        this.FidsiEnumerator.LoadPlanet(guiPlanet.Planet, null, AgeTooltipAnchorMode.BottomSide);
        this.FidsiEnumerator.Refresh(guiPlanet.Planet.MiningProbe, guiPlanet.MiningPlanetStatsMultiplier);
        base.AgeTransform.ArrangeChildren(false);
    }
}
