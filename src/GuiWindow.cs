/*
 * Extends the framework window with dirty-flag handling, a reset of chosen transform state after
 * hiding, a visibility-changed event and registration with the tutorial management service.
 * Showing raises VisibilityChanged after the base show runs and adds the window's type name as a
 * tutorial key. Hiding first clears the dirty flag and removes that key, and at the end of hiding
 * it cleans the transform and raises the event again.
 */
using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiWindow : global::Cyrotor.Unity.Gui.GuiWindow
{
    [SerializeField]
    private AgeCleanFlags onHideCleanFlags = AgeCleanFlags.Color | AgeCleanFlags.Position;

    public event EventHandler VisibilityChanged;

    /// <summary>
    /// Get the dirty flag or mark this <see cref="GuiWindow" /> to be refreshed in the next frame.
    /// </summary>
    public override bool Dirty
    {
        get
        {
            return base.Dirty;
        }
        set
        {
            // In dirty-flag mode the flag is stored and stays true only while the window is shown;
            // otherwise, setting true on a shown window refreshes at once and nothing is stored.
            if (Gui.GuiService.UseDirtyFlag)
            {
                if (Gui.GuiService.DebugMode)
                {
                    Gui.LogDebug("Dirty '{0}'", new object[] { this.gameObject.GetPath(string.Empty) });
                }
                protectedDirty = value && this.Shown;
            }
            else if (value && this.Shown)
            {
                this.Refresh();
            }
        }
    }

    public AgeCleanFlags OnHideFlags
    {
        get
        {
            return this.onHideCleanFlags;
        }
        set
        {
            this.onHideCleanFlags = value;
        }
    }


    public virtual bool IsReady
    {
        get
        {
            // Ready only when the transform is visible, enabled and has no modifiers running.
            if (this.AgeTransform.Visible && this.AgeTransform.Enable && !this.AgeTransform.ModifiersRunning)
            {
                return true;
            }

            return false;
        }
    }


    public virtual bool CanHandleInput()
    {
        return this.AgeTransform.Visible && this.AgeTransform.Enable;
    }

    protected override void OnBeginHide(bool instant)
    {
        // Cleared before the base hide, so no refresh stays pending for a window that is going
        // away.
        this.Dirty = false;
        base.OnBeginHide(instant);
        // The type name is the key, matching the one added in OnBeginShow; a missing service is
        // skipped.
        ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
        if (tutorialManagementService != null)
        {
            tutorialManagementService.RemoveKey(this.GetType().ToString());
        }
    }
    
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        if (this.VisibilityChanged != null)
        {
            this.VisibilityChanged(this, new EventArgs());
        }
        ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
        if (tutorialManagementService != null)
        {
            tutorialManagementService.AddKey(this.GetType().ToString());
        }
    }

    protected override void OnEndHide()
    {
        // Skipped when the flags are None; by default color and position are cleaned.
        if (this.AgeTransform != null && this.onHideCleanFlags != AgeCleanFlags.None)
        {
            this.AgeTransform.PrimitiveCleanGUI(this.onHideCleanFlags);
        }

        // The transform is cleaned before the base end-hide, and listeners are notified after it.
        base.OnEndHide();

        if (this.VisibilityChanged != null)
        {
            this.VisibilityChanged(this, new EventArgs());
        }
    }

    protected void NotifyVisibilityChanged()
    {
        if (this.VisibilityChanged != null)
        {
            this.VisibilityChanged(this, new EventArgs());
        }
    }
}
