/*
 * Lets the player pick one specialization for a juggernaut ship from cards built from every
 * SpecializeJuggernautShipActionDefinition in the entity action database, confirm it and post it
 * as an entity action order. Bind must set the ship before the window shows, because OnBeginShow
 * binds each card to it, then stretches all cards to the tallest card's height. Selection is
 * single: SelectSpecialization unticks the previous card, and Refresh enables the validate button
 * only while something is selected, also updating money, manpower and strategic resources.
 * Confirming finds the hangar at the ship's star system, builds the action context, posts the
 * order and hides; OnEndHide clears the selection and unbinds cards, resources and ship.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

#pragma warning disable 0067

public class JuggernautSpecializationModalWindow : GuiModalWindow
{
    #region Fields

    public Transform SpecializationCardPrefab;

    public AgeTransform MainContainer;

    public AgeTransform SpecializationCardTable;

    public AgeTransform ValidateButton;

    public AgeTransform EmpireResourcesGroup;

    public AgePrimitiveLabel EmpireMoneyLabel;
    public AgePrimitiveLabel EmpireManpowerLabel;
    public ResourcesPanel EmpireStrategicResourcesPanel;

    private GuiSimulationProperty guiSimPropertyNetEmpireMoney;
    private GuiSimulationProperty guiSimPropertyEmpireManpower;

    #endregion

    #region Private Fields

    /// <summary>
    /// Height of the tallest card in the current show, reset in OnBeginShow and raised while cards
    /// are bound.
    /// </summary>
    private float tallestCardHeight;

    #endregion

    #region Properties

    public GuiJuggernautSpecialization SelectedSpecialization { get; private set; }

    public Ship SelectedJuggernaut { get; private set; }

    /// <summary>
    /// Filled once in Load and cleared in Unload, so the set of cards stays the same across shows.
    /// </summary>
    private List<GuiJuggernautSpecialization> guiSpecializations = new List<GuiJuggernautSpecialization>();
    public List<GuiJuggernautSpecialization> GuiSpecializations { get { return this.guiSpecializations; } }

    #endregion

    #region Methods

    public void SelectSpecialization(GuiJuggernautSpecialization guiSpecialization)
    {
        // Only the card of the previous selection is unticked; the new card's toggle is not set
        // here.
        foreach (JuggernautSpecializationActionCard child in this.SpecializationCardTable.GetChildren<JuggernautSpecializationActionCard>(true))
        {
            if (this.SelectedSpecialization == child.GuiSpecialization)
            {
                child.SelectionToggle.State = false;
                break;
            }
        }

        this.SelectedSpecialization = guiSpecialization;

        this.Dirty = true;
    }

    public void Bind(Ship selectedJuggernaut)
    {
        this.SelectedJuggernaut = selectedJuggernaut;

        // The resources panel is bound to the current player empire's treasury, not to the ship's
        // empire.
        this.EmpireStrategicResourcesPanel.Bind(Gui.PlayerEmpire, Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>());
    }

    public void Unbind()
    {
        this.EmpireStrategicResourcesPanel.Unbind();

        this.SelectedJuggernaut = null;
    }

    #endregion

    #region Methods

    protected override IEnumerator Load()
    {
        yield return base.Load();


        var entityActionsDatabase = Databases.GetDatabase<EntityActionDefinition>();
        Gui.AssertNotNull(entityActionsDatabase);
        EntityActionDefinition[] actionDefinitions = entityActionsDatabase.GetValues();
        for (int i = 0; i < actionDefinitions.Length; i++)
        {
            SpecializeJuggernautShipActionDefinition actionDefinition = actionDefinitions[i] as SpecializeJuggernautShipActionDefinition;
            if (actionDefinition == null)
            {
                continue;
            }

            this.guiSpecializations.Add(new GuiJuggernautSpecialization(actionDefinition));
        }

        this.guiSimPropertyNetEmpireMoney = new GuiSimulationProperty(SimulationProperties.Empire.NetEmpireMoney);
        this.guiSimPropertyEmpireManpower = new GuiSimulationProperty(SimulationProperties.Empire.EmpireManpower);
    }

    protected override void Unload()
    {
        this.guiSimPropertyNetEmpireMoney = null;
        this.guiSimPropertyEmpireManpower = null;
        this.guiSpecializations.Clear();

        base.Unload();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        // Reset before binding because BindJuggernautSpecializationActionCard can only raise it.
        this.tallestCardHeight = 0.0f;
        this.SpecializationCardTable.ReserveChildren(this.guiSpecializations.Count, SpecializationCardPrefab, "JuggernautSpecializationActionCard");
        this.SpecializationCardTable.RefreshChildrenIList<GuiJuggernautSpecialization>(this.guiSpecializations, this.BindJuggernautSpecializationActionCard);
        // After binding, the table and every card take the tallest height so the cards line up;
        // cards of 300, 340 and 320 all become 340.
        this.SpecializationCardTable.Height = this.tallestCardHeight;
        this.SpecializationCardTable.ArrangeChildren();
        foreach (AgeTransform child in this.SpecializationCardTable.GetChildren<AgeTransform>(true))
        {
            child.Height = this.tallestCardHeight;
        }

        this.MainContainer.ArrangeChildren();
        // Children are arranged before centering so the container is centered at its final size.
        this.MainContainer.CenterOnParentVertically();

        // A new show starts with no selection, which leaves the validate button disabled.
        this.SelectedSpecialization = null;

        this.EmpireStrategicResourcesPanel.Show(instant: true);

        this.RefreshNow();
    }

    protected override void OnEndHide()
    {
        this.SelectedSpecialization = null;
        foreach (JuggernautSpecializationActionCard child in this.SpecializationCardTable.GetChildren<JuggernautSpecializationActionCard>(true))
        {
            child.Unbind();
        }

        // Releases the resources panel and ship, so Bind must be called again before the next
        // show.
        this.Unbind();

        this.EmpireStrategicResourcesPanel.Hide(instant: true);

        base.OnEndHide();
    }

    protected override void Refresh()
    {
        base.Refresh();

        // Empty flags mean the choice can be validated; the only failure checked is a missing
        // selection, which the tooltip also reports.
        StaticString failureFlags = StaticString.Empty;

        if (this.SelectedSpecialization == null)
        {
            failureFlags = FailureFlags.NoSelection;
        }

        this.ValidateButton.Enable = StaticString.IsNullOrEmpty(failureFlags);
        this.ValidateButton.AgeTooltip.Content = Gui.FormatFailure("%MessageBoxValidateDescription", failureFlags);

        EmpireBanner.RefreshEmpireMoneyLabel(this.guiSimPropertyNetEmpireMoney, this.EmpireMoneyLabel, Gui.PlayerEmpire, true, true);
        EmpireBanner.RefreshEmpireManpowerLabel(this.guiSimPropertyEmpireManpower, this.EmpireManpowerLabel, Gui.PlayerEmpire, true, true);

        this.EmpireStrategicResourcesPanel.RefreshNow();

        this.EmpireResourcesGroup.ArrangeChildren();
    }

    private void BindJuggernautSpecializationActionCard(AgeTransform tableItem, GuiJuggernautSpecialization specializationAction, int index)
    {
        JuggernautSpecializationActionCard juggernautSpecializationActionCard = tableItem.GetComponent<JuggernautSpecializationActionCard>();
        if (juggernautSpecializationActionCard != null)
        {
            juggernautSpecializationActionCard.Bind(this.SelectedJuggernaut, specializationAction, base.gameObject);

            if (juggernautSpecializationActionCard.AgeTransform.Height > this.tallestCardHeight)
            {
                this.tallestCardHeight = juggernautSpecializationActionCard.AgeTransform.Height;
            }
        }
    }

    #endregion

    #region Callbacks

    private void OnToggleSpecialization(GuiJuggernautSpecialization guiSpecialization)
    {
        // Clicking the card already selected is ignored, because SelectSpecialization would
        // otherwise untick that same card.
        if (this.SelectedSpecialization == guiSpecialization)
            return;

        this.SelectSpecialization(guiSpecialization);
    }

    private void OnDoubleClickSpecialization(GuiJuggernautSpecialization guiSpecialization)
    {
        // The same guard keeps a double-click on the selected card from unticking it before
        // validating.
        if (this.SelectedSpecialization != guiSpecialization)
        {
            this.SelectSpecialization(guiSpecialization);
        }

        this.OnValidateCb();
    }

    private void OnValidateCb(GameObject obj = null)
    {
        if (this.SelectedSpecialization == null)
        {
            Gui.LogWarning("Trying to Validate Specialization while no choice is selected.");
            return;
        }

        float gameSpeedMultiplier = Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
        // Requested turns are scaled by game speed and rounded up: 5 turns at a multiplier of 1.5
        // gives 7.5, shown as 8.
        string requestedTurnsCount = Mathf.Ceil((float)this.SelectedSpecialization.SpecializeJuggernautShipActionDefinition.RequestedTurnsCount * gameSpeedMultiplier).ToString();
        string description = Gui.Localize("%JuggernautSpecializationConfirmDescription", Gui.HighlightText(this.SelectedSpecialization.Title), Gui.HighlightText(requestedTurnsCount));

        string title = "%MessageBoxConfirmationTitle";
        string ok = "%MessageBoxValidateTitle";
        string cancel = "%MessageBoxCancelTitle";

        Gui.GuiService.ShowMessage(description, MessageBoxType.IMPORTANT, OnValidateConfirmation, title, ok, cancel);
    }

    private void OnValidateConfirmation(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            // Get the hangar at the juggernaut's star system.
            StarSystemNode starSystemNode = this.SelectedJuggernaut.Garrison.GetGameNode() as StarSystemNode;
            Gui.AssertNotNull(starSystemNode);
            // The department comes from the ship's own empire, whose hangar at the system's node
            // position supplies the action context.
            DepartmentOfDefense departmentOfDefense = this.SelectedJuggernaut.Empire.GetAgency<DepartmentOfDefense>();
            Gui.AssertNotNull(departmentOfDefense);
            Hangar hangar = departmentOfDefense.GetHangar(starSystemNode.NodePosition);
            Gui.AssertNotNull(hangar);

            EntityActionContext context = this.SelectedSpecialization.SpecializeJuggernautShipActionDefinition.BuildEntityActionContext(this.SelectedJuggernaut, hangar);
            Gui.AssertNotNull(context);
            Gui.Assert(this.SelectedSpecialization.SpecializeJuggernautShipActionDefinition.CanBeExecuted(this.SelectedJuggernaut, context, null, null));

            // The order names the specialization and carries the ship and context; the window
            // hides only after the player confirms.
            Order order = new OrderEntityAction(this.SelectedJuggernaut.Empire.Index, this.SelectedSpecialization.Name, this.SelectedJuggernaut, context);
            PlayerController controller = Gui.GetActivePlayerController();
            controller.PostOrder(order);
            
            Gui.GuiService.HideWindow(this);
        }
    }

    private void OnPlayerEmpireChanged(Empire empire)
    {
        // The window closes, since the resources panel was bound to the player empire at Bind
        // time.
        Gui.GuiService.HideWindow(this);
    }

    #endregion
}
#pragma warning restore 0067
