/*
 * Places a world-anchored label for one hangar, built around a GarrisonsLabelButton lozenge. Bind
 * stores the hangar, binds the base label, subscribes to the hangar's CompositionChanged event,
 * binds the lozenge and marks the label dirty, and Unbind undoes these steps. Composition changes
 * show the label while the hangar holds ships and hide it when it is empty, and a click selects
 * the hangar and switches to the garrison cursor.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using System;
using UnityEngine;

public class HangarLabel : BaseLabelWithPole
{
    public GarrisonsLabelButton FleetLozenge;

    public AgeTooltip CenterTooltip;

    public HangarLabel()
    {
    }

    public GalaxyHangar GalaxyHangar { get; private set; }

    /// <summary>
    /// Null whenever no GalaxyHangar is bound.
    /// </summary>
    private Hangar Hangar
    {
        get
        {
            return this.GalaxyHangar != null ? this.GalaxyHangar.Hangar : null;
        }
    }

    public void Bind(HangarLabelsWindow client, GalaxyHangar galaxyHangar, Transform labelAnchor)
    {
        // Set first so that the Hangar property resolves for the subscription below.
        this.GalaxyHangar = galaxyHangar;

        base.Bind(client, labelAnchor);

        // The handler is removed again in Unbind; a new delegate for the same method and target
        // compares equal, so the removal matches.
        this.Hangar.CompositionChanged += new EventHandler(Hangar_CompositionChanged);
        this.FleetLozenge.Bind(galaxyHangar.Hangar, false);
        this.Dirty = true;
    }

    public override void Unbind()
    {
        // The event is removed before GalaxyHangar is cleared, since Hangar reads through
        // GalaxyHangar and would return null afterwards.
        this.FleetLozenge.Unbind();

        this.Hangar.CompositionChanged -= new EventHandler(Hangar_CompositionChanged);

        this.GalaxyHangar = null;
        this.Dirty = false;

        base.Unbind();
    }

    protected override void Refresh()
    {
        this.FleetLozenge.Refresh();

        // Besides the lozenge's own tooltip, it also fills the label's CenterTooltip with the same
        // content.
        this.FleetLozenge.SetupTooltip(this.CenterTooltip);
    }

    protected override string GetBoundGameObjectName()
    {
        // Gives the type name, an underscore and the hangar object's name; a hangar must be bound.
        return string.Format(this.GetType().ToString() + "_{0}", this.GalaxyHangar.name);
    }

    /// <summary>
    /// Sent when the hangar is clicked by the player.
    /// </summary>
    /// <param name="obj"></param>
    protected void OnClickCb(GameObject obj = null)
    {
        var cursorService = Services.GetService<ICursorService>();
        Gui.AssertNotNull(cursorService);

        if (this.GalaxyHangar != null)
        {
            cursorService.Select(this.GalaxyHangar.CursorTarget);
            cursorService.ChangeCursor(typeof(GalaxyGarrisonCursor), new object[] { this.GalaxyHangar });
        }
    }

    /// <summary>
    /// Handles the CompositionChanged event of the Hangar control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void Hangar_CompositionChanged(object sender, EventArgs e)
    {
        if (this.Hangar == null)
        {
            Game.LogWarning("Hangar null. That callback should not have been called.");
            return;
        }

        // A hangar that gains ships is shown and marked for refresh; an emptied hangar is hidden.
        if (this.Hangar.ShipsCount > 0)
        {
            this.Show();
            this.Dirty = true;
        }
        else
        {
            this.Hide(false);
        }
    }

}
