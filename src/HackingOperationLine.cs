/*
 * Shows one hacking operation as a row with its start name, its target name, the turns it has
 * left, and an arrow tinted by whether anything is tracing it. Refresh must run before any
 * callback, because every handler reads the GuiHackingOperation wrapper that Refresh builds.
 * Cancelling goes through a confirmation box, and the order is posted from OnConfirmCancel.
 * Outside god mode the toggle sets the operation's map visibility through the renderer service. In
 * god mode it instead posts fake turn-end orders, and their ticket callback refreshes the parent
 * banner.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;


public class HackingOperationLine : GuiBehaviour
{
    public AgeTransform MainContent;
    public AgeTransform NameGroupTable;
    public AgePrimitiveLabel StartNameLabel;
    public AgePrimitiveImage TargetArrow;
    public Color NormalColor;
    public Color TracedColor;
    public AgePrimitiveLabel TargetNameLabel;
    public AgePrimitiveLabel RemainingDurationLabel;
    public AgeTransform Animations;
    public AgeControlToggle Toggle;

    /// <summary>
    /// Reused buffer that the hacking service fills on each Refresh; only its count is read here,
    /// to pick the arrow tint.
    /// </summary>
    private List<HackingOperation> tracingOperations = new List<HackingOperation>();

    public GameObject Client { get; set; }

    private GuiHackingOperation GuiHackingOperation { get; set; }

    public void Refresh(HackingOperation hackingOperation, bool animated)
    {
        // Rebuilt on every Refresh, so all callbacks act on the operation passed to the latest
        // Refresh.
        this.GuiHackingOperation = new GuiHackingOperation(hackingOperation);

        this.StartNameLabel.Text = hackingOperation.Start.LocalizedName;
        // A trace operation never reveals its target; the label shows "?" instead.
        this.TargetNameLabel.Text = hackingOperation.IsTraceOperation ? "?" : hackingOperation.GetColonyOrTarget().LocalizedName;

        // Shown only for non-trace operations with at least one turn left.
        this.RemainingDurationLabel.Visible = this.GuiHackingOperation.RemainingTurns > 0 && hackingOperation.IsTraceOperation == false;
        if (this.RemainingDurationLabel.Visible)
        {
            // 100 turns or more count as endless. For example, 3 turns gives "(3[turn])", while
            // 100 or 250 gives "([infinite][turn])".
            if (this.GuiHackingOperation.RemainingTurns >= 100)
            {
                this.RemainingDurationLabel.Text = "([infinite][turn])";
            }
            else
            {
                this.RemainingDurationLabel.Text = string.Format("({0}[turn])", this.GuiHackingOperation.RemainingTurns.ToString());
            }
        }

        IHackingService hackingService = Services.GetService<IHackingService>();
        // Collects the operations tracing this one; any result switches the arrow from NormalColor
        // to TracedColor.
        hackingService.FillTracingOperations(this.GuiHackingOperation.HackingOperation.GUID, this.tracingOperations);

        this.TargetArrow.TintColor = this.tracingOperations.Count > 0 ? this.TracedColor : this.NormalColor;

        // Children are arranged first so that NameGroupTable.Width reflects the new label texts.
        // MainContent is then sized to that width plus the table's left and right margins.
        this.NameGroupTable.ArrangeChildren(false);
        this.MainContent.Width = this.NameGroupTable.PixelMarginLeft + this.NameGroupTable.PixelMarginRight + this.NameGroupTable.Width;

        this.AgeTransform.AgeTooltip.Class = "HackingOperation";
        this.AgeTransform.AgeTooltip.Target = this.GuiHackingOperation;
        this.AgeTransform.AgeTooltip.Context = Gui.PlayerEmpire;

        // Animations is optional. When animated is true the modifiers are played; otherwise they
        // are reset instead.
        if (this.Animations != null)
        {
            if (animated)
            {
                this.Animations.StartAllModifiers(true, true);
            }
            else
            {
                this.Animations.ResetAllModifiers(true, true, true);
            }
        }

        // Toggle is optional; when present, its state mirrors the renderer service's current
        // visibility for this operation.
        if (this.Toggle != null)
        {
            IHackingOperationRendererService service = Services.GetService<IHackingOperationRendererService>();
            Game.AssertNotNull(service);
            this.Toggle.State = service.CheckOperationVisibility(hackingOperation.GUID);
        }
    }

    /// <summary>
    /// Returns silently if the operation can't be cancelled, or if the
    /// "OperationCancellationMalusProgram" definition is missing or isn't timed. Otherwise it asks
    /// for confirmation, quoting the target name, the malus program's processing power rounded up,
    /// and its scaled duration.
    /// </summary>
    private void OnCancelCb(GameObject obj = null)
    {
        if (this.GuiHackingOperation.IsCancellable(null) == false)
        {
            return;
        }
        IDatabase<HackingProgramDefinition> database = Databases.GetDatabase<HackingProgramDefinition>(false);
        HackingProgramDefinition hackingProgramDefinition;
        if (!database.TryGetValue("OperationCancellationMalusProgram", out hackingProgramDefinition))
        {
            return;
        }
        TimedHackingProgramDefinition timedHackingProgramDefinition = hackingProgramDefinition as TimedHackingProgramDefinition;
        if (timedHackingProgramDefinition == null)
        {
            return;
        }
        string targetName = Gui.HighlightText(this.GuiHackingOperation.HackingOperation.Target.LocalizedName);
        string processingPowerText = Gui.HighlightText(Gui.FormatAmount(timedHackingProgramDefinition.ProcessingPowerAllocation, true, Gui.Rounding.Ceil, false, 1));
        float gameSpeedMultiplier = Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
        // Duration is scaled by the empire's game speed multiplier and rounded up; for example, 5
        // turns at 1.5 gives 7.5, shown as 8.
        string durationText = Gui.HighlightText(Mathf.CeilToInt((float)timedHackingProgramDefinition.Duration * gameSpeedMultiplier).ToString());
        Gui.GuiService.ShowMessage(Gui.Localize("%CancelHackingOperationConfirmation", new object[]
        {
            targetName, 
            processingPowerText, 
            durationText
        }), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmCancel), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
    }

    private void OnConfirmCancel(object sender, MessageBoxResultEventArgs e)
    {
        // Rechecked when the answer arrives, so an operation that stopped being cancellable while
        // the box was open isn't cancelled.
        if (this.GuiHackingOperation.IsCancellable(null) == false)
        {
            return;
        }
        if (e.Result == MessageBoxResult.Ok)
        {
            OrderCancelHackingOperation order = new OrderCancelHackingOperation(this.GuiHackingOperation.HackingOperation.GUID);
            Gui.GetActivePlayerController().PostOrder(order);
        }
    }

    private void OnSelectCb(GameObject obj = null)
    {
        ICursorService service = Services.GetService<ICursorService>();
        HackingProgramCursor hackingProgramCursor = service.CurrentCursor as HackingProgramCursor;
        // Acts only while a program cursor with a definition is active. It switches to an
        // operation cursor that carries this operation and that program definition.
        if (hackingProgramCursor != null && hackingProgramCursor.HackingProgramDefinition != null)
        {
            service.ChangeCursor(typeof(HackingOperationCursor), new object[]
            {
                this.GuiHackingOperation.HackingOperation,
                hackingProgramCursor.HackingProgramDefinition
            });
        }
    }

    private void OnToggleVisibilityCb(GameObject obj = null)
    {
        // In god mode with Ctrl held, a fake turn end is posted for every operation tracing this
        // one; without Ctrl, it is posted for this operation. The toggle's state is then inverted
        // and the renderer visibility is left as it was.
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            if (Input.IsControlKeyDown())
            {
                IHackingService hackingService = Services.GetService<IHackingService>();
                Gui.AssertNotNull(hackingService);
                foreach (HackingOperation traceOperation in hackingService.GetTraceOperations(this.GuiHackingOperation.HackingOperation.GUID))
                {
                    OrderFakeHackingOperationTurnEnd traceTurnEndOrder = new OrderFakeHackingOperationTurnEnd(traceOperation.GUID);
                    Gui.GetActivePlayerController().PostOrder(traceTurnEndOrder, new EventHandler<TicketRaisedEventArgs>(this.OnTicketRaised));
                }
            }
            else
            {
                OrderFakeHackingOperationTurnEnd operationTurnEndOrder = new OrderFakeHackingOperationTurnEnd(this.GuiHackingOperation.HackingOperation.GUID);
                Gui.GetActivePlayerController().PostOrder(operationTurnEndOrder, new EventHandler<TicketRaisedEventArgs>(this.OnTicketRaised));
            }
            this.Toggle.State = !this.Toggle.State;
            return;
        }

        IHackingOperationRendererService hackingOperationRendererService = Services.GetService<IHackingOperationRendererService>();
        Game.AssertNotNull(hackingOperationRendererService);
        // Outside god mode, the toggle's current state is pushed to the renderer as this
        // operation's visibility.
        hackingOperationRendererService.SetOperationVisible(this.GuiHackingOperation.HackingOperation.GUID, this.Toggle.State);
    }

    private void OnMouseEnterCb(GameObject obj = null)
    {
        IHackingOperationRendererService hackingOperationRendererService = Services.GetService<IHackingOperationRendererService>();
        Game.AssertNotNull(hackingOperationRendererService);
        hackingOperationRendererService.SetOperationHighlighted(this.GuiHackingOperation.HackingOperation.GUID);
    }

    private void OnMouseLeaveCb(GameObject obj = null)
    {
        IHackingOperationRendererService hackingOperationRendererService = Services.GetService<IHackingOperationRendererService>();
        Game.AssertNotNull(hackingOperationRendererService);
        // GameEntityGUID.Zero is passed so that no operation stays highlighted.
        hackingOperationRendererService.SetOperationHighlighted(GameEntityGUID.Zero);
    }

    private void OnTicketRaised(object sender, TicketRaisedEventArgs e)
    {
        // Runs after each god-mode fake turn-end order; it refreshes the enclosing banner so the
        // result appears.
        ScanViewWindowHackingBanner scanViewWindowHackingBanner = base.GetComponentInParent<ScanViewWindowHackingBanner>();
        Gui.AssertNotNull(scanViewWindowHackingBanner);
        scanViewWindowHackingBanner.Refresh();
    }
}
