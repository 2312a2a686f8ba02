/*
 * Side panel that lets the owner of a colonized star system choose another system where its new
 * ships and populations appear. Bind attaches the panel to a system and listens for spawn point
 * changes, which mark the panel dirty. Refresh then redraws the destination label, blink effect,
 * tooltip and clear button from the system's current spawn point. The destination button opens the
 * shared system selection window with a validator and a select callback. Selecting, clearing and
 * cancelling all end in OnDestinationSelected, which posts a ships order and a populations order
 * with the same target.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShipsSpawnPointSidePanel : SidePanel
{
    #region Constructors
    public ShipsSpawnPointSidePanel()
        : base()
    {
    }
    #endregion

    #region Properties
    #endregion
    
    #region Methods

    public void Bind(ColonizedStarSystem system)
    {
        // Unbind runs first so the previous system's handler and any window subscription are
        // dropped, and binding twice never leaves two spawn point handlers attached.
        this.Unbind();
        Gui.AssertNotNull(system);

        this.starSystem = system;
        this.starSystem.ShipsSpawnPointChanged += new Action(this.StarSystem_ShipsSpawnPointChanged);
        // Controls are enabled only for the local player's own systems, so other empires' systems
        // are shown read-only.
        this.ContentGroup.Enable = system.Empire == Gui.PlayerEmpire;
    }

    public void Unbind()
    {
        if (this.selectionWindow != null)
        {
            // Removing through a new delegate works because delegates compare equal by target and
            // method.
            this.selectionWindow.OnCanceled -= new Action(this.SelectionWindow_OnCanceled);
            this.selectionWindow = null;
        }
        if (this.starSystem != null)
        {
            this.starSystem.ShipsSpawnPointChanged -= new Action(this.StarSystem_ShipsSpawnPointChanged);
            this.starSystem = null;
        }
    }

    public override bool CanBeShown()
    {
        // Hidden unless a system is bound and that system can send its ships elsewhere.
        return base.CanBeShown() && this.starSystem != null && this.starSystem.CanSpawnShipsElsewhere;
    }

    protected override void Refresh()
    {
        base.Refresh();

        // starSystem is used here without a null check, so Refresh relies on Bind having run.
        if (this.starSystem.ShipsSpawnPoint != null)
        {
            this.DestinationLabel.Text = this.starSystem.ShipsSpawnPoint.LocalizedName;
            // With a destination set, the blink is stopped and reset. With none, AutoTrigger is
            // turned back on so the empty choice draws attention.
            this.DestinationBlink.ModifierItems[0].AutoTrigger = false;
            this.DestinationBlink.ModifierItems[0].Reset(true);
            // The shared list is cleared before each check so reasons from an earlier call do not
            // show up in this tooltip.
            this.failureInfos.Clear();
            if (!this.starSystem.ShipsSpawnPoint.CanBeAShipSpawnPoint(this.failureInfos))
            {
                // A destination that no longer qualifies stays selected but is tinted with the
                // unaffordable color, and the tooltip lists the failure reasons.
                this.DestinationLabel.TintColor = Gui.GetColor("UnaffordableCost");
                this.ButtonTooltip.Content = Gui.FormatFailureInfos("%ShipsSpawnPointSelectDestinationButtonDescription", this.failureInfos, Gui.Rounding.None);
            }
            else
            {
                this.DestinationLabel.TintColor = Gui.GetColor("ColorLabelVariable");
                this.ButtonTooltip.Content = "%ShipsSpawnPointSelectDestinationButtonDescription";
            }
            this.ClearDestinationButton.Enable = true;
        }
        else
        {
            this.DestinationLabel.Text = Gui.Localize(ShipsSpawnPointSidePanel.NoDestinationLocalizationKey);
            this.DestinationBlink.ModifierItems[0].AutoTrigger = true;
            this.DestinationLabel.TintColor = Gui.GetColor("ColorLabelVariable");
            this.ButtonTooltip.Content = "%ShipsSpawnPointSelectDestinationButtonDescription";
            this.ClearDestinationButton.Enable = false;
        }
    }

    private void OnDestinationButtonCb(GameObject obj = null)
    {
        this.selectionWindow = Gui.GuiService.GetWindow<SystemSelectionModalWindow>();
        // The validator greys out systems that fail CanBeAShipSpawnPoint, and the select callback
        // posts the orders.
        this.selectionWindow.ValidDelegate = DestinationValidator;
        this.selectionWindow.SelectDelegate = OnDestinationSelected;
        this.selectionWindow.Purpose = "ShipsSpawnPointDestination";
        this.selectionWindow.OnCanceled += SelectionWindow_OnCanceled;
        Gui.GuiService.ShowWindow(selectionWindow);
    }

    private void OnClearDestinationButtonCb(GameObject obj = null)
    {
        // A null selection becomes GameEntityGUID.Zero, which clears both spawn points.
        this.OnDestinationSelected(null);
    }

    private bool DestinationValidator(ColonizedStarSystem starSystem, out string failureDescription)
    {
        // Cleared so each candidate system is judged only on its own failures.
        this.failureInfos.Clear();
        if (!starSystem.CanBeAShipSpawnPoint(this.failureInfos))
        {
            failureDescription = Gui.FormatFailureInfos(this.failureInfos, Gui.Rounding.None);
            return false;
        }
        failureDescription = string.Empty;
        return true;
    }

    private void OnDestinationSelected(ColonizedStarSystem starSystem)
    {
        // Null or the bound system itself both give GameEntityGUID.Zero. For example, picking the
        // panel's own system clears the spawn point instead of pointing the system at itself.
        GameEntityGUID selectedSystemGuid = (starSystem != null) && (starSystem != this.starSystem) ? starSystem.GUID : GameEntityGUID.Zero;

        // Order to set ship spawn point
        Order order = new OrderSetShipsSpawnPoint(this.starSystem.Empire.Index, this.starSystem.GUID, selectedSystemGuid);
        Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);

        // Order to set pop spawn point
        order = new OrderSetPopulationsSpawnPoint(this.starSystem.Empire.Index, this.starSystem.GUID, selectedSystemGuid);
        Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);

        // The cancel handler is detached after a choice so that a later cancel of the reused
        // window does not post clearing orders.
        if (selectionWindow != null)
        {
            selectionWindow.OnCanceled -= this.SelectionWindow_OnCanceled;
        }
    }

    private void SelectionWindow_OnCanceled()
    {
        // Cancelling the selection window posts the same clearing orders as the clear button.
        this.OnDestinationSelected(null);
    }

    private void StarSystem_ShipsSpawnPointChanged()
    {
        // Only sets the flag; the labels are redrawn on the next Refresh.
        this.Dirty = true;
    }

    #endregion

    #region Fields

    private static readonly StaticString NoDestinationLocalizationKey = "%None";

    #endregion

    #region Attributes

    public AgePrimitiveLabel DestinationLabel;
    public AgeModifierSet DestinationBlink;
    public AgeTooltip ButtonTooltip;
    public AgeControlButton ClearDestinationButton;

    private SystemSelectionModalWindow selectionWindow;

    private ColonizedStarSystem starSystem;

    /// <summary>
    /// Scratch list reused by Refresh and DestinationValidator, cleared before every
    /// CanBeAShipSpawnPoint call.
    /// </summary>
    private List<FailureInfo> failureInfos = new List<FailureInfo>();

    #endregion
}
