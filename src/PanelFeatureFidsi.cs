/*
 * Fills a FidsiEnumerator from either a star system or a single simulation object. A star system
 * is shown only when the player's empire has colonized it, and the base-output title is then
 * hidden. Any other provider gets planet mode, with the title shown. The children are arranged
 * after the enumerator refreshes.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor;
using UnityEngine;

public class PanelFeatureFidsi : GuiPanelFeature
{
    public AgePrimitiveLabel BasePlanetOutputTitle;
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
        // A GuiStarSystem has also passed the ISimulationObjectProvider check above, yet its
        // values come from ColonizedStarSystem rather than SimulationObject, so this branch is
        // tested first.
        if (this.target is GuiStarSystem)
        {
            this.BasePlanetOutputTitle.Visible = false;
            GuiStarSystem guiStarSystem = this.target as GuiStarSystem;
            // Uncolonized systems and systems colonized by another empire hide the panel.
            if (guiStarSystem.ColonizedStarSystem != null && guiStarSystem.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
            {
                this.FidsiEnumerator.LoadStarSystem(null, AgeTooltipAnchorMode.BoundsBottom);
                this.FidsiEnumerator.Refresh(guiStarSystem.ColonizedStarSystem, 1f);
            }
            else
            {
                base.AgeTransform.Visible = false;
                return;
            }
        }
        else
        {
            // The title's visibility is set on every Bind, since the same panel may show a system
            // and later a planet.
            this.BasePlanetOutputTitle.Visible = true;
            this.FidsiEnumerator.LoadPlanet(false, false, null, AgeTooltipAnchorMode.BoundsBottom);
            this.FidsiEnumerator.Refresh(simulationObjectProvider.SimulationObject, 1f);
        }
        base.AgeTransform.ArrangeChildren(false);
    }
}
