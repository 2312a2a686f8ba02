/*
 * Base for the scan view window sections. Load and Unload hold the owning window, and Bind and
 * Unbind hold the empire. Bind, Unbind, OnShow and OnHide drive visibility, and subclasses
 * override them and call these base versions.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public abstract class ScanViewWindowSection : GuiBehaviour
{
    protected ScanViewWindowSection()
    {
    }

    public Empire Empire { get; private set; }
    public ScanViewWindowGuiElement ScanViewGuiElement { get; set; }

    protected GuiWindow Client { get; private set; }

    public virtual void Load(GuiWindow client)
    {
        this.Client = client;
    }

    public virtual void Unload()
    {
        this.Client = null;
    }

    public virtual void Bind(Empire empire)
    {
        this.Empire = empire;
        // Binding leaves the section hidden, and OnShow or a subclass makes it visible.
        AgeTransform.Visible = false;
    }

    public virtual void Unbind()
    {
        this.Empire = null;
        AgeTransform.Visible = false;
    }

    public virtual void OnShow(bool instant)
    {
        AgeTransform.Visible = true;
    }

    public virtual void OnHide(bool instant)
    {
        AgeTransform.Visible = false;
    }

    public virtual void Refresh()
    {
    }
}
