/*
 * Base label that follows one visible game entity on screen and shows itself only while the
 * player's empire has it at the Marked layer or above. It re-centres on the entity each time the
 * entity moves or its visibility layer changes.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using UnityEngine;

public abstract class VisibleEntityLabel : GuiPanel
{
    public AgeTooltip Tooltip;
    private IVisibleMovableGameEntityWithVision entity;
    protected VisibleEntityLabel()
    {
    }
    public IVisibleMovableGameEntityWithVision Entity
    {
        get
        {
            return this.entity;
        }
        private set
        {
            // Detaches from the old entity before attaching to the new one, so an unbound label
            // stops reacting to the entity it had before.
            if (this.entity != null)
            {
                this.entity.Visibility.OnLayerChanged -= this.EntityVisibility_OnLayerChanged;
                this.entity.PositionChanged -= this.Entity_PositionChanged;
            }
            this.entity = value;
            if (this.entity != null)
            {
                this.entity.Visibility.OnLayerChanged += this.EntityVisibility_OnLayerChanged;
                this.entity.PositionChanged += this.Entity_PositionChanged;
            }
        }
    }
    public bool CulledIn
    {
        get;
        set;
    }
    public virtual void Bind(IVisibleMovableGameEntityWithVision entity)
    {
        this.Entity = entity;
        Gui.AssertNotNull(this.Entity);
        // A newly bound label counts as culled in until a culling pass says otherwise.
        this.CulledIn = true;
    }
    public virtual void Unbind()
    {
        this.Tooltip.ReleaseData();
        this.Entity = null;
        base.Hide();
    }
    public virtual void RefreshPositionAndSize(Camera camera)
    {
        Vector3 worldPosition = (Vector3)this.Entity.GalaxyPosition;
        Vector3 screenPosition = camera.WorldToScreenPoint(worldPosition);
        // Screen coordinates put y at the bottom of the screen, while the layout measures from the
        // top, so y is flipped and the label is centred. For example, with a screen height of
        // 1080, a screen y of 1000 and a label height of 20, the top is 1080 − 1000 − 10 = 70.
        base.AgeTransform.Position = new Rect(screenPosition.x - base.AgeTransform.Width * 0.5f, (float)Screen.height - screenPosition.y - base.AgeTransform.Height * 0.5f, base.AgeTransform.Position.width, base.AgeTransform.Position.height);
    }
    public void ShowOrHideIfVisibleByEmpire(Empire lookingEmpire)
    {
        Gui.AssertNotNull(this.Entity);
        // Visibility layers are ordered, and Marked is the lowest layer at which the label shows.
        // Show and Hide run only when the state actually changes.
        if (this.Entity.Visibility[lookingEmpire] >= EntityVisibility.Layer.Marked)
        {
            if (!base.Visible)
            {
                base.Show();
            }
        }
        else if (base.Visible)
        {
            base.Hide();
        }
    }
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.Dirty = true;
    }
    private void EntityVisibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
    {
        // Layer changes for other empires are ignored. Only the player's own visibility moves the
        // label.
        if (e.MajorEmpire == Gui.PlayerEmpire)
        {
            this.ShowOrHideIfVisibleByEmpire(e.MajorEmpire);
            if (base.Shown)
            {
                this.RefreshPositionAndSize(Gui.GetCamera());
                this.Dirty = true;
            }
        }
    }
    private void Entity_PositionChanged(object sender, EventArgs e)
    {
        this.RefreshPositionAndSize(Gui.GetCamera());
    }
    private void OnApplyHighDefinition(float scale)
    {
        this.Dirty = true;
    }
}
