/*
 * Base class for panels hosted by a container window. The public Show and Hide throw, so the host
 * must call InternalShow and InternalHide, which always act instantly. Every refresh also marks
 * ContainerPanel dirty. While a panel is visible, its runtime type name is registered as a key
 * with the tutorial service.
 */
#region Usings

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

public class SidePanel : GuiPanel
{
    #region Constructors

    public SidePanel()
    {
    }

    #endregion

    #region Properties

    public GuiWindow ContainerPanel { get; set; }

    #endregion

    #region GuiPanel Members

    public override void Show(bool instant)
    {
        throw new Cyrotor.Diagnostics.Exception("You cannot call Show() on SidePanel directly, use SidePanelWindow.ShowSidePanel() instead.");
    }

    public override void Hide(bool instant)
    {
        throw new Cyrotor.Diagnostics.Exception("You cannot call Hide() on SidePanel directly, use SidePanelWindow.HideSidePanel() instead.");
    }

    #endregion

    #region Methods

    /// <summary>
    /// Calls GuiPanel's Show directly, bypassing the throwing override, with instant set to true.
    /// </summary>
    public void InternalShow()
    {
        base.Show(true);
    }

    public void InternalHide()
    {
        base.Hide(true);
    }

    /// <summary>
    /// The default allows showing; subclasses add their own conditions on top.
    /// </summary>
    public virtual bool CanBeShown()
    {
        return true;
    }

    #endregion

    #region Gui

    protected override void Refresh()
    {
        base.Refresh();
        // ContainerPanel is used without a null check, so it must be assigned before the first
        // Refresh.
        this.ContainerPanel.Dirty = true;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
        Gui.AssertNotNull(tutorialManagementService);
        // The key is the runtime type name, for example "SpaceportSidePanel", so each subclass
        // registers its own key, and OnEndHide removes that same key.
        tutorialManagementService.AddKey((StaticString)this.GetType().ToString());
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();

        ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
        Gui.AssertNotNull(tutorialManagementService);
        tutorialManagementService.RemoveKey((StaticString)this.GetType().ToString());
    }

    #endregion

    #region Fields

    #endregion

    #region Attributes

    public AgeTransform ContentGroup;
    #endregion
}
