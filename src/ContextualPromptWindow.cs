/*
 * Shows a popup prompt with a title, description, buttons and optional component prefabs, anchored
 * either to a fixed screen rectangle or to a galaxy node's label. Each Bind overload first unbinds
 * any previous content, then stores the client, element and anchor, and instantiates the
 * components. Showing lays out the content and places the window beside the anchor. LateUpdate
 * follows a node anchor when real-time updates are on, and closes a rectangle-anchored prompt once
 * the camera moves. Closing goes through OnCloseCb, which hides the window, tells the client with
 * "OnClosePromptWindow" and unbinds.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class ContextualPromptWindow : GuiWindow
{
    public AgeTransform WindowContent;
    public AgeTransform BackgroundButton;
    public AgeTransform WindowBackground;
    public AgeTransform ContentTable;
    public AgePrimitiveLabel TitleLabel;
    public AgePrimitiveLabel DescriptionLabel;
    public Transform ButtonPrefab;
    public AgeTransform ComponentsTable;
    public AgeTransform ButtonTable;
    public AgeTransform CloseButton;

    public AgeTransform TopAnchor;
    public AgeTransform BottomAnchor;
    public AgeTransform LeftAnchor;
    public AgeTransform RightAnchor;

    /// <summary>
    /// Set only by the node-anchored Bind; makes LateUpdate re-read the node position every frame.
    /// </summary>
    private bool realTimePositionUpdate;
    /// <summary>
    /// Set only by the rectangle Bind. previousCameraPosition is captured at bind time and never
    /// updated, so any later camera movement closes the prompt.
    /// </summary>
    private bool closeOnCameraMove;
    private ICameraService cameraService;
    private Vector3 previousCameraPosition;

    public GameObject Client { get; private set; }
    public ContextualPromptGuiElement PromptGuiElement { get; private set; }
    public Rect AnchorGlobalPosition { get; private set; }
    public GameEntityGUID AnchorNodeGUID{ get; private set; }
    public AgeTooltipAnchorMode AnchorMode { get; private set; }
    public object Parameter { get; private set; }


    /// <summary>
    /// Needs cameraService, which is resolved in Load, so this overload only works on a loaded
    /// window.
    /// </summary>
    public void Bind(GameObject client, ContextualPromptGuiElement promptGuiElement, Rect anchorGlobalPosition, AgeTooltipAnchorMode anchorMode, bool closeOnCameraMove = true, object parameter = null)
    {
        this.Unbind();
        this.CommonBind(client, promptGuiElement, anchorMode, parameter);

        this.AnchorGlobalPosition = anchorGlobalPosition;

        this.realTimePositionUpdate = false;
        this.closeOnCameraMove = closeOnCameraMove;
        this.previousCameraPosition = this.cameraService.Camera.transform.position;

        this.BindComponents();
    }

    /// <summary>
    /// Computes the first rectangle from the node's label right away. Camera movement never closes
    /// this kind of prompt.
    /// </summary>
    public void Bind(GameObject client, ContextualPromptGuiElement promptGuiElement, GameEntityGUID nodeGUID, AgeTooltipAnchorMode anchorMode, bool realTimeUpdate = true, object parameter = null)
    {
        this.Unbind();
        this.CommonBind(client, promptGuiElement, anchorMode, parameter);

        this.AnchorNodeGUID = nodeGUID;
        this.AnchorGlobalPosition = this.GetAnchorNodeGlobalPosition();

        this.realTimePositionUpdate = realTimeUpdate;
        this.closeOnCameraMove = false;

        this.BindComponents();
    }

    /// <summary>
    /// Called first by both Bind overloads, so rebinding hides the window instantly and destroys
    /// the previous components. Anchor, mode and parameter are left as they were.
    /// </summary>
    public void Unbind()
    {
        this.Client = null;
        this.PromptGuiElement = null;

        this.realTimePositionUpdate = false;
        Gui.GuiService.HideWindow(this, true);

        this.UnbindComponents();
    }

    /// <summary>
    /// The client is messaged before Unbind because Unbind clears Client.
    /// </summary>
    public void OnCloseCb()
    {
        Gui.GuiService.HideWindow(this);
        if (this.Client != null)
        {
            this.Client.SendMessage("OnClosePromptWindow", SendMessageOptions.DontRequireReceiver);
        }

        this.Unbind();
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();

        yield return Gui.WaitForServiceThenAssign<ICameraService>(
            service =>
            {
                this.cameraService = service;
            });
    }

    protected override void Unload()
    {
        base.Unload();

        this.cameraService = null;
    }

    /// <summary>
    /// Refreshing first lays out the content and sets WindowContent's height before the window is
    /// positioned. PromptGuiElement must be bound.
    /// </summary>
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        this.RefreshNow();

        this.CloseButton.Visible = this.PromptGuiElement.ShowCloseButton;
        // Only the first child is adjusted. With the close button shown, its right margin reserves
        // the button's width plus both of its margins (24 + 4 + 4 = 32). Otherwise the right
        // margin copies the child's left margin.
        foreach (AgeTransform child in this.ContentTable.GetChildren<AgeTransform>(true))
        {
            child.PixelMarginRight = this.CloseButton.Visible ? this.CloseButton.Width + this.CloseButton.PixelMarginLeft + this.CloseButton.PixelMarginRight : child.PixelMarginLeft;
            break;
        }

        // Anchors are placed before positioning because the offset helpers read their visibility.
        GuiTooltipWindow.ShowAndPlaceAnchor(this.TopAnchor, this.BottomAnchor, this.LeftAnchor, this.RightAnchor, this.AnchorMode, true);

        this.RefreshWindowPosition();
    }

    protected override void Refresh()
    {
        base.Refresh();

        if (!string.IsNullOrEmpty(this.PromptGuiElement.Title))
        {
            this.TitleLabel.Visible = true;
            this.TitleLabel.Text = this.PromptGuiElement.Title;
        }
        else
        {
            this.TitleLabel.Visible = false;
        }

        if (!string.IsNullOrEmpty(this.PromptGuiElement.Description))
        {
            this.DescriptionLabel.Visible = true;
            this.DescriptionLabel.Text = this.PromptGuiElement.Description;
        }
        else
        {
            this.DescriptionLabel.Visible = false;
        }

        if (this.PromptGuiElement.PromptButtonElements != null && this.PromptGuiElement.PromptButtonElements.Length > 0)
        {
            this.ButtonTable.Visible = true;

            // Reserves one child per button and fills each through RefreshPromptButton.
            this.ButtonTable.ReserveChildren(this.PromptGuiElement.PromptButtonElements.Length, this.ButtonPrefab, "ContextualPromptButton");
            this.ButtonTable.RefreshChildrenArray(this.PromptGuiElement.PromptButtonElements, this.RefreshPromptButton);
            this.ButtonTable.ArrangeChildren(false);
        }
        else
        {
            this.ButtonTable.Visible = false;
        }

        // Inner tables are arranged before the outer one so the content height is final when it is
        // copied to the window.
        this.ComponentsTable.ArrangeChildren(false);
        this.ContentTable.ArrangeChildren(false);
        this.WindowContent.Height = this.ContentTable.Height;
    }

    private void CommonBind(GameObject client, ContextualPromptGuiElement promptGuiElement, AgeTooltipAnchorMode anchorMode, object parameter = null)
    {
        this.Client = client;
        this.PromptGuiElement = promptGuiElement;
        this.AnchorMode = anchorMode;
        this.Parameter = parameter;

        // The background click-catcher shows only when the element asks to close on an outside
        // click, and the background is enabled to match.
        this.BackgroundButton.Visible = this.PromptGuiElement != null && this.PromptGuiElement.CloseOnExternalClick;
        this.WindowBackground.Enable = this.BackgroundButton.Visible;
    }

    private void BindComponents()
    {
        // With no element or no component entries, the component table is simply hidden.
        if (this.PromptGuiElement == null || this.PromptGuiElement.PromptComponentElements == null || this.PromptGuiElement.PromptComponentElements.Length == 0)
        {
            this.ComponentsTable.Visible = false;
            return;
        }

        this.ComponentsTable.Visible = true;
        for (int index = 0; index < this.PromptGuiElement.PromptComponentElements.Length; index++)
        {
            ContextualPromptGuiElement.PromptComponentElement componentElement = this.PromptGuiElement.PromptComponentElements[index];
            GameObject componentPrefab = Resources.Load(componentElement.PrefabPath) as GameObject;

            // A missing prefab or a failed instantiation is logged and skipped, so the remaining
            // components still bind.
            if (componentPrefab == null)
            {
                Gui.LogError("Could not find prefab at '{0}'.", componentElement.PrefabPath);
                continue;
            }

            ContextualPromptComponent contextualPromptComponent = this.ComponentsTable.InstantiateChild<ContextualPromptComponent>(componentPrefab.transform, componentElement.Name);
            if (contextualPromptComponent == null)
            {
                Gui.LogError("Could not instantiate prefab '{0}'.", componentPrefab.name);
                continue;
            }

            // In the rectangle mode AnchorNodeGUID keeps whatever value it last had.
            contextualPromptComponent.Bind(this, this.AnchorNodeGUID);
        }

        this.ComponentsTable.ArrangeChildren(false);
    }

    private void UnbindComponents()
    {
        foreach (ContextualPromptComponent contextualPromptComponent in this.ComponentsTable.GetChildren<ContextualPromptComponent>(false))
        {
            contextualPromptComponent.Unbind();
        }

        this.ComponentsTable.DestroyAllChildren();
    }

    private void LateUpdate()
    {
        if (!this.Shown)
        {
            return;
        }

        // The window is moved only when the node's rectangle has actually changed.
        if (this.realTimePositionUpdate)
        {
            Rect globalPosition = this.GetAnchorNodeGlobalPosition();
            if (globalPosition != this.AnchorGlobalPosition)
            {
                this.AnchorGlobalPosition = globalPosition;
                this.RefreshWindowPosition();
            }
        }

        if (this.closeOnCameraMove)
        {
            Vector3 cameraPosition = this.cameraService.Camera.transform.position;
            if (this.previousCameraPosition != cameraPosition)
            {
                this.OnCloseCb();
            }
        }
    }

    private void RefreshPromptButton(AgeTransform tableItem, ContextualPromptGuiElement.PromptButtonElement buttonElement, int index)
    {
        ContextualPromptButton contextualPromptButton = tableItem.GetComponent<ContextualPromptButton>();
        if (contextualPromptButton != null)
        {
            contextualPromptButton.Refresh(index, this.gameObject, buttonElement, this.PromptGuiElement);
        }
    }

    private void RefreshWindowPosition()
    {
        GuiTooltipController.ComputeWindowPosition(this.WindowContent, this.AnchorMode, this.AnchorGlobalPosition, this.AgeTransform.Screen, Vector2.zero, new Vector2(this.ComputeHorizontalOffset(), this.ComputeVerticalOffset()));
    }

    /// <summary>
    /// Falls back to Rect.zero with a warning when the scan-label window has no label for the node.
    /// </summary>
    private Rect GetAnchorNodeGlobalPosition()
    {
        ScanNodeLabelsWindow scanNodeLabelsWindow = Gui.GuiService.GetWindow<ScanNodeLabelsWindow>(true);

        ScanNodeLabel nodeLabel = scanNodeLabelsWindow.GetNodeLabel(this.AnchorNodeGUID);
        if (nodeLabel != null)
        {
            return nodeLabel.StarCircle.AgeTransform.GetGlobalPosition();
        }
        else
        {
            Gui.LogWarning("Couldn't find the ScanNodeLabel of node n°" + this.AnchorNodeGUID);
            return Rect.zero;
        }
    }

    /// <summary>
    /// The window is pushed away from whichever anchor arrow is showing; left wins over right. A
    /// visible left arrow 12 wide gives +12, a right one gives −12.
    /// </summary>
    private float ComputeHorizontalOffset()
    {
        if (this.LeftAnchor.Visible)
        {
            return this.LeftAnchor.Width;
        }

        if (this.RightAnchor.Visible)
        {
            return -this.RightAnchor.Width;
        }

        return 0f;
    }

    /// <summary>
    /// Same rule vertically: top gives +height, bottom gives −height, neither gives 0.
    /// </summary>
    private float ComputeVerticalOffset()
    {
        if (this.TopAnchor.Visible)
        {
            return this.TopAnchor.Height;
        }

        if (this.BottomAnchor.Visible)
        {
            return -this.BottomAnchor.Height;
        }

        return 0f;
    }

    /// <summary>
    /// Sends the button's callback name to the client, assuming Client is set, then closes the
    /// prompt.
    /// </summary>
    private void OnClickButtonCb(GameObject obj)
    {
        ContextualPromptButton contextualButton = obj.GetComponent<ContextualPromptButton>();
        if (contextualButton != null)
        {
            this.Client.SendMessage(contextualButton.ButtonElement.Callback);
        }

        this.OnCloseCb();
    }
}
