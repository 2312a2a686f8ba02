/*
 * Shows one diplomatic action that the player can take toward a minor empire, as a button with a
 * title, a description, an image, a cost, a political impact and a tooltip. Load sets the action
 * definition, and Bind then attaches the two empires and a client GameObject. For quest-request
 * actions with no quest in progress, Bind also posts an order that checks whether a quest is
 * available, and its callback sets forceDisable. RefreshContent first runs CheckPrerequisites to
 * refill failureInfos, which then drive visibility, the tooltip, the hint and the enabled state. A
 * click goes through an optional confirmation box to StartEntityAction, and results reach the
 * client through SendMessage.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class EmpireActionButtonMinorDiplomacy : GuiBehaviour
{
    public StaticString EntityActionDefinitionName
    {
        get
        {
            // Reading this before Load dereferences a null definition, so Load must come first.
            return this.EmpireDiplomaticActionDefinition.Name;
        }
    }
    public Empire PlayerEmpire { get; set; }
    public Empire OtherEmpire { get; set; }
    public EmpireDiplomaticActionDefinition EmpireDiplomaticActionDefinition { get; private set; }
    public void Load(EmpireDiplomaticActionDefinition empireActionDefinition)
    {
        this.EmpireDiplomaticActionDefinition = empireActionDefinition;
        Gui.AssertNotNull(this.EmpireDiplomaticActionDefinition);
        base.AgeTransform.LocalMatrix = true;
    }
    public void Bind(Empire otherEmpire, Empire playerEmpire, GameObject client)
    {
        this.OtherEmpire = otherEmpire;
        this.PlayerEmpire = playerEmpire;
        this.client = client;
        // Only quest-request actions need the asynchronous availability check; for any other
        // definition the cast yields null.
        AskForMinorQuestEmpireActionDefinition askForMinorEmpireActionDefinition = this.EmpireDiplomaticActionDefinition as AskForMinorQuestEmpireActionDefinition;
        if (askForMinorEmpireActionDefinition != null)
        {
            // The `as` cast passes null when OtherEmpire is not a MinorEmpire.
            Quest questInProgress = askForMinorEmpireActionDefinition.GetQuestInProgress(this.PlayerEmpire, this.OtherEmpire as MinorEmpire);
            if (questInProgress == null)
            {
                //Retrieve any potential new quests from the minor faction and check if any quest is available
                OrderCheckIfMinorQuestAvailable orderCheckIfQuestAvailable = new OrderCheckIfMinorQuestAvailable(playerEmpire.Index, otherEmpire.Index);
                Ticket ticket;
                // The answer arrives later in OnMinorFactionQuestChecked, which uses `client` to
                // tell whether this button is still bound when it fires.
                Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(orderCheckIfQuestAvailable, out ticket, this.OnMinorFactionQuestChecked);
            }
        }
        // Resets the modifiers that OnClickCb starts, so a newly bound button begins from its
        // resting state.
        base.AgeTransform.ResetAllModifiers(true, false, true);
    }
    public void Unbind()
    {
        base.AgeTransform.ResetAllModifiers(true, false, true);
        this.OtherEmpire = null;
        this.PlayerEmpire = null;
        // Clears the previous binding's disable result so it cannot block the action toward the
        // next empire.
        forceDisable = false;
        Tooltip.ReleaseData();
        // With `client` null, a quest check still pending from this binding returns early in its
        // callback.
        client = null;
        this.RemoveTutorialKeyIFN();
    }
    public void RefreshContent()
    {
        // This must run before the Discard test, the tooltip and the button hint, because it
        // clears and refills failureInfos, which all three read.
        bool prerequisitesMet = this.CheckPrerequisites();
        // A Discard failure hides the button completely instead of showing it disabled.
        if (FailureInfo.ContainsFlag("Discard", this.failureInfos))
        {
            base.AgeTransform.Visible = false;
            this.RemoveTutorialKeyIFN();
        }
        else
        {
            base.AgeTransform.Visible = true;
            this.AddTutorialKeyIFN();
            AskForMinorQuestEmpireActionDefinition askForMinorEmpireActionDefinition = this.EmpireDiplomaticActionDefinition as AskForMinorQuestEmpireActionDefinition;
            Quest questInProgress = null;
            if (askForMinorEmpireActionDefinition != null)
            {
                questInProgress = askForMinorEmpireActionDefinition.GetQuestInProgress(this.PlayerEmpire, this.OtherEmpire as MinorEmpire);
            }
            // The quest button appears only while a quest from this minor empire is in progress.
            this.QuestButton.Visible = questInProgress != null;
            if (questInProgress != null)
            {
                GuiQuest guiQuest = new GuiQuest(questInProgress);
                this.TitleLabel.Text = guiQuest.Title;
                guiQuest.SetupObjectiveTitle(questInProgress.GetCurrentStep().GetOwnObjectiveSet(), null, this.DescriptionLabel, null, false, true);
                // Reserves room for the quest button: a width of 40 with a margin of 5 gives a
                // right margin of 50 pixels.
                this.DescriptionLabel.AgeTransform.PixelMarginRight = this.QuestButton.AgeTransform.Width + this.QuestButton.AgeTransform.PixelMarginRight * 2f;
                this.ActionImage.Image = guiQuest.GetImage(Gui.ImageSize.Quest);
            }
            else
            {
                this.TitleLabel.Text = Gui.GetTitle(this.EntityActionDefinitionName);
                this.DescriptionLabel.Text = Gui.Localize(Gui.GetDescription(this.EntityActionDefinitionName), this.EmpireDiplomaticActionDefinition.GetAdditionalInfo(this.PlayerEmpire, this.OtherEmpire));
                // With no quest button shown, only its own margin is kept.
                this.DescriptionLabel.AgeTransform.PixelMarginRight = (float)this.QuestButton.AgeTransform.PixelMarginRight;
                this.ActionImage.Image = Gui.GetTexture(this.EntityActionDefinitionName, Gui.ImageSize.Large, null);
            }
            ICost[] allCosts = this.EmpireDiplomaticActionDefinition.GetAllCosts(this.OtherEmpire as MinorEmpire);
            KeyValuePair<StaticString, object>[] costInterpreterVariables = null;
            EmpireDiplomaticActionDynamicCostDefinition empireDiplomaticActionDynamicCostDefinition = this.EmpireDiplomaticActionDefinition as EmpireDiplomaticActionDynamicCostDefinition;
            // Only dynamic-cost definitions supply interpreter variables; otherwise the costs are
            // formatted with null variables.
            if (empireDiplomaticActionDynamicCostDefinition != null)
            {
                costInterpreterVariables = empireDiplomaticActionDynamicCostDefinition.GetCostInterpreterVariables(this.OtherEmpire as MinorEmpire, this.PlayerEmpire as MajorEmpire, costInterpreterVariables);
            }
            this.CostLabel.Text = Gui.FormatCosts(this.EmpireDiplomaticActionDefinition, this.PlayerEmpire, costInterpreterVariables, allCosts, 1f, null, Gui.Rounding.None);
            // An empty cost string means nothing to pay, so the localized free-cost title is shown
            // instead.
            if (this.CostLabel.Text == string.Empty)
            {
                this.CostLabel.Text = Gui.Localize(FreeCostLocalization);
            }
            this.CostGroup.ArrangeChildren(false);
            this.PoliticalImpact.Bind(string.Empty, new GuiEntityAction(this.EmpireDiplomaticActionDefinition, GuiEntityAction.ActionCategory.CategoryEmpireAction), null);
            this.PoliticalImpact.AgeTransform.ArrangeChildren(false);
            // The fallback group is shown exactly when PoliticalImpact hid its own transform
            // during Bind.
            this.NoPoliticalImpactGroup.Visible = !this.PoliticalImpact.AgeTransform.Visible;
            this.NoPoliticalImpactGroup.ArrangeChildren(false);
            // Collects the tooltip text; it stays empty unless an assimilation warning or a
            // failure adds to it.
            string empty = string.Empty;
            if (this.EmpireDiplomaticActionDefinition is AssimilateEmpireActionDefinition)
            {
                int overColonizationThreshold = (int)this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.OverColonizationThreshold);
                int ownedSystemCount = (int)this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.SystemCount);
                // Warns when the player already owns at least the threshold number of systems:
                // with a threshold of 5, owning 5 systems triggers the warning.
                if (ownedSystemCount >= overColonizationThreshold)
                {
                    // Empires that can use honor get their own warning text, which carries no
                    // number.
                    if (this.PlayerEmpire.CanUseHonor)
                    {
                        empty = Gui.Localize("%OverColonizationAssimilationWarningHisshosDescription");
                    }
                    else
                    {
                        // The constant is negated for display, so a property value of -10 appears
                        // as 10.
                        int overColonizationConstant = (int)this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.OverColonizationConstant) * -1;
                        empty = Gui.Localize("%OverColonizationAssimilationWarningDescription", new object[]
                        {
                            Gui.HighlightText(overColonizationConstant.ToString())
                        });
                    }
                }
            }
            // Failure reasons are appended after any warning text.
            if (this.failureInfos.Count > 0)
            {
                empty = Gui.FormatFailureInfos(empty, this.failureInfos, Gui.Rounding.None);
            }
            this.Tooltip.Content = empty;
            Gui.FormatButtonHint(this.Button.AgeTransform, this.failureInfos, false, null);
            // HintButton is shown exactly when the action button is disabled.
            this.Button.Enable = prerequisitesMet;
            this.HintButton.Visible = !prerequisitesMet;
        }
    }
    protected virtual void StartEntityAction()
    {
        EntityActionContext entityActionContext = this.EmpireDiplomaticActionDefinition.BuildEntityActionContext(this.PlayerEmpire, new object[]
        {
            this.OtherEmpire
        });
        // With a null context the click does nothing.
        if (entityActionContext != null)
        {
            if (this.EmpireDiplomaticActionDefinition.CanBeExecuted(this.PlayerEmpire, entityActionContext, null, null))
            {
                // One-shot actions set forceDisable, so the next CheckPrerequisites returns false
                // and the button stays disabled.
                if (!this.EmpireDiplomaticActionDefinition.CanBeExecutedMultipleTimes(entityActionContext))
                {
                    this.forceDisable = true;
                }
                IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
                Game.AssertNotNull(service);
                Ticket ticket;
                Order order = new OrderEntityAction(this.PlayerEmpire.Index, this.EmpireDiplomaticActionDefinition, this.PlayerEmpire, entityActionContext);
                // OnOrderEntityActionProcessed tells the client once the order has been processed.
                service.ActivePlayerController.PostOrder(order, out ticket, this.OnOrderEntityActionProcessed);
                Gui.PlaySound(3860319225u);
                if (this.EmpireDiplomaticActionDefinition.HidePanelOnClick)
                {
                    Gui.GuiService.HideWindow<MinorFactionDiplomacyModalWindow>(false);
                }
            }
            else
            {
                // Conditions changed since the last refresh, so the whole group is disabled.
                this.EnableGroup.Enable = false;
            }
        }
    }
    private bool CheckPrerequisites()
    {
        // Cleared first so the failure list reflects only this check; the checks run in order and
        // stop at the first failure.
        this.failureInfos.Clear();
        EntityActionContext entityActionContext = this.EmpireDiplomaticActionDefinition.BuildEntityActionContext(this.PlayerEmpire, new object[]
        {
            this.OtherEmpire
        });
        if (!this.EmpireDiplomaticActionDefinition.CanBeExecuted(this.PlayerEmpire, entityActionContext, this.failureInfos, null))
        {
            return false;
        }
        // A player with no home system cannot use these actions.
        DepartmentOfTheInterior agency = this.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
        Gui.AssertNotNull(agency);
        if (agency.HomeSystemNode == null)
        {
            FailureInfo.Add(FailureFlags.NoHomeSystemForAction, this.failureInfos);
            return false;
        }

        //disable quest from Minor Faction that are not accissible to he player for some reason
        if (EntityActionDefinitionName == AskForMinorQuestActionName && forceDisable)
        {
            FailureInfo.Add(FailureFlags.NoMinorFactionQuestAvailable, this.failureInfos);
            return false;
        }

        if (this.forceDisable)
        {
            return false;
        }
        return true;
    }
    private void AddTutorialKeyIFN()
    {
        // Idempotent: the key is registered only once until RemoveTutorialKeyIFN clears it.
        if (!string.IsNullOrEmpty(this.tutorialKey))
        {
            return;
        }
        ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
        Gui.AssertNotNull(service);
        // For example, an action named X gives the key "MinorEmpireDiplomacyButton_X".
        this.tutorialKey = string.Format("MinorEmpireDiplomacyButton_{0}", this.EntityActionDefinitionName);
        service.AddKey(this.tutorialKey);
    }
    private void RemoveTutorialKeyIFN()
    {
        if (string.IsNullOrEmpty(this.tutorialKey))
        {
            return;
        }
        ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
        Gui.AssertNotNull(service);
        service.RemoveKey(this.tutorialKey);
        // Set to null so a later AddTutorialKeyIFN registers the key again.
        this.tutorialKey = null;
    }
    private void OnClickCb(GameObject obj = null)
    {
        // Starts the click modifiers, which Bind and Unbind reset.
        base.AgeTransform.StartAllModifiers(true, false);
        EmpireActionGuiElement empireActionGuiElement = Gui.GetGuiElement(this.EntityActionDefinitionName) as EmpireActionGuiElement;
        // Actions whose GUI element defines a confirmation message wait for the message box, and
        // OnConfirmClick continues from there.
        if (empireActionGuiElement != null && !string.IsNullOrEmpty(empireActionGuiElement.ConfirmationMessage))
        {
            Gui.GuiService.ShowMessage(Gui.Localize(empireActionGuiElement.ConfirmationMessage), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmClick), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
        }
        else
        {
            this.StartEntityAction();
        }
    }
    private void OnHintCb(GameObject obj = null)
    {
        // Does nothing unless a hint is active on the action button.
        if (!Gui.IsHintActive(this.Button.AgeTransform))
        {
            return;
        }
        if (Gui.ActivateHint(this.Button.AgeTransform))
        {
            // Asks the client to close when activating the hint reports true.
            this.client.SendMessage("OnCloseCb");
        }
    }
    private void OnQuestButtonCb(GameObject obj = null)
    {
        AskForMinorQuestEmpireActionDefinition askForMinorEmpireActionDefinition = this.EmpireDiplomaticActionDefinition as AskForMinorQuestEmpireActionDefinition;
        // Relies on the quest button being visible only while a quest action has a quest in
        // progress.
        Quest questInProgress = askForMinorEmpireActionDefinition.GetQuestInProgress(this.PlayerEmpire, this.OtherEmpire as MinorEmpire);
        NarrativeScreen window = Gui.GuiService.GetWindow<NarrativeScreen>(true);
        window.PreselectQuest(questInProgress);

        Gui.GuiService.ShowWindow(window, false);
        // The diplomacy window is hidden so the narrative screen, preselected on the quest, takes
        // over.
        Gui.GuiService.HideWindow<MinorFactionDiplomacyModalWindow>(false);
    }
    private void OnConfirmClick(object sender, MessageBoxResultEventArgs e)
    {
        // Any result other than Ok abandons the action.
        if (e.Result == MessageBoxResult.Ok)
        {
            this.StartEntityAction();
        }
    }
    private void OnOrderEntityActionProcessed(object sender, TicketRaisedEventArgs e)
    {
        // Only a processed order with the button still bound notifies the client.
        if (e.Result == PostOrderResponse.Processed && this.client != null)
        {
            this.client.SendMessage("OnEntityActionStartedCb", this);
        }
    }
    private void OnMinorFactionQuestChecked(object sender, TicketRaisedEventArgs args)
    {
        //check if a new quest is available then refresh contextual button the post player decision will be properly updated
        if (this.client == null)
        {
            return;
        }
        OrderCheckIfMinorQuestAvailable orderCheckIfQuestAvailable = args.Order as OrderCheckIfMinorQuestAvailable;
        bool oldFlag = this.forceDisable;
        // The action stays disabled unless the reply is a processed
        // OrderCheckIfMinorQuestAvailable that reports a quest; a failed post therefore also
        // disables it.
        this.forceDisable = orderCheckIfQuestAvailable == null || args.Result != PostOrderResponse.Processed || !orderCheckIfQuestAvailable.QuestAvailable;
        // The client is asked to refresh only when the flag changed, which avoids redundant
        // refreshes.
        if (oldFlag != this.forceDisable)
        {
            client.SendMessage("OnActionRefresh", this);
        }
    }
    public static readonly StaticString FreeCostLocalization = "%NegotiationModalWindowTermFreeCostTitle";
    /// <summary>
    /// Compared with EntityActionDefinitionName in CheckPrerequisites to recognise the
    /// quest-request action.
    /// </summary>
    public static readonly StaticString AskForMinorQuestActionName = "AskForMinorQuestEmpireAction";
    public AgeTransform EnableGroup;
    public AgeControlButton Button;
    public AgeControlButton HintButton;
    public AgePrimitiveLabel TitleLabel;
    public AgePrimitiveLabel DescriptionLabel;
    public AgePrimitiveImage ActionImage;
    public AgeTransform CostGroup;
    public AgePrimitiveLabel CostLabel;
    public PanelFeaturePoliticalImpact PoliticalImpact;
    public AgeTransform NoPoliticalImpactGroup;
    public AgeTooltip Tooltip;
    public AgeControlButton QuestButton;
    /// <summary>
    /// Receives the SendMessage notifications; null means the button is unbound.
    /// </summary>
    private GameObject client;
    /// <summary>
    /// Null when no tutorial key is registered.
    /// </summary>
    private string tutorialKey;
    /// <summary>
    /// When true, CheckPrerequisites fails; set by one-shot actions and by the quest check.
    /// </summary>
    private bool forceDisable = false;
    /// <summary>
    /// Shared by CheckPrerequisites and RefreshContent.
    /// </summary>
    private List<FailureInfo> failureInfos = new List<FailureInfo>();
}
