/*
 * Shows a notification about a contextual diplomatic exchange between two empires and lets the
 * local player answer the exchange's current term. OnBeginShow resolves the notification, its
 * exchange and the term definition, decides which empire is the player's ("My") and which is the
 * other side ("His"), then binds the portrait, the last-choice effects text and the empire info
 * panel before refreshing. Refresh builds one choice item per term choice through BindChoiceItem
 * and updates the mood circle and buttons. Selecting a choice posts a non-validating response
 * order, and validating posts a validating one; OnTicketRaised re-enables the table and dismisses
 * the window once a validating order is processed. The DiplomaticRelation property keeps an
 * AttitudeChange subscription on whichever relation is current, so the mood circle follows
 * attitude changes while the window is open.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;

public class ContextualDiplomaticExchangeUpdateNotificationWindow
   : NotificationWindow
{
    // Fields
    public AnimatedPortraitDisplay PortraitDisplay;
    public AgeModifierTypewriter DescriptionTypewriter;
    public AgeTransform MessagePanelContentGroup;
    public AgeControlScrollView LastChoiceEffectsScrollView;
    public AgePrimitiveLabel LastChoiceEffectsDescription;
    public AgeTransform ChoiceGroup;
    public AgePrimitiveLabel ChoiceTitle;
    public AgePrimitiveLabel ChoiceDescription;
    public AgeControlScrollView ChoiceScrollView;
    public AgeTransform ChoiceTable;
    public UnityEngine.Transform EventChoiceItemPrefab;
    public AgePrimitiveImage DiplomaticStatusIcon;
    public AgePrimitiveLabel AttitudeLabel;
    public AgeControlToggle EmpireInfoToggle;
    public NegotiationEmpireInfoPanel EmpireInfoPanel;
    public AgeControlButton ValidateButton;
    /// <summary>
    /// Backing field for the DiplomaticRelation property; assign through the property so the
    /// AttitudeChange handler moves with it.
    /// </summary>
    private DiplomaticRelation privateDiplomaticRelation;
    private int numberOfChoices;
    /// <summary>
    /// Name of the chosen choice: seeded from the exchange on show, replaced on each selection and
    /// overwritten again from the order once its ticket comes back processed.
    /// </summary>
    private StaticString selectedChoice;
    /// <summary>
    /// Typewriter start delay. It grows by increment on every first show and is never reset, so the
    /// first such show starts at 0, the next at 0.2, then 0.4.
    /// </summary>
    private float delay;
    private float increment = 0.2f;


    // Methods
    protected override IEnumerator Load ( ) {
        yield return base.Load();
        // The table starts enabled; RespondToExchange disables it while an order is pending and
        // OnTicketRaised enables it again.
        this.ChoiceTable.StrictVisibility = true;
        this.ChoiceTable.Enable = true;
        yield break;
    }

    protected override  void OnBeginShow ( bool instant ) {
        base.OnBeginShow( instant);
        NotificationContextualDiplomaticExchangeUpdated = this.GuiNotification as NotificationOnContextualDiplomaticExchange;
        Gui.AssertNotNull((object)NotificationContextualDiplomaticExchangeUpdated);
        Exchange = NotificationContextualDiplomaticExchangeUpdated.Exchange;
        // Without both empires nothing below can resolve the two sides, so the window hides itself
        // and stops here.
        if(Exchange == null || Exchange.FirstEmpire == null || Exchange.SecondEmpire == null)
        {
            Gui.LogWarning ( "Trying to show a ContextualDiplomaticExchangeUpdateNotificationWindow without any valid exchange.");
            Gui.GuiService.HideWindow( this, false);
            return;
        }
        ContextualDiplomaticTermDefinition termDefinition = (ContextualDiplomaticTermDefinition)null;
        // TryGetValue leaves termDefinition null when the notification's term is unknown; Refresh
        // then hides the whole choice group.
        Cyrotor.Unity.Framework.IDatabase<ContextualDiplomaticTermDefinition> database = Databases.GetDatabase<ContextualDiplomaticTermDefinition> ( false);
        database.TryGetValue( this.NotificationContextualDiplomaticExchangeUpdated.CurrentTermName, out termDefinition);
        CurrentTermDefinition = termDefinition;
        selectedChoice = Exchange.SelectedChoiceName;
        // The active empire is treated as the player's side ("My"), the other as "His".
        if (this.NotificationContextualDiplomaticExchangeUpdated.FirstEmpireIsActive)
        {
            MyGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire( Exchange.FirstEmpire);
            HisGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire( Exchange.SecondEmpire);
        }
        else
        {
            MyGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire( Exchange.SecondEmpire);
            HisGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire( Exchange.FirstEmpire);
        }
        // The relation is read from the other empire's foreign affairs toward the player, so
        // status and attitude are shown from its point of view.
        DepartmentOfForeignAffairs departmentOfForeignAffairs =  HisGuiEmpire.Empire.GetAgency<DepartmentOfForeignAffairs> ();
        this.DiplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation( MyGuiEmpire.Empire);
        this.BindPortrait();
        this.NotificationDescription.TintColor = HisGuiEmpire.Color;
        // The typewriter is set up only on the first show; later shows replay it only while it has
        // not finished (see the check at the end).
        if (this.FirstShow)
        {
            this.DescriptionTypewriter.SetupModifier( this.NotificationDescription.Text, 0, 50f);
            this.DescriptionTypewriter.StartDelay = this.delay;
            this.delay += this.increment;
        }
        if (this.NotificationContextualDiplomaticExchangeUpdated.LastChoice != null)
        {
            this.LastChoiceEffectsScrollView.AgeTransform.Visible = true;
            this.LastChoiceEffectsDescription.Text = this.NotificationContextualDiplomaticExchangeUpdated.LastChoice.GetEffectDescriptions( Exchange, HisGuiEmpire.Empire, MyGuiEmpire.Empire, Exchange.GetContext());
            // Up to three lines: the label takes the scroll view's fixed height and is centred
            // vertically. More lines: the label grows with its text and is anchored at the top so
            // it can scroll.
            if (this.LastChoiceEffectsDescription.TextLines.Count <= 3)
            {
                this.LastChoiceEffectsDescription.AdjustHeightToContent = false;
                this.LastChoiceEffectsDescription.AgeTransform.Height = this.LastChoiceEffectsScrollView.AgeTransform.Height;
                this.LastChoiceEffectsDescription.Alignement = AgeTextAnchor.MiddleLeft;
            }
            else
            {
                this.LastChoiceEffectsDescription.AdjustHeightToContent = true;
                this.LastChoiceEffectsDescription.Alignement = AgeTextAnchor.UpperLeft;
            }
        }
        else
        {
            this.LastChoiceEffectsScrollView.AgeTransform.Visible = false;
        }
        // Re-arranged after the effects view may have been shown or hidden, so the remaining
        // content closes the gap.
        this.MessagePanelContentGroup.ArrangeChildren( false);
        this.EmpireInfoPanel.Bind( HisGuiEmpire, MyGuiEmpire);
        this.RefreshNow();
        // After the table is rebuilt, the toggles are set from selectedChoice so only the item
        // with that name appears chosen.
        if (this.ChoiceGroup.Visible && !StaticString.IsNullOrEmpty( selectedChoice))
        {
            foreach (ContextualDiplomaticTermChoiceItem child in this.ChoiceTable.GetChildren<ContextualDiplomaticTermChoiceItem> ( true))
            {
                if (child != null && child.Choice != null)
                {
                    child.Toggle.State = child.Choice.Name == selectedChoice;
                }
            }
        }
        if (this.FirstShow ||  !this.DescriptionTypewriter.Completed)
        {
            this.DescriptionTypewriter.StartAnimation();
        }
    }

    protected override void OnEndShow ( ) {
        base.OnEndShow();
        // Plays the mood dialogue only on a first show and only when a portrait with lip sync is
        // bound; the cast requires that lip sync to be a DiplomaticPortraitLipSync.
        if (this.PortraitDisplay != null && this.PortraitDisplay.Portrait != null && this.PortraitDisplay.Portrait.LipSync != null && this.GuiNotification != null && this.FirstShow)
        {
            ((DiplomaticPortraitLipSync) this.PortraitDisplay.Portrait.LipSync).PlayDialogue( DiplomaticDialogueType.Mood, true, false, DiplomaticLipSyncAttitudeType.Unset);
        }
    }

    protected override void OnEndHide ( ) {
        // Items, panels and the portrait are unbound and the toggle reset before the base hide
        // completes, so a reused window starts clean.
        foreach (ContextualDiplomaticTermChoiceItem child in this.ChoiceTable.GetChildren<ContextualDiplomaticTermChoiceItem>( true))
        {
            child.Unbind();
        }
        this.Exchange = null;
        this.EmpireInfoToggle.State = false;
        this.EmpireInfoPanel.Hide( true);
        this.EmpireInfoPanel.Unbind();
        this.PortraitDisplay.Unbind();
        base.OnEndHide();
    }

    protected override  void Refresh ( ) {
        base.Refresh();
        this.ChoiceGroup.Visible = true;
        // The choices are hidden when there is no definition, it has no choices, or the exchange
        // has moved on to another term than the one this notification was built for.
        if (this.CurrentTermDefinition == null || this.CurrentTermDefinition.Choices.Length == 0 || this.CurrentTermDefinition.Name != this.Exchange.CurrentTermName)
        {
            this.ChoiceGroup.Visible = false;
        }
        else
        {
            // The title asks how to react when the other side has already made a choice, and asks
            // for a decision otherwise.
            if (this.NotificationContextualDiplomaticExchangeUpdated.LastChoice != null)
            {
                this.ChoiceTitle.Text = Gui.Localize( "%NotificationContextualDiplomaticExchangeUpdateHowReactTitle");
            }
            else
            {
                this.ChoiceTitle.Text = Gui.Localize( "%NotificationContextualDiplomaticExchangeUpdateMakeDecisionTitle");
            }
            // With no matching choice, or one that leads to no further term, the "react"
            // description is used; a choice leading to another term names the other leader
            // instead.
            ContextualDiplomaticTermChoice choice = CurrentTermDefinition.GetChoice( selectedChoice);
            if (choice == null || choice.ResultingTermDefinition == null)
            {
                this.ChoiceDescription.Text = Gui.Localize( "%NotificationContextualDiplomaticExchangeUpdateHowReactDescription");
            }
            else
            {
                this.ChoiceDescription.Text = Gui.Localize( "%NotificationContextualDiplomaticExchangeUpdateMakeDecisionDescription", HisGuiEmpire.GetLeaderName( MyGuiEmpire.Empire, false, true, true, false, "%EmpireYouTitle"));
            }
            this.ChoiceTable.IsTable = true;
            // Reserves exactly one item per choice, then binds each one in array order through
            // BindChoiceItem.
            this.ChoiceTable.ReserveChildren( CurrentTermDefinition.Choices.Length, this.EventChoiceItemPrefab, "Item");
            this.ChoiceTable.RefreshChildrenArray<ContextualDiplomaticTermChoice> ( CurrentTermDefinition.Choices, new AgeTransform.RefreshTableItem<ContextualDiplomaticTermChoice> (this.BindChoiceItem));
            this.ChoiceTable.ArrangeChildren( false);
            this.ChoiceScrollView.OnPositionRecomputed();
            // A single choice is laid out outside table mode and centred horizontally.
            if (CurrentTermDefinition.Choices.Length == 1)
            {
                this.ChoiceTable.IsTable = false;
                this.ChoiceTable.CenterOnParentHorizontally();
            }
        }
        this.RefreshMoodCircle();
        this.RefreshButtons();
    }

    private void RefreshMoodCircle ( ) {
        // The relation state's name serves as the key for both the status texture and its tooltip;
        // the attitude annotations are joined one per line.
        this.DiplomaticStatusIcon.Image = Gui.GetTexture( this.DiplomaticRelation.State.Name, Gui.ImageSize.Medium, null);
        this.DiplomaticStatusIcon.AgeTransform.AgeTooltip.Content = Gui.GetLocalizedDescription( this.DiplomaticRelation.State.Name);
        this.AttitudeLabel.Text = HisGuiEmpire.GetLocalizedAttitudeNameWith( MyGuiEmpire.Empire);
        this.AttitudeLabel.AgeTransform.AgeTooltip.Content = string.Join( "\n", HisGuiEmpire.GetLocalizedAttitudeAnnotationsWith( MyGuiEmpire.Empire));
    }
    
    private void BindPortrait ( ) {
        // When the other faction's model loads, the animated portrait replaces the static
        // notification image; otherwise the static image stays visible.
        UnityEngine.GameObject bust = HisGuiEmpire.GuiFaction.LoadModel( false);
        if (bust != null)
        {
            bool validLipSync = true;
            this.PortraitDisplay.Bind( bust, null, validLipSync, true, null, MyGuiEmpire.Empire, HisGuiEmpire.Empire);
            this.NotificationImage.AgeTransform.Visible = false;
        }
        else
        {
            this.NotificationImage.AgeTransform.Visible = true;
        }
    }

    
    private void RefreshButtons ( ) {
        // Validate appears only while the exchange is still on this notification's term; otherwise
        // only Dismiss is shown. Validate is enabled when there are no choices to make or a choice
        // has been selected.
        this.ValidateButton.Visible = !StaticString.IsNullOrEmpty( Exchange.CurrentTermName) && Exchange.CurrentTermName == this.NotificationContextualDiplomaticExchangeUpdated.CurrentTermName;
        this.ValidateButton.Enable = !this.ChoiceGroup.Visible || !StaticString.IsNullOrEmpty( this.selectedChoice);
        this.DismissButton.Visible = !this.ValidateButton.Visible;
        this.DismissButton.Enable = true;
    }

    private void RespondToExchange ( bool validate) {
        // The order carries the notification's term name and the current selection; the table and
        // Validate are disabled until the ticket returns.
        OrderRespondToContextualDiplomaticExchange order =  new OrderRespondToContextualDiplomaticExchange( Exchange.GUID, this.NotificationContextualDiplomaticExchangeUpdated.CurrentTermName, this.selectedChoice, validate, string.Empty);
        Ticket ticket;
        Gui.GetActivePlayerController().PostOrder( order, out ticket, this.OnTicketRaised);
        this.ChoiceTable.Enable = false;
        this.ValidateButton.Enable = false;
    }

    private void OnTicketRaised ( object sender, TicketRaisedEventArgs e) {
        // Runs on every result: buttons are recomputed and the table re-enabled even when the
        // order was not processed.
        this.RefreshButtons();
        this.ChoiceTable.Enable = true;
        if (e.Result != PostOrderResponse.Processed)
        return;
        OrderRespondToContextualDiplomaticExchange order =  e.Order as OrderRespondToContextualDiplomaticExchange;
        Gui.AssertNotNull( order);
        this.selectedChoice = order.ChoiceName;
        // Only a processed validating order closes the window; a mere selection keeps it open.
        if (order.Validate)
        {
            this.OnDismissCb( null);
        }
    }
    
    /// <summary>
    /// Binds one choice item. The opponent is whichever empire of the exchange is not the player's
    /// empire.
    /// </summary>
    private void BindChoiceItem ( AgeTransform tableItem, ContextualDiplomaticTermChoice choice, int index) {
        ContextualDiplomaticTermChoiceItem boundChoiceItem = tableItem.GetComponent<ContextualDiplomaticTermChoiceItem> ();
        if (boundChoiceItem != null)
        {
            Empire playerEmpire = Gui.PlayerEmpire;
            boundChoiceItem.Bind( Exchange, choice, playerEmpire, (object)playerEmpire == this.Exchange.FirstEmpire ? this.Exchange.SecondEmpire : this.Exchange.FirstEmpire, this.Exchange.GetContext(), base.gameObject, index);
        }
    }
    
    /// <summary>
    /// Updates the description, makes the toggles exclusive among visible items, then immediately
    /// posts the selection as a non-validating order.
    /// </summary>
    private void OnChoiceSelected ( ContextualDiplomaticTermChoiceItem choiceItem) {
        this.selectedChoice = choiceItem.Choice.Name;
        if (choiceItem.Choice.ResultingTermDefinition == null)
        {
            this.ChoiceDescription.Text = Gui.Localize( "%NotificationContextualDiplomaticExchangeUpdateHowReactDescription");
        }
        else
        {
            this.ChoiceDescription.Text = Gui.Localize( "%NotificationContextualDiplomaticExchangeUpdateMakeDecisionDescription", HisGuiEmpire.GetLeaderName( MyGuiEmpire.Empire, false, true, true, false, "%EmpireYouTitle"));
        }
        for (int i = 0; i < this.ChoiceTable.Children.Count; i++)
        {
            AgeTransform ageTransform = this.ChoiceTable.Children[ i];
            if (ageTransform != null && ageTransform.Visible)
            {
                ContextualDiplomaticTermChoiceItem contextualDiplomaticTermChoiceItem = ageTransform.GetComponent<ContextualDiplomaticTermChoiceItem> ();
                if (contextualDiplomaticTermChoiceItem != null)
                {
                    contextualDiplomaticTermChoiceItem.Toggle.State = (contextualDiplomaticTermChoiceItem == choiceItem);
                }
            }
        }
        this.RefreshButtons();
        this.RespondToExchange( false);
    }
    
    private void OnValidateCb ( UnityEngine.GameObject obj = null) {
        this.RespondToExchange( true);
    }
    
    /// <summary>
    /// Posts two orders in sequence: first the selection, then the validation.
    /// </summary>
    private void OnChoiceDoubleClick ( ContextualDiplomaticTermChoiceItem choiceItem) {
        this.OnChoiceSelected( choiceItem);
        this.OnValidateCb( null);
    }

    /// <summary>
    /// Shows or hides the empire info panel according to the toggle's new state.
    /// </summary>
    private void OnEmpireInfoCb ( UnityEngine.GameObject obj = null) {
        if (this.EmpireInfoToggle.State)
        {
            this.EmpireInfoPanel.Show();
        }
        else
        {
            this.EmpireInfoPanel.Hide();
        }
    }

    /// <summary>
    /// Subscribed by the DiplomaticRelation setter; redraws the status icon and attitude whenever
    /// the attitude changes.
    /// </summary>
    private void DiplomaticRelation_AttitudeChange ( object sender, EventArgs e) {
        this.RefreshMoodCircle();
    }
    

    // Properties
    private NotificationOnContextualDiplomaticExchange NotificationContextualDiplomaticExchangeUpdated
    {get;set;}

    private ContextualDiplomaticExchange Exchange
    {get;set;}

    private GuiEmpire MyGuiEmpire
    {get;set;}

    private GuiEmpire HisGuiEmpire
    {get;set;}

    private DiplomaticRelation DiplomaticRelation
    {
        get {
            return this.privateDiplomaticRelation;
        }
        // Unsubscribes from the previous relation before subscribing to the new one, so at most
        // one relation drives the handler, and assigning null simply detaches it.
        set {
            if (this.privateDiplomaticRelation != null)
            {
                this.privateDiplomaticRelation.AttitudeChange -= this.DiplomaticRelation_AttitudeChange;
            }
            this.privateDiplomaticRelation = value;
            if (this.privateDiplomaticRelation != null)
            {
                this.privateDiplomaticRelation.AttitudeChange += this.DiplomaticRelation_AttitudeChange;
            }
        }
    }

    private ContextualDiplomaticTermDefinition CurrentTermDefinition
    {get;set;}
}
