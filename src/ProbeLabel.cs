/*
 * Labels a probe on the map. Bind wraps the entity in a GuiProbe and subscribes to its lifetime
 * changes, which mark the label dirty. Refresh shows the remaining turns only for the player's own
 * probes. Unbind detaches the handler before the base teardown.
 */
using System;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ProbeLabel : VisibleEntityLabel
{
    // Fields
    public AgeTransform DurationBackground;
    public AgePrimitiveLabel DurationLabel;

    // Properties
    public GuiProbe GuiProbe { get; private set; }

    // Methods
    public override void Bind(IVisibleMovableGameEntityWithVision entity)
    {
        base.Bind(entity);
        Probe probe = entity as Probe;
        // Binding any entity that is not a probe fails this assertion.
        Gui.AssertNotNull(probe);
        this.GuiProbe = new GuiProbe(probe);
        this.GuiProbe.Probe.RemainingLifetimeChanged += new Action(this.Probe_RemainingLifetimeChanged);
        base.Tooltip.Target = this.GuiProbe;
        base.Tooltip.Anchor = null;
        base.Tooltip.AnchorMode = AgeTooltipAnchorMode.Free;
    }

    public override void Unbind()
    {
        if (this.GuiProbe != null)
        {
            // A new delegate for the same method and instance compares equal, so this removes the
            // handler added in Bind.
            this.GuiProbe.Probe.RemainingLifetimeChanged -= new Action(this.Probe_RemainingLifetimeChanged);
            this.GuiProbe = null;
        }
        base.Unbind();
    }

    protected override void Refresh()
    {
        base.Refresh();
        // Other empires' probes hide the duration entirely.
        this.DurationBackground.Visible = this.GuiProbe.Probe.Empire == Gui.PlayerEmpire;
        if (this.DurationBackground.Visible)
        {
            this.DurationLabel.Text = this.GuiProbe.RemainingLifetime.ToString() + "[turn]";
        }
    }

    private void Probe_RemainingLifetimeChanged()
    {
        this.Dirty = true;
    }
}
