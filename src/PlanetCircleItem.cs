/*
 * Draws one planet of a star system as a tinted circle with optional overlay feedbacks, and keeps
 * it current as the planet changes. Bind picks the planet by index from the StarSystemNode, caches
 * colour and texture GUI elements looked up by name, and subscribes to the planet's curiosity and
 * mining-probe events. Unbind detaches those handlers and hides the item. Refresh takes the
 * player's exploration state and sets the circle's look, tooltip and overlays from GuiPlanet and
 * the cached elements, so Bind has to run first. Both event handlers call Refresh again with the
 * exploration state read for Gui.PlayerEmpire.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.ComponentModel;
using UnityEngine;

public class PlanetCircleItem : GuiBehaviour
{
    /// <summary>
    /// Main circle; Refresh sets its tint and texture from the exploration state and the planet
    /// status.
    /// </summary>
    public AgePrimitiveImage CircleImage;

    /// <summary>
    /// Optional animated ring, shown only while the planet is revealed and still has searchable
    /// curiosities.
    /// </summary>
    public AgeTransform CuriosityAnimatedCircle;
    
    /// <summary>
    /// Optional marker shown for unique planets, tinted like the circle.
    /// </summary>
    public AgePrimitiveImage UniquePlanetFeedback;

    /// <summary>
    /// Optional background, hidden at the start of each Refresh and turned on again by any active
    /// mining, terraformation or anomaly reduction feedback.
    /// </summary>
    public AgePrimitiveSector AnimationBackground;

    public AgePrimitiveImage MiningProbeFeedback;

    public AgePrimitiveImage TerraformationFeedback;

    public AgePrimitiveImage AnomalyReductionFeedback;

    public AgePrimitiveImage GhostFeedback;

    /// <summary>
    /// Colour and texture sources fetched from Gui by name in Bind; Refresh reads them.
    /// </summary>
    private ExtendedGuiElement planetUnknownGuiElement;

    private ExtendedGuiElement planetColonizableGuiElement;

    private ExtendedGuiElement planetUncolonizableGuiElement;

    private ExtendedGuiElement planetDestroyedGuiElement;

    private ExtendedGuiElement planetUncolonizablePirateLairGuiElement;

    private ExtendedGuiElement planetColonizablePirateLairGuiElement;

    public bool IsBound { get; private set; }

    private StarSystemNode StarSystemNode { get; set; }

    private GuiPlanet GuiPlanet { get; set; }

    /// <summary>
    /// Last state passed to Refresh; the curiosity ring check compares against it.
    /// </summary>
    private EntityExploration.State ExplorationState { get; set; }

    public void Bind(StarSystemNode starSystemNode, int index)
    {
        // Rebinding an item that is already bound unbinds it first, so the old planet's handlers
        // are detached before new ones are attached.
        if (this.IsBound)
        {
            this.Unbind();
        }
        
        this.StarSystemNode = starSystemNode;
        planetUnknownGuiElement = Gui.GetExtendedGuiElement("PlanetUnknown");
        planetColonizableGuiElement = Gui.GetExtendedGuiElement("PlanetColonizable");
        planetUncolonizableGuiElement = Gui.GetExtendedGuiElement("PlanetUncolonizable");
        planetDestroyedGuiElement = Gui.GetExtendedGuiElement("PlanetDestroyed");
        planetUncolonizablePirateLairGuiElement = Gui.GetExtendedGuiElement("PlanetUncolonizableInPirateLairSystem");
        planetColonizablePirateLairGuiElement = Gui.GetExtendedGuiElement("PlanetColonizableInPirateLairSystem");
        
        // The ring is stopped and hidden on every bind so a reused item does not keep the previous
        // planet's animation; Refresh restarts it when needed.
        if (this.CuriosityAnimatedCircle != null)
        {
            this.CuriosityAnimatedCircle.Visible = false;
            this.CuriosityAnimatedCircle.ResetAllModifiers(true, false, false);
        }

        // An index past the last planet hides the item and leaves GuiPlanet unset: with three
        // planets, indices 0 to 2 are shown and index 3 is hidden.
        this.AgeTransform.Visible = index < this.StarSystemNode.Planets.Count;
        if (this.AgeTransform.Visible)
        {
            this.GuiPlanet = new GuiPlanet(this.StarSystemNode.Planets[index]);
            // These subscriptions make the item redraw itself when the planet's curiosities or
            // mining probe change.
            this.GuiPlanet.Planet.CuriosityCollectionChanged += this.Planet_CuriosityCollectionChanged;
            this.GuiPlanet.Planet.OnMiningProbeChanged += this.Planet_OnMiningProbeChanged;
        }

        // Set even when the item was hidden for an out-of-range index, so a later Bind still goes
        // through Unbind.
        this.IsBound = true;
    }

    public void Unbind()
    {
        // GuiPlanet is null when the item was hidden at bind time, and then there are no handlers
        // to detach.
        if (this.GuiPlanet != null)
        {
            this.GuiPlanet.Planet.CuriosityCollectionChanged -= this.Planet_CuriosityCollectionChanged;
            this.GuiPlanet.Planet.OnMiningProbeChanged -= this.Planet_OnMiningProbeChanged;
            this.GuiPlanet = null;
        }

        this.AgeTransform.Visible = false;

        planetDestroyedGuiElement = null;
        planetUncolonizableGuiElement = null;
        planetColonizableGuiElement = null;
        planetUnknownGuiElement = null;

        this.StarSystemNode = null;
        this.IsBound = false;
    }

    /// <summary>
    /// Stores the state, then takes one of two paths: below Revealed only the unknown look and a
    /// generic tooltip are shown; at Revealed or above the status look, a planet tooltip and the
    /// overlays are set.
    /// </summary>
    public void Refresh(EntityExploration.State explorationState)
    {
        this.ExplorationState = explorationState;

        if (this.AnimationBackground != null)
        {
            // Hidden first so it ends up visible only if one of the feedbacks below turns it on
            // during this pass.
            this.AnimationBackground.AgeTransform.Visible = false;
        }
        
        // Relies on the ordering of EntityExploration.State, where every state below Revealed
        // counts as unknown.
        if (this.ExplorationState < EntityExploration.State.Revealed)
        {
            this.CircleImage.TintColor = this.planetUnknownGuiElement.Color;
            this.CircleImage.Image = Gui.GetTexture(this.planetUnknownGuiElement, Gui.ImageSize.Small, null);

            // An empty class gives a plain text tooltip rather than the planet tooltip.
            this.AgeTransform.AgeTooltip.Class = string.Empty;
            this.AgeTransform.AgeTooltip.Content = Gui.Localize("%PlanetStatusUnknownDescription");
        }
        else
        {
            // A planet in a pirate lair system takes the uncolonizable pirate lair look, whatever
            // its status.
            if(GuiPlanet.Planet.IsPlanetInPirateLairStarSystem())
            {
                this.CircleImage.TintColor = this.planetUncolonizablePirateLairGuiElement.Color;
                this.CircleImage.Image = Gui.GetTexture(this.planetUncolonizablePirateLairGuiElement, Gui.ImageSize.Small, null);
            }
            else
            {
                // A status without a case here leaves the circle as the previous Refresh set it.
                switch (this.GuiPlanet.PlanetStatus)
                {
                case GuiPlanet.PlanetStatuses.ColonizedByMe:
                case GuiPlanet.PlanetStatuses.ColonizedByEnemy:
                case GuiPlanet.PlanetStatuses.Outpost:
                case GuiPlanet.PlanetStatuses.OutpostBy: 
                    // Colonies and outposts take the colour of the empire that owns
                    // ColonizedPlanet.
                    this.CircleImage.TintColor = this.GuiPlanet.Planet.ColonizedPlanet.Empire.Color;
                    this.CircleImage.Image = Gui.GetTexture("PlanetColonized", Gui.ImageSize.Small, null);
                    break;

                case GuiPlanet.PlanetStatuses.Colonizable:
                    this.CircleImage.TintColor = this.planetColonizableGuiElement.Color;
                    this.CircleImage.Image = Gui.GetTexture(this.planetColonizableGuiElement, Gui.ImageSize.Small, null);
                    break;

                case GuiPlanet.PlanetStatuses.Hostile:
                case GuiPlanet.PlanetStatuses.Unavailable:
                    this.CircleImage.TintColor = this.planetUncolonizableGuiElement.Color;
                    this.CircleImage.Image = Gui.GetTexture(this.planetUncolonizableGuiElement, Gui.ImageSize.Small, null);
                    break;

                case GuiPlanet.PlanetStatuses.Destroyed:
                    this.CircleImage.TintColor = this.planetDestroyedGuiElement.Color;
                    this.CircleImage.Image = Gui.GetTexture(this.planetDestroyedGuiElement, Gui.ImageSize.Small, null);
                    break;
                }
            }

            // The PlanetSimple class uses the GuiPlanet as both target and context of the tooltip.
            this.AgeTransform.AgeTooltip.Class = "PlanetSimple";
            this.AgeTransform.AgeTooltip.Content = this.GuiPlanet.Name;
            this.AgeTransform.AgeTooltip.Target = this.GuiPlanet;
            this.AgeTransform.AgeTooltip.Context = this.GuiPlanet;

            if (this.UniquePlanetFeedback != null)
            {
                // Copies the circle tint after the status switch, so the marker matches whichever
                // look was chosen.
                this.UniquePlanetFeedback.TintColor = this.CircleImage.TintColor;
                this.UniquePlanetFeedback.AgeTransform.Visible = this.GuiPlanet.Planet.IsUnique;
            }

            if (this.MiningProbeFeedback != null)
            {
                // The probe feedback needs both a probe and an owning empire; the probe owner's
                // colour tints it.
                if (this.GuiPlanet.Planet.MiningProbe != null && this.GuiPlanet.Planet.MiningProbe.Empire != null)
                {
                    this.MiningProbeFeedback.TintColor = this.GuiPlanet.Planet.MiningProbe.Empire.Color;
                    this.MiningProbeFeedback.Visible = true;

                    if (this.AnimationBackground != null)
                    {
                        this.AnimationBackground.AgeTransform.Visible = true;
                    }
                }
                else
                {
                    this.MiningProbeFeedback.Visible = false;
                }
            }

            if (this.TerraformationFeedback != null)
            {
                // An action counts as in progress while its state is at or below Main in the
                // EntityActionState ordering.
                if (this.GuiPlanet.TerraformationInProgress != null && this.GuiPlanet.TerraformationInProgress.State <= EntityActionState.Main)
                {
                    this.TerraformationFeedback.TintColor = this.GuiPlanet.Planet.TerraformationInProgress.Empire.Color;
                    this.TerraformationFeedback.Visible = true;

                    if (this.AnimationBackground != null)
                    {
                        this.AnimationBackground.AgeTransform.Visible = true;
                    }
                }
                else
                {
                    this.TerraformationFeedback.Visible = false;
                }
            }

            if (this.AnomalyReductionFeedback != null)
            {
                // Same rule as terraformation: shown while the reduction's state is at or below
                // Main, tinted with its empire's colour.
                if (this.GuiPlanet.AnomalyReductionInProgress != null && this.GuiPlanet.AnomalyReductionInProgress.State <= EntityActionState.Main)
                {
                    this.AnomalyReductionFeedback.TintColor = this.GuiPlanet.AnomalyReductionInProgress.Empire.Color;
                    this.AnomalyReductionFeedback.Visible = true;

                    if (this.AnimationBackground != null)
                    {
                        this.AnimationBackground.AgeTransform.Visible = true;
                    }
                }
                else
                {
                    this.AnomalyReductionFeedback.Visible = false;
                }
            }

            if (this.GhostFeedback != null)
            {
                // A ghost colony is shown only when the player's visibility of its star system is
                // at least Known; unlike the other feedbacks it does not turn on the background.
                if (this.GuiPlanet.Planet.GhostColonizedPlanet != null && this.GuiPlanet.Planet.GhostColonizedPlanet.ColonizedStarSystem.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Known)
                {
                    this.GhostFeedback.TintColor = this.GuiPlanet.Planet.GhostColonizedPlanet.Empire.Color;
                    this.GhostFeedback.Visible = true;
                }
                else
                {
                    this.GhostFeedback.Visible = false;
                }
            }
        }

        if (this.CuriosityAnimatedCircle != null)
        {
            // This check runs on both paths, so an unrevealed planet always hides the ring even if
            // it has curiosities.
            if (this.GuiPlanet.SearchableCuriosityCount > 0 && this.ExplorationState >= EntityExploration.State.Revealed)
            {
                // Modifiers start only on the change from hidden to visible, so repeated refreshes
                // do not restart the animation; hiding resets them.
                if (this.CuriosityAnimatedCircle.Visible == false)
                {
                    this.CuriosityAnimatedCircle.Visible = true;
                    this.CuriosityAnimatedCircle.StartAllModifiers(true, false);
                }
            }
            else if (this.CuriosityAnimatedCircle.Visible)
            {
                this.CuriosityAnimatedCircle.Visible = false;
                this.CuriosityAnimatedCircle.ResetAllModifiers(true, false, false);
            }
        }
    }

    private void Planet_CuriosityCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        // Redraws with the current exploration state of the star system as seen by the player's
        // empire.
        this.Refresh(this.StarSystemNode.Exploration[Gui.PlayerEmpire]);
    }

    private void Planet_OnMiningProbeChanged(object sender, EventArgs e)
    {
        // Without a player empire there is no exploration state to look up, so nothing is redrawn.
        if (Gui.PlayerEmpire == null)
        {
            return;
        }

        this.Refresh(this.StarSystemNode.Exploration[Gui.PlayerEmpire]);
    }
}
