/*
 * Side panel for a star system's spaceport. It lists the populations held there, lets the owner
 * pick the system they are sent to, and lets the player drag a population onto a planet label.
 * Bind sets the Spaceport property, whose setter moves the population and destination handlers,
 * and binds the population enumerator; those events mark the panel dirty. Refresh redraws the
 * destination and slot tooltips, reading the next system level's capacity from the simulation
 * descriptors. On a drop it posts a transfer order; as a drag target it tests the cursor against a
 * rectangle cached at drag start.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpaceportSidePanel : SidePanel, IDragDropTarget, IDragDropClient
{
    #region Constructors

    public SpaceportSidePanel()
    {
    }
    #endregion

    #region Properties

    public Spaceport Spaceport
    {
        get
        {
            return this.privateSpaceport;
        }

        set
        {
            // The old spaceport is detached before it is replaced so it stops marking this panel
            // dirty. Assigning null only detaches.
            if (this.privateSpaceport != null)
            {
                this.privateSpaceport.OnPopulationChanged -= new Action(this.Spaceport_OnPopulationChanged);
                this.privateSpaceport.OnDestinationChanged -= new Action(this.Spaceport_OnDestinationChanged);
            }

            this.privateSpaceport = value;

            if (this.privateSpaceport != null)
            {
                this.privateSpaceport.OnPopulationChanged += new Action(this.Spaceport_OnPopulationChanged);
                this.privateSpaceport.OnDestinationChanged += new Action(this.Spaceport_OnDestinationChanged);
            }
        }
    }
    #endregion

    #region IDragDropTarget Members

    void IDragDropTarget.OnDragDropStarted()
    {
        // The rectangle is cached once per drag, so a panel that moves during the drag is still
        // tested at its old place.
        this.globalPosition = this.AgeTransform.GetGlobalPosition();
    }

    void IDragDropTarget.OnDragDropUpdated(out bool isHovered)
    {
        isHovered = this.globalPosition.Contains(AgeManager.Instance.Cursor);
    }

    void IDragDropTarget.OnDragDropCancelled()
    {
        // Clears the affinity stored in the shared drag info so a cancelled drag leaves no
        // replaced affinity behind.
        PopulationEnumerator.DragInfo.ReplacedPopulationAffinity = StaticString.Empty;
    }

    void IDragDropClient.ApplyDrop(IDragDropTarget dragDropTarget)
    {
        // A drop outside every target arrives as null and posts nothing.
        if (dragDropTarget == null)
        {
            return;
        }

        PlayerController playerController = Gui.GetActivePlayerController();
        // StartDrag registers only planet labels as targets, so the cast is expected to succeed;
        // the assert catches any other target.
        PlanetLabel_SystemManagement target = dragDropTarget as PlanetLabel_SystemManagement;
        Gui.AssertNotNull(target);

        // The order carries the dragged affinity, the dragged quantity with its sign flipped, and
        // the GUID of the receiving planet.
        Order order = new OrderTransferSpaceportPopulation(playerController.Empire.Index, PopulationEnumerator.DragInfo.GuiPopulation.AffinityName, -PopulationEnumerator.DragInfo.Quantity, target.ColonizedPlanet.GUID);
        playerController.PostOrder(order);

        Gui.PlaySound(3995056779u);
    }

    void IDragDropClient.OnDragDropCancelled()
    {
        // Marks the panel dirty so the next refresh redraws the population markers after a
        // cancelled drag.
        this.Dirty = true;
    }

    #endregion

    #region Methods

    public override void Load()
    {
        base.Load();

        // Cached for StartDrag, which reads its PopulationDraggedItem; Unload sets it back to
        // null.
        this.dragDropWindow = Gui.GuiService.GetWindow<DragDropWindow>();
    }

    public override void Unload()
    {
        this.dragDropWindow = null;

        base.Unload();
    }

    public void Bind(Spaceport spaceport)
    {
        // Unbind runs first so the previous spaceport's handlers and the enumerator binding are
        // released before rebinding.
        this.Unbind();
        Gui.AssertNotNull(spaceport);

        this.Spaceport = spaceport;
        this.SpaceportPopulationEnumerator.Bind(spaceport, this.gameObject);

        // Controls are enabled only when the spaceport's system belongs to the local player.
        this.ContentGroup.Enable = spaceport.StarSystem.Empire == Gui.PlayerEmpire;
    }

    public void Unbind()
    {
        this.SpaceportPopulationEnumerator.Unbind();

        if (this.selectionWindow != null)
        {
            this.selectionWindow.OnCanceled -= new Action(this.SelectionWindow_OnCanceled);
        }

        this.Spaceport = null;
        this.selectionWindow = null;
    }

    public override bool CanBeShown()
    {
        // Shown only while a spaceport is bound and reports itself available.
        return base.CanBeShown() && this.Spaceport != null && this.Spaceport.IsAvailable();
    }

    protected override void Refresh()
    {
        base.Refresh();

        this.SpaceportPopulationEnumerator.RefreshNow();

        // Spaceport is used unchecked here, so Refresh relies on Bind having run.
        if (this.Spaceport.CurrentDestination != null)
        {
            this.DestinationLabel.Text = this.Spaceport.CurrentDestination.LocalizedName;
            this.DestinationBlink.ModifierItems[0].AutoTrigger = false;
            this.DestinationBlink.ModifierItems[0].Reset(true);

            // A full destination stays selected but is tinted and given the SystemPopulationFull
            // reason. For example, 5 of 6 takes the normal branch, while 6 of 6 takes the else
            // branch.
            if (this.Spaceport.CurrentDestination.PopulationCount < this.Spaceport.CurrentDestination.MaximumPopulationCount)
            {
                this.DestinationLabel.TintColor = Gui.GetColor("ColorLabelVariable");
                this.ButtonTooltip.Content = "%SpaceportSelectDestinationButtonDescription";
            }
            else
            {
                this.DestinationLabel.TintColor = Gui.GetColor("UnaffordableCost");
                this.ButtonTooltip.Content = Gui.FormatFailure("%SpaceportSelectDestinationButtonDescription", FailureFlags.SystemPopulationFull);
            }
        }
        else
        {
            this.DestinationLabel.Text = Gui.Localize(SpaceportSidePanel.NoDestinationLocalizationKey);
            // With no destination, the blink is turned on so the empty choice stands out.
            this.DestinationBlink.ModifierItems[0].AutoTrigger = true;
            this.DestinationLabel.TintColor = Gui.GetColor("ColorLabelVariable");
            this.ButtonTooltip.Content = "%SpaceportSelectDestinationButtonDescription";
        }

        //  refresh the tooltips on the pop slots, because they're dependent on the size of the spaceport
        int childrenCount = this.SpaceportPopulationEnumerator.PopMarkersContainer.Children.Count;
        // Stays 0 when the system is at max level, no descriptor exists for the next level, or no
        // modifier sets the capacity; locked slot tooltips then show 0.
        int spaceportCapacity = 0;

        //  starsystem is capped so we don't need to check the size panel as it won't move from here
        if (!this.Spaceport.StarSystem.IsLevelMax)
        {
            IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>(false);

            SimulationDescriptor sizeDescriptor = null;
            // Names the next level's descriptor: a system at level 2 looks up
            // "StarSystemImprovementLevel3".
            if (simulationDescriptorDatabase.TryGetValue(SpaceportSidePanel.SystemLevelDescriptorPrefix + (this.Spaceport.StarSystem.Level + 1), out sizeDescriptor))
            {
                for (int i = 0; i < sizeDescriptor.SimulationModifierDescriptors.Length; ++i)
                {
                    SingleSimulationModifierDescriptor singlePropertyModifier = sizeDescriptor.SimulationModifierDescriptors[i] as SingleSimulationModifierDescriptor;

                    if (singlePropertyModifier != null && singlePropertyModifier.TargetPropertyName == SpaceportSidePanel.SpaceportCapacityProperty)
                    {
                        // The first SpaceportCapacity modifier whose value parses as an integer
                        // wins. A failed parse sets spaceportCapacity back to 0, and the loop goes
                        // on to the next modifier.
                        if (int.TryParse(singlePropertyModifier.Value, out spaceportCapacity))
                        {
                            break;
                        }
                    }
                }
            }
        }

        for (int i = 0; i < childrenCount; ++i)
        {
            PopulationMarker populationMarker = this.SpaceportPopulationEnumerator.PopMarkersContainer.Children[i].GetComponent<PopulationMarker>();
            AgeTooltip tooltip = populationMarker.AgeTransform.AgeTooltip;
            // Each slot tooltip is anchored to the panel itself rather than to the small marker.
            tooltip.Anchor = base.AgeTransform;

            // There are three tooltip cases: a locked empty slot shows the next level's capacity,
            // an open empty slot shows a hint, and an occupied slot shows a selection hint.
            if (populationMarker.GuiPopulation == null)
            {
                //  empty
                if (populationMarker.Locked)
                {
                    tooltip.Content = Gui.Localize("%SpacePortLockedPopulationSlotDescription", spaceportCapacity);
                }
                else
                {
                    tooltip.Content = "%SpacePortEmptyPopulationSlotDescription";
                }
            }
            else
            {
                //  occupied
                tooltip.Content = "%SpacePortSelectedPopulationSlotDescription";
            }
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        // The enumerator is shown and hidden together with the panel.
        this.SpaceportPopulationEnumerator.Show(instant);
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);

        this.SpaceportPopulationEnumerator.Hide(instant);
    }

    private void StartDrag(bool isGhost = false)
    {
        List<IDragDropTarget> targets = new List<IDragDropTarget>();

        PlanetLabelsWindow_SystemManagement planetLabelsWindow = Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>();
        // Every population drop target of the planet labels window is collected as a possible
        // destination for this drag.
        foreach (IDragDropTarget target in planetLabelsWindow.GetPopulationDragDropTargets())
        {
            targets.Add(target);
        }

        // This panel is passed as the client, so ApplyDrop and IDragDropClient.OnDragDropCancelled
        // are called back on it.
        Gui.GuiService.GetWindow<DragDropWindow>().StartDragDrop(this, this.dragDropWindow.PopulationDraggedItem, targets, null);

        Gui.PlaySound(1470023274u);
    }

    private void OnDestinationButtonCb(GameObject obj = null)
    {
        this.selectionWindow = Gui.GuiService.GetWindow<SystemSelectionModalWindow>();
        // The validator rejects systems that are not colonies and the spaceport's own system.
        this.selectionWindow.ValidDelegate = DestinationValidator;
        this.selectionWindow.SelectDelegate = OnDestinationSelected;
        this.selectionWindow.Purpose = "SpaceportDestination";
        this.selectionWindow.OnCanceled += SelectionWindow_OnCanceled;
        Gui.GuiService.ShowWindow(selectionWindow);
    }

    private bool DestinationValidator(ColonizedStarSystem starSystem, out string failureDescription)
    {
        if (starSystem.State != StarSystemState.Colony)
        {
            // The failure key is built from the flag's name, as "%Failure" + flag name +
            // "Description".
            failureDescription = "%Failure" + FailureFlags.StarSystemStateIsntColony + "Description";
        }
        else if (starSystem == this.Spaceport.StarSystem)
        {
            failureDescription = "%Failure" + FailureFlags.SpaceportDestinationIsPosition + "Description";
        }
        else
        {
            failureDescription = string.Empty;
        }
        // Valid exactly when neither failure branch set a key.
        return failureDescription == string.Empty;
    }

    private void OnDestinationSelected(ColonizedStarSystem starSystem)
    {
        // A null selection sends GameEntityGUID.Zero, which clears the destination. The
        // spaceport's own system never arrives here because the validator rejects it.
        GameEntityGUID selectedSystemGuid = (starSystem != null) ? starSystem.GUID : GameEntityGUID.Zero;
        OrderSetSpaceportDestination order = new OrderSetSpaceportDestination(this.Spaceport.StarSystem.Empire.Index, this.Spaceport.StarSystem.GUID, selectedSystemGuid);
        Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);

        // The cancel handler is detached after a choice so a later cancel of the reused window
        // posts nothing.
        this.selectionWindow.OnCanceled -= new Action(this.SelectionWindow_OnCanceled);
    }

    private void SelectionWindow_OnCanceled()
    {
        // Cancelling clears the destination through the same order path as a selection.
        this.OnDestinationSelected(null);
        this.selectionWindow.OnCanceled -= new Action(this.SelectionWindow_OnCanceled);
    }

    private void Spaceport_OnPopulationChanged()
    {
        this.Dirty = true;
    }

    private void Spaceport_OnDestinationChanged()
    {
        this.Dirty = true;
    }

    #endregion

    #region Fields

    private static readonly StaticString NoDestinationLocalizationKey = "%SpaceportNoDestinationTitle";

    /// <summary>
    /// Joined with the next level number to form the descriptor name read in Refresh.
    /// </summary>
    private static readonly string SystemLevelDescriptorPrefix = "StarSystemImprovementLevel";

    /// <summary>
    /// Property name matched against each single modifier's TargetPropertyName.
    /// </summary>
    private static readonly StaticString SpaceportCapacityProperty = "SpaceportCapacity";

    private DragDropWindow dragDropWindow;

    private Spaceport privateSpaceport;

    /// <summary>
    /// Screen rectangle captured at drag start and used for every hover test during that drag.
    /// </summary>
    private Rect globalPosition;

    private SystemSelectionModalWindow selectionWindow;

    #endregion

    #region Attributes

    public PopulationEnumerator SpaceportPopulationEnumerator;

    public AgePrimitiveLabel DestinationLabel;
    public AgeModifierSet DestinationBlink;
    public AgeTooltip ButtonTooltip;

    #endregion
}
