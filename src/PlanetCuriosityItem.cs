/*
 * Shows one planet curiosity as a button whose enabled state, tooltip, lock icon and wave
 * animation tell whether a fleet or a colonized system can search it. Bind stores the curiosity
 * through the GuiCuriosity setter, which moves the StateChanged subscription, together with the
 * client GameObject, the interaction kind and the actor. Refresh then checks the actor against the
 * curiosity's requirements and against constructions already queued, and it runs again on every
 * StateChanged. Enabling or disabling also registers the searchable highlight and adds or removes
 * a tutorial key. Unbind undoes all of these.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlanetCuriosityItem : GuiIconAndTitle
{
    /// <summary>
    /// Static, so shared by every instance: each wave started in Refresh takes the current value
    /// for its delay and then increments it.
    /// </summary>
    public static int CuriosityIndex;

    public AgeTransform Wave;

    public AgeTransform Lock;

    public GuiHighlightBaseTarget SearchableHighlightTarget;

    public GuiHighlightBaseTarget CuriositySpecialHighlightTarget;

    /// <summary>
    /// Assign through the GuiCuriosity property so the StateChanged subscription follows the value.
    /// </summary>
    protected GuiCuriosity privateGuiCuriosity;

    /// <summary>
    /// Tutorial key held while the button is enabled; null or empty means no key is registered.
    /// </summary>
    private string tutorialKey;

    /// <summary>
    /// Reused by every Refresh: cleared at its start, filled by CanBeSearched and CanBeExecuted,
    /// then formatted into the tooltip and read by ShowLockIfNeeded.
    /// </summary>
    private List<FailureInfo> failureInfos = new List<FailureInfo>();

    /// <summary>
    /// Selects how Refresh reads Actor: Fleet expects a Fleet, System a ColonizedStarSystem; with
    /// None neither branch runs, so enable state and tooltip keep their previous values.
    /// </summary>
    public enum CuriosityInteraction
    {
        None,

        Fleet,

        System
    }

    public EntityActionDefinition EntityActionDefinition { get; private set; }

    public GameObject Client { get; private set; }
    
    public CuriosityInteraction Interaction { get; private set; }

    public object Actor { get; private set; }

    public GuiCuriosity GuiCuriosity
    {
        get
        {
            return this.privateGuiCuriosity;
        }
        // Detaches from the old curiosity before attaching to the new one; assigning null only
        // detaches.
        set
        {
            if (this.privateGuiCuriosity != null)
            {
                this.privateGuiCuriosity.Curiosity.StateChanged -= this.Curiosity_StateChanged;
            }

            this.privateGuiCuriosity = value;

            if (this.privateGuiCuriosity != null)
            {
                this.privateGuiCuriosity.Curiosity.StateChanged += this.Curiosity_StateChanged;
            }
        }
    }

    public virtual void Bind(Curiosity curiosity, GameObject client, CuriosityInteraction interaction, object actor, bool highlight = false, GuiValueController valueController = null)
    {
        base.Bind(valueController);

        // The expedition fleet action definition is resolved on every bind; only the Fleet branch
        // of Refresh uses it.
        this.EntityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(ExpeditionFleetActionDefinition.ActionDefinitionReference);
        this.GuiCuriosity = new GuiCuriosity(curiosity);
        this.Client = client;
        this.Interaction = interaction;
        this.Actor = actor;

        // The special highlight is named after the curiosity only when the caller asks for it and
        // the target exists.
        if (this.CuriositySpecialHighlightTarget != null && highlight)
        {
            this.CuriositySpecialHighlightTarget.Specify(this.GuiCuriosity.Curiosity.Name);
        }
    }

    public virtual void Refresh()
    {
        if (Title != null)
        {
            Title.Text = privateGuiCuriosity.Title;
        }

        // Drops failures left from the previous Refresh.
        failureInfos.Clear();
        this.Tooltip.Class = this.privateGuiCuriosity.TooltipClass;
        this.Tooltip.Target = this.privateGuiCuriosity;

        // Lock hidden and icon shown by default; ShowLockIfNeeded swaps them back when the main
        // failure is too little expedition power.
        if (Lock != null)
        {
            Lock.Visible = false;
        }
        
        if (Icon != null)
        {
            Icon.Visible = true;
        }
        
        if (this.Interaction == CuriosityInteraction.Fleet)
        {
            Fleet fleet = this.Actor as Fleet;
            
            if (fleet == null || fleet.IsDestroyed)
            {
                // With no usable fleet, CanBeSearched runs for the player's empire only to collect
                // its failures for the tooltip, and FleetNoneAppropriateInOrbit is then added to
                // them.
                this.GuiCuriosity.Curiosity.CanBeSearched(Gui.PlayerEmpire, null, failureInfos);
                FailureInfo.Add(FailureFlags.FleetNoneAppropriateInOrbit, failureInfos);

                this.ShowLockIfNeeded();

                this.Tooltip.Content = Gui.FormatFailureInfos("%PlanetCuriosityInteractionFleetDescription", failureInfos, Gui.Rounding.None);
                this.AgeTransform.Enable = false;
            }
            else
            {
                Gui.AssertNotNull(EntityActionDefinition);

                IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
                ColonizedStarSystem colonizedStarSystem = colonizedStarSystemRepositoryService.GetValue(fleet.Empire, fleet.NodePosition);
                // A search already queued in the fleet's empire system at this node disables the
                // button before any other requirement is checked.
                if (colonizedStarSystem != null && this.IsCuriosityQueued(colonizedStarSystem))
                {
                    this.Tooltip.Content = Gui.FormatFailure("%PlanetCuriosityInteractionSystemDescription", FailureFlags.ConstructionAlreadyQueued, null, null, null, Gui.Rounding.None);
                    this.AgeTransform.Enable = false;
                }
                else if (this.GuiCuriosity.Curiosity.CanBeSearched(fleet.Empire, fleet, failureInfos)
                    && this.EntityActionDefinition.CanBeExecuted(fleet, failureInfos, null))
                {
                    this.Tooltip.Content = "%PlanetCuriosityInteractionFleetDescription";
                    this.AgeTransform.Enable = true;
                }
                else
                {
                    // Reached when CanBeSearched fails, in which case the && means CanBeExecuted
                    // never ran and its failures are missing, or when the action cannot be
                    // executed.
                    this.ShowLockIfNeeded();

                    this.Tooltip.Content = Gui.FormatFailureInfos("%PlanetCuriosityInteractionFleetDescription", failureInfos, Gui.Rounding.None);
                    this.AgeTransform.Enable = false;
                }
            }
        }
        else if (this.Interaction == CuriosityInteraction.System)
        {
            // Deactivate by default
            this.Tooltip.Content = string.Empty;
            this.AgeTransform.Enable = false;

            // Any actor that is not a ColonizedStarSystem keeps the disabled state and empty
            // tooltip set just above.
            ColonizedStarSystem colonizedStarSystem = this.Actor as ColonizedStarSystem;
            if (colonizedStarSystem != null)
            {
                // Only a system in the Colony state can launch the search; a Lost system keeps the
                // default disabled state.
                if (colonizedStarSystem.State == StarSystemState.Colony)
                {
                    // Update the tooltip content
                    failureInfos.Clear();
                    if (!this.GuiCuriosity.Curiosity.CanBeSearched(colonizedStarSystem.Empire, null, failureInfos))
                    {
                        this.ShowLockIfNeeded();
                        this.Tooltip.Content = Gui.FormatFailureInfos("%PlanetCuriosityInteractionSystemDescription", failureInfos, Gui.Rounding.None);
                        this.AgeTransform.Enable = false;
                    }
                    else
                    {
                        // The queue is checked only once the curiosity is searchable, so a queued
                        // search shows the already-queued failure instead of requirement failures.
                        bool curiositySearchPending = (this.IsCuriosityQueued(colonizedStarSystem));
                        if (curiositySearchPending)
                        {
                            this.Tooltip.Content = Gui.FormatFailure("%PlanetCuriosityInteractionSystemDescription", FailureFlags.ConstructionAlreadyQueued, null, null, null, Gui.Rounding.None);
                            this.AgeTransform.Enable = false;
                        }
                        else
                        {
                            this.Tooltip.Content = "%PlanetCuriosityInteractionSystemDescription";
                            this.AgeTransform.Enable = true;
                        }
                    }

                    // The cost text is computed for every colony, even when the button is
                    // disabled, from the player's best expedition definition, and it is empty when
                    // there is none.
                    PlanetCuriosityExpeditionDefinition planetCuriosityExpeditionDefinition = this.GuiCuriosity.Curiosity.GetBestPlanetCuriosityExpeditionDefinition(Gui.PlayerEmpire);
                    if (planetCuriosityExpeditionDefinition != null)
                    {
                        IGuiConstructible guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(planetCuriosityExpeditionDefinition);
                        this.GuiCuriosity.ConstructionCost = guiConstructible.GetFinalCostsString(colonizedStarSystem);
                    }
                    else
                    {
                        this.GuiCuriosity.ConstructionCost = string.Empty;
                    }
                }
                else if (colonizedStarSystem.State != StarSystemState.Lost)
                {
                    // For states other than Colony and Lost the failures are collected only to
                    // explain why the system cannot search.
                    this.GuiCuriosity.Curiosity.CanBeSearched(colonizedStarSystem.Empire, null, failureInfos);

                    this.ShowLockIfNeeded();

                    this.Tooltip.Content = Gui.FormatFailureInfos("%PlanetCuriosityInteractionSystemDescription", failureInfos, Gui.Rounding.None);
                    this.AgeTransform.Enable = false;
                }
            }
        }

        if (this.Wave != null)
        {
            // The wave is shown only for enabled buttons.
            this.Wave.Visible = this.AgeTransform.Enable;

            if (this.Wave.Visible)
            {
                AgeModifierSet ageModifierSet = this.Wave.AgeFirstModifierSet;
                for (int i = 0; i < ageModifierSet.ModifierItems.Length; i++)
                {
                    // Staggers the waves of enabled items: with the shared index at 0, 1 and 2,
                    // three waves get delays of 0, 0.2 and 0.4.
                    ageModifierSet.ModifierItems[i].StartDelay = 0.2f * CuriosityIndex;
                }

                CuriosityIndex++;
                ageModifierSet.StartModifiers(true);
            }
        }

        // Registers or unregisters only when the registration differs from the enabled state, so
        // repeated refreshes do not repeat the call.
        if (this.SearchableHighlightTarget != null && this.SearchableHighlightTarget.IsRegistered != this.AgeTransform.Enable)
        {
            if (this.AgeTransform.Enable)
            {
                this.SearchableHighlightTarget.Register();
            }
            else
            {
                this.SearchableHighlightTarget.Unregister();
            }
        }

        if (this.AgeTransform.Enable)
        {
            // add the key
            if (string.IsNullOrEmpty(this.tutorialKey) && this.Client != null)
            {
                // Added once while enabled and only when a client exists; a client named Fleet1
                // gives the key Fleet1_CuriosityButton.
                ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
                Gui.AssertNotNull(tutorialManagementService);
                this.tutorialKey = string.Format("{0}_CuriosityButton", this.Client.name);
                tutorialManagementService.AddKey(this.tutorialKey);
            }
        }
        else
        {
            // remove the key
            if (!string.IsNullOrEmpty(this.tutorialKey))
            {
                // A disabled button gives up its tutorial key.
                ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
                Gui.AssertNotNull(tutorialManagementService);
                tutorialManagementService.RemoveKey(this.tutorialKey);
                this.tutorialKey = null;
            }
        }
    }

    public override void Unbind()
    {
        if (this.CuriositySpecialHighlightTarget != null)
        {
            this.CuriositySpecialHighlightTarget.Unregister();
        }

        if (this.SearchableHighlightTarget != null)
        {
            this.SearchableHighlightTarget.Unregister();
        }

        this.Actor = null;
        this.Client = null;
        // Setting null detaches the StateChanged handler from the old curiosity.
        this.GuiCuriosity = null;
        this.Tooltip.ReleaseData();

        // remove the key
        if (!string.IsNullOrEmpty(this.tutorialKey))
        {
            ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(tutorialManagementService);
            tutorialManagementService.RemoveKey(this.tutorialKey);
            this.tutorialKey = null;
        }
        this.EntityActionDefinition = null;
        // The base is unbound last, after this class has released its own state.
        base.Unbind();
    }

    /// <summary>
    /// Only the first non-ignorable failure decides: if it is fleet or empire expedition power too
    /// low, the lock replaces the icon; any other first failure leaves both as they are, and later
    /// failures are not examined.
    /// </summary>
    private void ShowLockIfNeeded()
    {
        if (this.Lock != null)
        {
            foreach (var failureInfo in failureInfos)
            {
                if (!failureInfo.IsIgnorable)
                {
                    if (failureInfo.Flag == FailureFlags.FleetExpeditionPowerTooLow || failureInfo.Flag == FailureFlags.EmpireExpeditionPowerTooLow)
                    {
                        this.Lock.Visible = true;

                        if (this.Icon != null)
                        {
                            this.Icon.Visible = false;
                        }
                    }

                    break;
                }
            }
        }
    }

    private bool IsCuriosityQueued(ColonizedStarSystem colonizedStarSystem)
    {
        // Looks at the pending constructions of the owning empire's industry queue for this
        // system; with no queue the result is false.
        ConstructionQueue constructionQueue2 = colonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(colonizedStarSystem);
        if (constructionQueue2 != null)
        {
            foreach (Construction construction in constructionQueue2.PendingConstructions)
            {
                // Matching curiosity construction ?
                PlanetCuriosityExpeditionContext pceContext = construction.ConstructionContext as PlanetCuriosityExpeditionContext;
                // Matches a planet curiosity expedition whose curiosity equals, by ==, the one
                // this item shows.
                if (pceContext != null && pceContext.Curiosity == this.privateGuiCuriosity.Curiosity)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private void OnExploreCuriosityCb()
    {
        if (this.Client != null)
        {
            // Forwards the click as a Unity SendMessage to the client, passing this item; nothing
            // happens without a client.
            this.Client.SendMessage("OnExploreCuriosity", this);
        }
    }

    private void Curiosity_StateChanged(object sender, EventArgs e)
    {
        // Any state change of the curiosity re-evaluates the whole button.
        this.Refresh();
    }
}
