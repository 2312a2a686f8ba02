/*
 * Shows the inspected empire's alliance in a side panel: its name with a rename button, a tooltip
 * listing member leaders, the combined faction-pact effects from the inspected empire's relations
 * with the other members, and a leave button. Bind wires up the alliance and the foreign-affairs
 * department, whose events mark the panel Dirty. The end-turn service is subscribed only between
 * OnBeginShow and OnEndHide, so turn-state changes refresh the panel only while it is shown.
 * Renaming and leaving go through a name prompt or a confirmation box and end in orders posted by
 * the active player controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class DiplomacyAllianceSidePanel : SidePanel
{
    /// <summary>
    /// Character limit passed to the rename prompt.
    /// </summary>
    public const int AllianceNameMaxChars = 32;

    #region Unity Fields

    public AgeTransform AllianceRenameButton;

    public AgePrimitiveLabel AllianceNameLabel;

    public AgeTooltip AllianceTooltip;

    public AgeTransform FactionPactGroup;

    public GuiEffectMapper FactionPactEffectMapper;

    public AgeTransform LeaveAllianceButton;

    #endregion
    #region Properties

    public GuiEmpire InspectedGuiEmpire { get; set; }

    private Alliance privateInspectedAlliance;

    /// <summary>
    /// Moves the membership-change and rename subscriptions from the previous alliance to the new
    /// one; null only detaches.
    /// </summary>
    public Alliance InspectedAlliance
    {
        get
        {
            return this.privateInspectedAlliance;
        }

        private set
        {
            if (this.privateInspectedAlliance != null)
            {
                this.privateInspectedAlliance.OnEmpireCollectionChange-= this.Alliance_OnEmpireCollectionChange;
                this.privateInspectedAlliance.OnRename-= this.Alliance_OnRename;
            }

            this.privateInspectedAlliance = value;
            if (this.privateInspectedAlliance != null)
            {
                this.privateInspectedAlliance.OnEmpireCollectionChange+= this.Alliance_OnEmpireCollectionChange;
                this.privateInspectedAlliance.OnRename+= this.Alliance_OnRename;
            }
        }
    }

    private IEndTurnService privateEndTurnService;

    /// <summary>
    /// Moves the client-state subscription when the service is swapped; set on show and cleared on
    /// hide.
    /// </summary>
    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }

        set
        {
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange-= this.EndTurnService_GameClientStateChange;
            }

            this.privateEndTurnService = value;

            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange+= this.EndTurnService_GameClientStateChange;
            }
        }
    }

    private DepartmentOfForeignAffairs privateDepartmentOfForeignAffairs;

    /// <summary>
    /// Moves the faction-pact collection subscription from the previous department to the new one.
    /// </summary>
    private DepartmentOfForeignAffairs DepartmentOfForeignAffairs
    {
        get
        {
            return this.privateDepartmentOfForeignAffairs;
        }

        set
        {
            if (this.privateDepartmentOfForeignAffairs != null)
            {
                this.privateDepartmentOfForeignAffairs.FactionPactCollectionChanged-= this.DepartmentOfForeignAffairs_FactionPactCollectionChanged;
            }

            this.privateDepartmentOfForeignAffairs = value;

            if (this.privateDepartmentOfForeignAffairs != null)
            {
                this.privateDepartmentOfForeignAffairs.FactionPactCollectionChanged+= this.DepartmentOfForeignAffairs_FactionPactCollectionChanged;
            }
        }
    }

    #endregion

    /// <summary>
    /// Expects a non-null empire, since its alliance and department are read at once; a null
    /// alliance is left to Refresh, which warns and stops.
    /// </summary>
    public void Bind(GuiEmpire inspectedGuiEmpire)
    {
        this.InspectedGuiEmpire = inspectedGuiEmpire;
        this.InspectedAlliance = this.InspectedGuiEmpire.Alliance;
        this.DepartmentOfForeignAffairs = this.InspectedGuiEmpire.DepartmentOfForeignAffairs;
    }

    /// <summary>
    /// Clearing Dirty first drops any pending refresh request. The property setters then detach
    /// every alliance and department handler.
    /// </summary>
    public void Unbind()
    {
        this.Dirty = false;
        this.DepartmentOfForeignAffairs = null;
        this.InspectedAlliance = null;
        this.InspectedGuiEmpire = null;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.EndTurnService = Services.GetService<IEndTurnService>();
    }

    /// <summary>
    /// The service is released before the base hide runs, so no state change marks the hidden panel
    /// dirty.
    /// </summary>
    protected override void OnEndHide()
    {
        this.EndTurnService = null;
        base.OnEndHide();
    }

    /// <summary>
    /// Warns and stops without an empire or alliance. Otherwise it fills the name, the members
    /// tooltip and the pact effects, resizes to the content, and enables the buttons based on turn
    /// state.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();
        if (this.InspectedGuiEmpire == null)
        {
            Gui.LogWarning("Trying to refresh DiplomacyAllianceSidePanel without any InspectedGuiEmpire");
            return;
        }
        if (this.InspectedAlliance == null)
        {
            Gui.LogWarning("Trying to refresh DiplomacyAllianceSidePanel without any InspectedAlliance");
            return;
        }

        this.AllianceNameLabel.Text = this.InspectedAlliance.LocalizedName;
        // The rename button is kept the same height as the name label.
        this.AllianceRenameButton.Height = this.AllianceNameLabel.AgeTransform.Height;

        // Every member, the inspected empire included, adds a line "\n- <leader name>", with names
        // resolved as seen by the inspected empire.
        string emiresList = string.Empty;
        foreach (AllianceEmpire allianceEmpire in this.InspectedAlliance)
        {
            GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(allianceEmpire.Empire);
            emiresList += "\n- " + guiEmpire.GetLeaderName(this.InspectedGuiEmpire.Empire, false, true, true);
        }
        this.AllianceTooltip.Content = Gui.Localize("%DiplomacySideAllianceNameDescription", this.InspectedAlliance.LocalizedName, emiresList);

        List<EffectDescription> factionPactEffects = new List<EffectDescription>();
        SimulationEffectParser simulationEffectParser = new SimulationEffectParser();

        // Members other than the inspected empire are matched by index. Each relation that has the
        // faction-pact ability appends its parsed effects to the one shared list, so a
        // three-member alliance parses up to two abilities.
        foreach (AllianceEmpire allianceEmpire in this.InspectedAlliance)
        {
            if (allianceEmpire.Empire.Index != this.InspectedGuiEmpire.Index)
            {
                DiplomaticRelation diplomaticRelation = this.InspectedGuiEmpire.DepartmentOfForeignAffairs.GetDiplomaticRelation(allianceEmpire.Empire);
                DiplomaticAbility diplomaticAbility;
                if (diplomaticRelation != null && diplomaticRelation.TryFindDiplomaticAbility(GuiDiplomaticAbility.FactionPactAbilityName, out diplomaticAbility))
                {
                    GuiDiplomaticAbility guiDiplomaticAbility = new GuiDiplomaticAbility(diplomaticAbility, this.InspectedGuiEmpire.Empire, allianceEmpire.Empire);
                    simulationEffectParser.ParseDescriptorEffectProvider(guiDiplomaticAbility, ref factionPactEffects, null);
                }
            }
        }

        // Effects removed by the inspected property filter do not count; the group is hidden when
        // none remain.
        PropertyFilteringHelpers.FilterOutEffectDescriptions(Gui.InspectedPropertyFilterProvider, factionPactEffects);
        if (factionPactEffects.Count > 0)
        {
            this.FactionPactGroup.Visible = true;
            this.FactionPactEffectMapper.LoadEffects(factionPactEffects);
        }
        else
        {
            this.FactionPactGroup.Visible = false;
        }

        this.FactionPactGroup.ArrangeChildren(false);

        this.ContentGroup.ArrangeChildren(false);
        this.AgeTransform.Height = this.ContentGroup.Height;

        // Both buttons are enabled only while the current client state is ready and the diplomacy
        // screen is not in swap mode.
        DiplomacyScreen diplomacyScreen = ((IGuiService)Gui.GuiService).GetWindow<DiplomacyScreen>(true);
        this.AllianceRenameButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady() && diplomacyScreen.InSwapMode == false;
        this.LeaveAllianceButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady() && diplomacyScreen.InSwapMode == false;
    }

    /// <summary>
    /// Opens a name prompt showing the current name as its starting text, limited to
    /// AllianceNameMaxChars, with a validator and a completion callback.
    /// </summary>
    private void OnRenameCb(GameObject obj = null)
    {
        if (this.InspectedAlliance == null)
        {
            return;
        }

        Gui.GuiService.RequestNewName(Gui.Localize("%AllianceRenameInputDescription", this.InspectedAlliance.LocalizedName), this.InspectedAlliance.LocalizedName, AllianceNameMaxChars, this.OnAllianceRenameInputChanged, this.OnAllianceRenameInputValidated);
    }

    /// <summary>
    /// Rejects only an empty name, reporting "RenameEmpty"; any other name passes, and length is
    /// bounded by the prompt's limit.
    /// </summary>
    private bool OnAllianceRenameInputChanged(string previousName, string newName, ref string failureDescription)
    {
        if (string.IsNullOrEmpty(newName))
        {
            failureDescription = "RenameEmpty";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Posts the rename order, and the completion callback marks the panel dirty when the ticket is
    /// raised; the ticket itself is not kept.
    /// </summary>
    private void OnAllianceRenameInputValidated(string newName)
    {
        if (this.InspectedAlliance == null)
        {
            return;
        }

        PlayerController playerController = Gui.GetActivePlayerController();
        OrderChangeAllianceName orderChangeAllianceName = new OrderChangeAllianceName(this.InspectedAlliance.GUID, newName);
        Ticket ticket;
        playerController.PostOrder(orderChangeAllianceName, out ticket, this.OnOrderComplete);
    }

    private void OnOrderComplete(object sender, TicketRaisedEventArgs e)
    {
        this.Dirty = true;
    }

    /// <summary>
    /// Asks for confirmation in an important message box before leaving.
    /// </summary>
    private void OnLeaveAllianceCb(GameObject obj = null)
    {
        Gui.GuiService.ShowMessage(Gui.Localize("%ConfirmLeaveAllianceDescription", this.InspectedAlliance.LocalizedName), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmLeaveAlliance));
    }

    /// <summary>
    /// Only an Ok result posts the order. It names the player's own empire index and ColdWar as the
    /// relation state.
    /// </summary>
    private void OnConfirmLeaveAlliance(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            PlayerController playerController = Gui.GetActivePlayerController();
            Cyrotor.Unity.Game.Orders.Order order = new OrderLeaveAlliance(true, true, DiplomaticRelationState.Names.Major.ColdWar, new int[]
            {
                playerController.Empire.Index
            });
            playerController.PostOrder(order);
        }
    }

    private void Alliance_OnEmpireCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void Alliance_OnRename(object sender, EventArgs e)
    {
        this.Dirty = true;
    }

    /// <summary>
    /// Only the finished-and-locked and main turn states mark the panel dirty; other state changes
    /// are ignored.
    /// </summary>
    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.Dirty = true;
        }
    }

    private void DepartmentOfForeignAffairs_FactionPactCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }
}
