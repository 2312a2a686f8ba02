/*
 * Scan-view galaxy cursor that picks on the scan and line layers and works with hacking
 * operations. Activation fetches the hacking and GUI services. Clicking a lane gathers the hacking
 * operations that pass through it, then toggles the visibility of a single match or opens a
 * contextual prompt that lists several. Hovering a star system writes progress lines into the GUI
 * failure info area. Exit and deactivation clear that area, and deactivation also closes the
 * prompt.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using System.Collections.Generic;
using UnityEngine;

public class ScanGalaxyCursor : GalaxyCursor
{
    /// <summary>
    /// ClosePromptWindow compares against this name to tell this cursor's prompt apart from other
    /// uses of the shared prompt window.
    /// </summary>
    public static readonly StaticString ToggleHackingOperationPromptName = new StaticString("ToggleHackingOperation");

    private IHackingService hackingService;

    private IGuiService guiService;

    /// <summary>
    /// Reused buffer for lane operation GUIDs, cleared before each fill and handed to the prompt
    /// window when several operations match.
    /// </summary>
    private List<GameEntityGUID> operationGUIDsCache = new List<GameEntityGUID>();

    public ScanGalaxyCursor()
    {
        // ORing the two layer bits makes both scan targets and lines pickable.
        this.LayerMask = (1 << LayerMask.NameToLayer(GalaxyCursor.ScanLayerName));
        this.LayerMask |= (1 << LayerMask.NameToLayer(CursorManager.LineLayerName));
    }

    protected override void OnCursorActivate(bool activate, params object[] parameters)
    {
        base.OnCursorActivate(activate, parameters);
        if (activate)
        {
            this.hackingService = Services.GetService<IHackingService>();
            global::View.AssertNotNull(this.hackingService);
            this.guiService = Services.GetService<IGuiService>();
            global::View.AssertNotNull(this.guiService);
        }
        else
        {
            this.guiService.ClearFailureInfos();
            this.guiService = null;
            this.hackingService = null;
            this.ClosePromptWindow();
        }
    }

    protected override void OnCursorClick(MouseButton mouseButton, CursorTarget[] cursorTargets)
    {
        base.OnCursorClick(mouseButton, cursorTargets);
        // A right click that closes an open toggle prompt is consumed; any other click still has
        // to be the selection button to continue.
        if (mouseButton == MouseButton.Right && this.ClosePromptWindow())
        {
            return;
        }
        if (mouseButton != base.SelectionButton)
        {
            return;
        }
        // Only lane targets react to clicks, and the lane is identified by the node positions at
        // its two ends.
        GalaxyLinkCursorTarget firstHoveredCursorTarget = this.GetFirstHoveredCursorTarget<GalaxyLinkCursorTarget>(cursorTargets);
        if (firstHoveredCursorTarget != null)
        {
            this.operationGUIDsCache.Clear();
            this.hackingService.FillHackingOperationsPassingThroughLane(firstHoveredCursorTarget.Entity.Link.ExtremityNode1.NodePosition, firstHoveredCursorTarget.Entity.Link.ExtremityNode2.NodePosition, this.operationGUIDsCache, true);
            if (this.operationGUIDsCache.Count == 1)
            {
                IHackingOperationRendererService service = Services.GetService<IHackingOperationRendererService>();
                Game.AssertNotNull(service);
                service.ToggleOperationVisibility(this.operationGUIDsCache[0]);
                return;
            }
            if (this.operationGUIDsCache.Count > 1)
            {
                ContextualPromptWindow window = Gui.GuiService.GetWindow<ContextualPromptWindow>(true);
                // The prompt anchors to a 1x1 rect at the mouse with y flipped from bottom-origin
                // screen coordinates. For example, mouse y 100 on a 1080-pixel screen gives 980.
                window.Bind(Gui.GuiService.GetWindow<ScanOverlayWindow>(true).gameObject, Gui.GetGuiElement<ContextualPromptGuiElement>(ScanGalaxyCursor.ToggleHackingOperationPromptName), new Rect(Input.mousePosition.x, (float)Screen.height - Input.mousePosition.y, 1f, 1f), AgeTooltipAnchorMode.BelowLeft, true, this.operationGUIDsCache);
                Gui.GuiService.ShowWindow<ContextualPromptWindow>(false);
            }
        }
    }

    protected override void OnCursorEnter(CursorTarget[] cursorTargets)
    {
        base.OnCursorEnter(cursorTargets);
        // Clearing first means that moving from one system to another never shows stale lines.
        this.guiService.ClearFailureInfos();
        string progressDescription = string.Empty;
        GalaxyStarSystemCursorTarget firstHoveredCursorTarget = this.GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
        if (firstHoveredCursorTarget != null)
        {
            NodePosition nodePosition = firstHoveredCursorTarget.GalaxyStarSystem.Node.NodePosition;
            // Keeps only the player empire's operations that pass through the hovered node and
            // whose current step is a node step at exactly this node.
            foreach (HackingOperation hackingOperation in this.hackingService.GetEmpireHackingOperations(Gui.PlayerEmpire))
            {
                if (hackingOperation.PassesThrough(nodePosition))
                {
                    NodeHackingOperationStep nodeHackingOperationStep = hackingOperation.CurrentStep as NodeHackingOperationStep;
                    if (nodeHackingOperationStep != null && nodeHackingOperationStep.Position == nodePosition)
                    {
                        float speedMultiplier = nodeHackingOperationStep.GetSpeedMultiplier(hackingOperation.Start.Empire);
                        // A multiplier of zero or below becomes 1, so the divisions below never
                        // divide by zero.
                        if (speedMultiplier <= 0f)
                        {
                            speedMultiplier = 1f;
                        }
                        // Both values are divided by the same multiplier, so their ratio stays the
                        // same. For example, stock 30 and required 120 with a multiplier of 2 give
                        // 15/60, floored to 25%.
                        float scaledStock = nodeHackingOperationStep.Stock / speedMultiplier;
                        float scaledRequiredProgress = nodeHackingOperationStep.GetRequiredProgress(hackingOperation.Start.Empire) / speedMultiplier;
                        // A step that needs no progress adds no line; lines from several
                        // operations are joined with newlines.
                        if (scaledRequiredProgress > 0f)
                        {
                            if (!string.IsNullOrEmpty(progressDescription))
                            {
                                progressDescription += "\n";
                            }
                            int remainingTurns = nodeHackingOperationStep.GetRemainingTurns(hackingOperation.Start.Empire, hackingOperation.NetProgressProperty);
                            // Trace and hack operations use different localized texts, and
                            // remaining turns above 999 are shown as [infinite].
                            progressDescription += Gui.Localize(hackingOperation.IsTraceOperation ? "%ScanGalaxyCursorTraceProgressOnNodeDescription" : "%ScanGalaxyCursorHackProgressOnNodeDescription", new object[]
                            {
                                hackingOperation.Start.LocalizedName,
                                hackingOperation.Target.LocalizedName,
                                firstHoveredCursorTarget.GalaxyStarSystem.StarSystemNode.LocalizedName,
                                Gui.HighlightText(Mathf.Floor(scaledStock / scaledRequiredProgress * 100f).ToString(0, false, false) + "%"),
                                (remainingTurns > 999) ? "[infinite]" : remainingTurns.ToString()
                            });
                        }
                    }
                }
            }
        }
        if (!string.IsNullOrEmpty(progressDescription))
        {
            this.guiService.SetFailureInfos(progressDescription, null);
        }
    }

    protected override void OnCursorExit(CursorTarget[] cursorTargets)
    {
        base.OnCursorExit(cursorTargets);
        this.guiService.ClearFailureInfos();
    }

    /// <summary>
    /// Closes the contextual prompt only when it is shown and holds this cursor's toggle prompt,
    /// and returns whether it did.
    /// </summary>
    private bool ClosePromptWindow()
    {
        ContextualPromptWindow window = Gui.GuiService.GetWindow<ContextualPromptWindow>(true);
        if (window != null && window.Shown && window.PromptGuiElement.Name == ScanGalaxyCursor.ToggleHackingOperationPromptName)
        {
            window.OnCloseCb();
            return true;
        }
        return false;
    }
}
