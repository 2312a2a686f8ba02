/*
 * Shows one ship design module as an icon with a tooltip and passes user input on to a client
 * object. Bind fills the icon, highlight target and tooltip from a GuiEditionModule. It enables
 * the item only when that module reports no failures. Unbind undoes the registrations and drops
 * the references. The drag, hover and double-click callbacks each send a named message to the
 * client through SendMessage.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;
using Cyrotor.Unity.Simulation;

public class ShipDesignModuleItem : GuiBehaviour
{
    public AgePrimitiveImage Icon;
    public AgeTooltip Tooltip;
    public AgeControlDragArea DragControl;
    public GuiHighlightBaseTarget HighlightTarget;

    private GameObject client;

    public GuiEditionModule GuiEditionModule { get; private set; }

    /// <summary>
    /// Reads through GuiEditionModule, so it cannot be used after Unbind sets that property to
    /// null.
    /// </summary>
    public ModuleDefinition ModuleDefinition
    {
        get { return GuiEditionModule.ModuleDefinition; }
    }

    public void Bind(GuiEditionModule guiEditionModule, GameObject client, object context)
    {
        GuiEditionModule = guiEditionModule;
        this.client = client;

        this.Icon.Image = this.GuiEditionModule.GetImage(Gui.ImageSize.Small);
        Gui.ForceRealTextureSize(this.Icon, true);
        this.Icon.TintColor = Color.white;

        HighlightTarget.Specify(this.GuiEditionModule.ModuleDefinition.Name);

        this.Tooltip.Class = GuiEditionModule.TooltipClass;
        this.Tooltip.Content = GuiEditionModule.Title;
        this.Tooltip.Target = GuiEditionModule;
        this.Tooltip.Context = context;

        // An empty FailureInfos list enables the item; a single entry is enough to disable it.
        this.AgeTransform.Enable = this.GuiEditionModule.FailureInfos.Count == 0;
    }

    public void Unbind()
    {
        HighlightTarget.Unregister();
        this.Tooltip.ReleaseData();

        client = null;
        GuiEditionModule = null;
    }

    /// <summary>
    /// Sends the module definition rather than the item itself, so the client's auto-equip handler
    /// receives what to equip.
    /// </summary>
    public void OnDoubleClickCb(GameObject obj = null)
    {
        this.client.SendMessage("OnModuleAutoEquip", this.GuiEditionModule.ModuleDefinition);
    }

    private void OnDragStartedCb(GameObject obj = null)
    {
        if (this.client != null)
        {
            this.client.SendMessage("OnModuleItemDragStarted", this);
        }
    }

    private void OnDragCompletedCb(GameObject obj = null)
    {
        if (this.client != null)
        {
            this.client.SendMessage("OnModuleItemDragCompleted", this);
        }
    }

    private void OnMouseEnterCb(GameObject obj = null)
    {
        if (this.client != null)
        {
            this.client.SendMessage("OnModuleItemMouseEnter", this);
        }
    }

    private void OnMouseLeaveCb(GameObject obj = null)
    {
        if (this.client != null)
        {
            this.client.SendMessage("OnModuleItemMouseLeave", this);
        }
    }
}
