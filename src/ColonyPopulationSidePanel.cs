/*
 * Shows one colonized star system's population in a side panel: a growth gauge, rows for
 * emigration, immigration and outposts, happiness, rebellion and traitors. It also registers
 * tutorial keys for rebellion and happiness state. Bind stores the node and the system, and their
 * property setters hook change events whose handlers only set Dirty, so all redraw work happens in
 * Refresh. Unbind drops those subscriptions and removes any tutorial keys the panel added. Two
 * click handlers act only in god mode and post orders that change happiness or force a migration.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class ColonyPopulationSidePanel : SidePanel
{
#pragma warning disable 649

    public StarSystemPopulationDetails StarSystemPopulationDetails;

    public GrowthCircularGaugeItem GrowthGaugeItem;

    public AgeTransform GrowthLine;

    public AgeTransform EmigrationGroup;

    public AgePrimitiveLabel EmigrationLabel;

    public AgeTransform ImmigrationGroup;

    public AgePrimitiveLabel ImmigrationLabel;

    public AgeTransform OutpostsGroup;

    public AgePrimitiveLabel OutpostsLabel;

    public HappinessSidePanelItem HapinessGroup;

    public RebellionGroup RebellionGroup;

    public TraitorsGroup TraitorsGroup;

#pragma warning restore 649

    private StarSystemNode privateStarSystemNode;

    private ColonizedStarSystem privateColonizedStarSystem;

    /// <summary>
    /// Cached weak reference to the repository service, resolved again by the accessor whenever it
    /// is null or its target is gone.
    /// </summary>
    private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> colonizedStarSystemRepo;

    /// <summary>
    /// Non-null only while a rebellion tutorial key is registered, which Refresh does while
    /// RebellionValue is above zero.
    /// </summary>
    private string rebellionTutorialKey;

    /// <summary>
    /// Holds the happiness tutorial key currently added, built from the current happiness status
    /// name; null when none is registered.
    /// </summary>
    private string happinessTutorialKey;

    #region Accessors

    public StarSystemNode StarSystemNode
    {
        get
        {
            return this.privateStarSystemNode;
        }

        // Detaches the refresh handler from the previous node before attaching it to the new one,
        // so a replaced or cleared node stops marking this panel dirty.
        private set
        {
            if (this.privateStarSystemNode != null)
            {
               this.privateStarSystemNode.Refreshed-= this.ColonizedStarSystem_Refreshed;
            }

            this.privateStarSystemNode = value;
            if (this.privateStarSystemNode != null)
            {
               this.privateStarSystemNode.Refreshed+= this.ColonizedStarSystem_Refreshed;
            }
        }
    }

    public ColonizedStarSystem ColonizedStarSystem
    {
        get
        {
            return this.privateColonizedStarSystem;
        }

        // Moves all three subscriptions (refresh, rebellion value, spawn point) from the previous
        // system to the new one; assigning null, as Unbind does, only detaches.
        private set
        {
            if (this.privateColonizedStarSystem != null)
            {
                this.privateColonizedStarSystem.Refreshed-= this.ColonizedStarSystem_Refreshed;
                this.privateColonizedStarSystem.OnRebellionValueChanged-= this.ColonizedStarSystem_OnRebellionValueChanged;
                this.privateColonizedStarSystem.PopulationsSpawnPointChanged-= this.ColonizedStarSystem_PopulationsSpawnPointChanged;
            }

            this.privateColonizedStarSystem = value;
            if (this.privateColonizedStarSystem != null)
            {
                this.privateColonizedStarSystem.Refreshed+= this.ColonizedStarSystem_Refreshed;
                this.privateColonizedStarSystem.OnRebellionValueChanged+= this.ColonizedStarSystem_OnRebellionValueChanged;
                this.privateColonizedStarSystem.PopulationsSpawnPointChanged+= this.ColonizedStarSystem_PopulationsSpawnPointChanged;
            }
        }
    }

    /// <summary>
    /// Looks the service up lazily and again after the weak target is collected, asserting that
    /// both the reference and its target exist before returning the target.
    /// </summary>
    private IColonizedStarSystemRepositoryService ColonizedStarSystemRepository
    {
        get
        {
            if (this.colonizedStarSystemRepo == null || this.colonizedStarSystemRepo.Target == null)
            {
                this.colonizedStarSystemRepo = Services.GetServiceWeakRef<IColonizedStarSystemRepositoryService>();
                Gui.AssertNotNull(this.colonizedStarSystemRepo);
                Gui.AssertNotNull(this.colonizedStarSystemRepo.Target);
            }

            return this.colonizedStarSystemRepo.Target;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Requires a node but accepts a null colonized system. Both properties are assigned before the
    /// child groups bind, because those children read this.ColonizedStarSystem. The content is
    /// enabled when there is no colony or it belongs to the player's empire, so another empire's
    /// colony is shown disabled.
    /// </summary>
    public void Bind(StarSystemNode starSystemNode, ColonizedStarSystem colonizedStarSystem)
    {
        Gui.AssertNotNull(starSystemNode);
        this.StarSystemNode = starSystemNode;
        this.ColonizedStarSystem = colonizedStarSystem;
        this.StarSystemPopulationDetails.Bind(this.ColonizedStarSystem, this.StarSystemPopulationDetails.AgeTransform);
        this.TraitorsGroup.Bind(this.ColonizedStarSystem);

        ContentGroup.Enable = colonizedStarSystem == null || colonizedStarSystem.Empire == Gui.PlayerEmpire;
    }

    /// <summary>
    /// Clearing the two properties first detaches their event handlers. The growth gauge is unbound
    /// here even though it is bound in Refresh rather than in Bind. Any rebellion or happiness
    /// tutorial key still held is removed from the tutorial service and forgotten.
    /// </summary>
    public void Unbind()
    {
        this.ColonizedStarSystem = null;
        this.StarSystemNode = null;
        this.StarSystemPopulationDetails.Unbind();
        this.GrowthGaugeItem.Unbind();
        this.TraitorsGroup.Unbind();
        if (!string.IsNullOrEmpty(this.rebellionTutorialKey))
        {
            ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(service);
            service.RemoveKey(this.rebellionTutorialKey);
            this.rebellionTutorialKey = null;
        }

        if (!string.IsNullOrEmpty(this.happinessTutorialKey))
        {
            ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(service);
            service.RemoveKey(this.happinessTutorialKey);
            this.happinessTutorialKey = null;
        }
    }

    /// <summary>
    /// Logs a warning and stops if either the node or the colonized system is missing. Otherwise it
    /// rebinds the growth gauge to the current system on every pass, refreshes each child group,
    /// lays out the content, resizes the panel, and then syncs the tutorial keys with the system's
    /// state.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();
        if (this.StarSystemNode == null)
        {
            Gui.LogWarning("Trying to refresh SystemPopulationSidePanel without any StarSystemNode");
            return;
        }

        if (this.ColonizedStarSystem == null)
        {
            Gui.LogWarning("Trying to refresh SystemPopulationSidePanel without any ColonizedStarSystem");
            return;
        }

        this.GrowthGaugeItem.Bind(this.ColonizedStarSystem);
        this.StarSystemPopulationDetails.Refresh();
        this.RefreshMigration();
        this.HapinessGroup.Refresh(this.ColonizedStarSystem);
        this.RebellionGroup.Refresh(this.ColonizedStarSystem);
        this.TraitorsGroup.Refresh();

        this.ContentGroup.ArrangeChildren(false);
        // Panel height is content height plus one upscaled vertical spacing; for example 300 + 10
        // × 1.5 = 315.
        this.AgeTransform.Height = this.ContentGroup.Height + this.ContentGroup.VerticalSpacing * AgeUtils.CurrentUpscaleFactor();

        // The rebellion key is added once, when the value first rises above zero, and removed once
        // it drops back to zero or below.
        if (this.ColonizedStarSystem.RebellionValue > 0.0f)
        {
            if (string.IsNullOrEmpty(this.rebellionTutorialKey))
            {
                ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
                Gui.AssertNotNull(service);
                this.rebellionTutorialKey = "ColonyPopulationSidePanel_Rebellion";
                service.AddKey(this.rebellionTutorialKey);
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(this.rebellionTutorialKey))
            {
                ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
                Gui.AssertNotNull(service);
                service.RemoveKey(this.rebellionTutorialKey);
                this.rebellionTutorialKey = null;
            }
        }

        // When the status name changes, the old key is removed before the new one is stored.
        // AddKey is still called on every refresh, even when the key is unchanged.
        if (this.ColonizedStarSystem.CurrentHappinessStatus != null)
        {
            // A status named X gives the key "ColonyPopulationSidePanel_X".
            string happinessTutorialKey = string.Format("{0}_{1}", "ColonyPopulationSidePanel", this.ColonizedStarSystem.CurrentHappinessStatus.Name);
            ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(service);
            if (!string.IsNullOrEmpty(this.happinessTutorialKey))
            {
                if (happinessTutorialKey != this.happinessTutorialKey)
                {
                    service.RemoveKey(this.happinessTutorialKey);
                    this.happinessTutorialKey = null;
                }
            }

            this.happinessTutorialKey = happinessTutorialKey;
            service.AddKey(this.happinessTutorialKey);
        }
        else
        {
            // With no happiness status, any previously added happiness key is removed.
            if (!string.IsNullOrEmpty(this.happinessTutorialKey))
            {
                ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
                Gui.AssertNotNull(service);
                service.RemoveKey(this.happinessTutorialKey);
                this.happinessTutorialKey = null;
            }
        }
    }

    /// <summary>
    /// Shows or hides each migration row from the system's state. GrowthLine is visible only when
    /// at least one of the three rows is visible.
    /// </summary>
    private void RefreshMigration()
    {
        if (this.ColonizedStarSystem.IsPopulationEmigrating)
        {
            this.EmigrationGroup.Visible = true;
            var emigrationTurnCount = this.ColonizedStarSystem.TurnsBeforeMigrationDeparture;
            // The turn count goes into the localized format: zero or less shows "- ", more than 99
            // shows "[infinite]", and otherwise the number itself, e.g. 5 shows 5.
            if (emigrationTurnCount <= 0)
            {
                this.EmigrationLabel.Text = Gui.Localize("%StarSystemSideEmigrationFormat", "- ");
            }
            else if (emigrationTurnCount > 99)
            {
                this.EmigrationLabel.Text = Gui.Localize("%StarSystemSideEmigrationFormat", "[infinite]");
            }
            else
            {
                this.EmigrationLabel.Text = Gui.Localize("%StarSystemSideEmigrationFormat", emigrationTurnCount);
            }

            // While emigrating, a destination system is expected, since the tooltip reads its
            // localized name.
            Gui.AssertNotNull(this.ColonizedStarSystem.MigrationDestinationSystem);
            this.EmigrationGroup.AgeTooltip.Content = Gui.Localize("%StarSystemSideEmigrationDescription", this.ColonizedStarSystem.MigrationDestinationSystem.LocalizedName);
        }
        else
        {
            this.EmigrationGroup.Visible = false;
        }

        if (this.ColonizedStarSystem.IsPopulationImmigrating)
        {
            this.ImmigrationGroup.Visible = true;
            // The label shows how many systems are sending population; the tooltip lists them
            // through ColonyInfoSidePanel.FormatSystemList.
            this.ImmigrationLabel.Text = this.ColonizedStarSystem.MigrationSourceSystems.Count.ToString();
            string systemsList = ColonyInfoSidePanel.FormatSystemList(this.ColonizedStarSystem.MigrationSourceSystems);
            this.ImmigrationGroup.AgeTooltip.Content = Gui.Localize("%StarSystemSideImmigrationDescription", systemsList);
        }
        else
        {
            this.ImmigrationGroup.Visible = false;
        }

        // The outposts row appears only when the system has at least one outpost migration
        // destination, and shows that count.
        if (this.ColonizedStarSystem.OutpostMigrationDestinationSystems.Count > 0)
        {
            this.OutpostsGroup.Visible = true;
            this.OutpostsLabel.Text = this.ColonizedStarSystem.OutpostMigrationDestinationSystems.Count.ToString();
            string systemsList = ColonyInfoSidePanel.FormatSystemList(this.ColonizedStarSystem.OutpostMigrationDestinationSystems);
            this.OutpostsGroup.AgeTooltip.Content = Gui.Localize("%StarSystemSideOutpostsDescription", systemsList);
        }
        else
        {
            this.OutpostsGroup.Visible = false;
        }

        this.GrowthLine.Visible = this.EmigrationGroup.Visible || this.ImmigrationGroup.Visible || this.OutpostsGroup.Visible;
    }

    #endregion

    #region Events

    /// <summary>
    /// Each of these change handlers only flags the panel Dirty and leaves the redraw to Refresh.
    /// </summary>
    private void StarSystemNode_Refreshed(object sender)
    {
        this.Dirty = true;
    }

    private void ColonizedStarSystem_Refreshed(object sender)
    {
        this.Dirty = true;
    }

    private void ColonizedStarSystem_OnRebellionValueChanged(object sender)
    {
        this.Dirty = true;
    }

    private void ColonizedStarSystem_PopulationsSpawnPointChanged()
    {
        this.Dirty = true;
    }

    /// <summary>
    /// In god mode, reads the base happiness value and posts an order setting it 20 higher, or 20
    /// lower while left Control is held; for example 50 becomes 70, or 30.
    /// </summary>
    private void OnHappinessGroupCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            float baseHappiness = this.ColonizedStarSystem.SimulationObject.GetPropertyBaseValue(SimulationProperties.StarSystem.Happiness);
            int direction = Input.GetKey(KeyCode.LeftControl) ? -1 : 1;
            baseHappiness += 20 * direction;
            var order = new OrderSetSimulationProperty();
            order.Add(this.ColonizedStarSystem.GUID, SimulationProperties.StarSystem.Happiness, baseHappiness);
            Gui.GetActivePlayerController().PostOrder(order);
        }
    }

    /// <summary>
    /// In god mode, first posts a transfer of 1000 SystemMigrationGrowth to this system. It then
    /// picks a population, excluding those GetUnmigrablePopulations returns, and sends one unit of
    /// it by automated ship to the migration destination. If no population qualifies, it returns
    /// after the growth transfer alone.
    /// </summary>
    private void OnEmigrationGroupCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            // +growth reserve
            var transferGrowthOrder = new OrderTransferResource(this.ColonizedStarSystem.Empire.Index, this.ColonizedStarSystem.GUID, DepartmentOfTheTreasury.Resources.SystemMigrationGrowth, 1000);
            Gui.GetActivePlayerController().PostOrder(transferGrowthOrder);

            // -pop
            Population majorPopBestSuited = DepartmentOfTheInterior.GetPopulationWithHighestScoreOrHighestCount<Population>(ColonizedStarSystem, ColonizedStarSystem.GetUnmigrablePopulations(false));
            if (majorPopBestSuited == null)
                return;
            // One unit of the chosen population's affinity is carried.
            var transitingPopulation = new TransitingPopulation[] { new TransitingPopulation(majorPopBestSuited.Affinity, 1, false) };
            // The order is issued with the destination system's empire index, with this system as
            // source and the destination as target.
            var sendPopulationOrder = new OrderSendAutomatedShip(ColonizedStarSystem.MigrationDestinationSystem.Empire.Index, ColonizedStarSystem.GUID, ColonizedStarSystem.MigrationDestinationSystem.GUID, 
                                                    transitingPopulation, OrderSendAutomatedShip.AutomatedShipCostType.SystemMigrationGrowthAndPopulation);
            Gui.GetActivePlayerController().PostOrder(sendPopulationOrder);
        }
    }
    #endregion
}
