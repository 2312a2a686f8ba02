/*
 * Shows one colonized star system in a side panel: banner and level, status icons, security and
 * upkeep, military status and ownership, the attached mothership, wrecked motherships, the
 * supervisor policy and temporary effects. Bind attaches a node and a system through property
 * setters that drop the old event subscriptions before adding new ones. The handlers for those
 * events only set Dirty, and the base panel later calls Refresh, which rebuilds every section from
 * the current model. The callbacks change nothing directly; they post orders through a player
 * controller, and a finished rename order marks the panel dirty again. Showing and hiding add and
 * remove tutorial keys and attach and detach the end-turn service.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using UnityEngine;
using Cyrotor.Unity.Simulation.Advanced;

public class ColonyInfoSidePanel : SidePanel
{
    /// <summary>
    /// Longest name accepted by both rename prompts, the one for the star system and the one for
    /// the mothership.
    /// </summary>
    public const int MaxChars = 15;

    /// <summary>
    /// Each of these keys is used three ways in RefreshMilitaryStatusAndOwnership: as the GUI
    /// element that gives the status title, as the source of the icon, and inside the tutorial key
    /// for that status.
    /// </summary>
    public static readonly StaticString InvadedStarSystem = new StaticString("InvadedStarSystem");
    public static readonly StaticString ConvertedStarSystem = new StaticString("ConvertedStarSystem");
    public static readonly StaticString BesiegedStarSystem = new StaticString("BesiegedStarSystem");
    public static readonly StaticString BlockadedStarSystem = new StaticString("BlockadedStarSystem");
    /// <summary>
    /// Status shown when the system's node is locked. It is checked before every other military
    /// status, so it always wins over them.
    /// </summary>
    public static readonly StaticString TimeBubbleFreezeTime = new StaticString("TimeBubbleFreezeTime");

    public AgeTransform SystemBanner;
    public AgePrimitiveImage SystemBannerImage;
    public AgeTransform LevelGroup;
    public AgePrimitiveLabel LevelLabel;
    public AgeTransform CitadelGroup;
    public AgeTransform SystemTitleGroup;
    public AgeTransform InfoIconsTable;
    public AgePrimitiveImage HomeSystemImage;
    public AgePrimitiveImage TradeInfrastructuremage;
    public AgePrimitiveImage InvisibilityImage; 
    public AgeControlButton RenameButton;

    public AgePrimitiveLabel SystemTitleLabel;
    public AgeTransform MothershipGroup;
    public AgePrimitiveLabel MothershipNameLabel;
    public AgeControlButton DetachButton;

    public AgeTransform SecurityAndUpkeepGroup;
    public AgeTooltip SecurityAndTroopsTooltip;
    public AgeTransform SystemUpkeepGroup;
    public AgeControlToggle DecolonizeGhostToggle;
    public AgePrimitiveLabel SecurityValue;
    public AgeTransform CitadelManpowerGroup;
    public AgePrimitiveLabel CitadelManpowerValue;
    public AgePrimitiveLabel UpkeepLabel;

    public AgeTransform MilitaryStatusAndOwnershipGroup;

    public AgeTransform SystemMilitaryStatusGroup;
    public AgePrimitiveLabel SystemMilitaryStatusLabel;
    public AgePrimitiveImage SystemMilitaryStatusIcon;

    public AgeTransform OwnershipGroup;
    public AgeTooltip OwnershipTooltip;
    public AgePrimitiveLabel OwnershipLabel;

    public FidsiEnumerator FidsiEnumerator;

    public ResourcesPanel ResourcesBanner;


    public AgeTransform SpecialFeaturesTable;

    public AgeTransform MothershipsGroup;
    public AgePrimitiveLabel MothershipsLabel;
    public AgeTooltip MothershipsTooltip;

    public AgeTransform PolicyGroup;
    public AgeControlDropList PolicyDroplist;


    public AgeTransform TemporaryEffectsLineTable;
    public UnityEngine.Transform TemporaryEffectLinePrefab;


    public AgeTransform TemporaryEffectsSimpleItemTable;
    public UnityEngine.Transform TemporaryEffectSimpleItemPrefab;

    /// <summary>
    /// Not filled in place. RefreshTemporaryEffects replaces it with the list returned by the
    /// development department.
    /// </summary>
    private List<TemporaryEffect> temporaryEffects = new List<TemporaryEffect>();

    /// <summary>
    /// The next three lists run in parallel: entry i of each one describes drop-list entry i. Entry
    /// 0 is always the "none" supervisor with an empty name. OnEntrySelectedCb and RefreshPolicy
    /// depend on these indices matching the drop list.
    /// </summary>
    private List<StaticString> itemNames = new List<StaticString>();
    private List<Texture2D> itemIcons = new List<Texture2D>();
    private List<string> itemDescriptions = new List<string>();
    /// <summary>
    /// Reused by CanRenameSystem, which clears it on every call. Refresh then passes it on to build
    /// the rename tooltip.
    /// </summary>
    private List<FailureInfo> failureInfos = new List<FailureInfo>();

    private StarSystemNode privateStarSystemNode;
    private ColonizedStarSystem privateColonizedStarSystem;
    private DepartmentOfCommerce departmentOfCommerce;
    private ExploitedStarSystem privateExploitedStarSystem;
    private DepartmentOfDevelopment departmentOfDevelopment;
    /// <summary>
    /// Set when the panel is shown and removed when it finishes hiding. It holds the state the
    /// system had at that moment.
    /// </summary>
    private string systemStateTutorialKey;
    /// <summary>
    /// Holds the tutorial key for the military status that is registered right now. It is null when
    /// no status is shown.
    /// </summary>
    private string militaryStatusTutorialKey;

    private IEndTurnService privateEndTurnService;

    /// <summary>
    /// Found in Load. It stays null if the entity-action database has no entry under that name or
    /// the entry is of another type, and then the citadel group stays hidden.
    /// </summary>
    private SpecializeJuggernautShipActionDefinition citadelJuggernautSpecializationDefinition;

    /// <summary>
    /// The setter moves the Refreshed subscription from the old node to the new one, so only the
    /// bound node can mark the panel dirty.
    /// </summary>
    public StarSystemNode StarSystemNode
    {
        get
        {
            return this.privateStarSystemNode;
        }
        private set
        {
            if (this.privateStarSystemNode != null)
            {
                this.privateStarSystemNode.Refreshed -= this.StarSystemNode_Refreshed;
            }

            this.privateStarSystemNode = value;

            if (this.privateStarSystemNode != null)
            {
                this.privateStarSystemNode.Refreshed += this.StarSystemNode_Refreshed;
            }
        }
    }

    public ColonizedStarSystem ColonizedStarSystem
    {
        get
        {
            return this.privateColonizedStarSystem;
        }
        // Before switching, this removes every handler from the old system. It looks up the old
        // system's construction queue and hangar again by its empire and GUID, because those
        // objects are not stored here.
        private set
        {
            if (this.privateColonizedStarSystem != null)
            {
                // Cleared here and set again only in the subscribe branch below. Assigning null
                // therefore leaves it null.
                this.departmentOfCommerce = null;
                DepartmentOfIndustry agency = this.privateColonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
                if (agency != null)
                {
                    ConstructionQueue constructionQueue = agency.GetConstructionQueue(this.privateColonizedStarSystem);
                    if (constructionQueue != null)
                    {
                        constructionQueue.CollectionChanged -= this.Queue_CollectionChanged;
                    }
                }
                this.privateColonizedStarSystem.Refreshed -= this.ColonizedStarSystem_Refreshed;
                this.privateColonizedStarSystem.RecipeImprovementCollectionChange -= new CollectionChangeEventHandler(this.ColonizedStarSystem_OnLevelUp);
                DepartmentOfDefense departmentOfDefense = this.privateColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
                if (departmentOfDefense != null)
                {
                    Hangar hangar;
                    if (departmentOfDefense.HangarsByGameEntityGUID.TryGetValue(this.privateColonizedStarSystem.GUID, out hangar))
                    {
                        hangar.CompositionChanged -= this.Garrison_CompositionChanged;
                        hangar.Refreshed -= this.Garrison_Refreshed;
                        hangar.DescriptorCollectionChanged -= this.Garrison_DescriptorCollectionChanged;
                    }
                }

                if (this.departmentOfDevelopment != null)
                {
                    this.departmentOfDevelopment.OnTemporaryEffectCollectionChanged -= DepartmentOfDevelopment_OnTemporaryEffectCollectionChanged;
                    this.departmentOfDevelopment = null;
                }
            }

            // From here on the new value is stored. Every subscription below matches one removed
            // in the branch above.
            this.privateColonizedStarSystem = value;

            if (this.privateColonizedStarSystem != null)
            {
                this.privateColonizedStarSystem.Refreshed += this.ColonizedStarSystem_Refreshed;
                this.privateColonizedStarSystem.RecipeImprovementCollectionChange += new CollectionChangeEventHandler(this.ColonizedStarSystem_OnLevelUp);

                DepartmentOfIndustry agency = this.privateColonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
                if (agency != null)
                {
                    ConstructionQueue constructionQueue = agency.GetConstructionQueue(this.privateColonizedStarSystem);
                    if (constructionQueue != null)
                    {
                        constructionQueue.CollectionChanged += this.Queue_CollectionChanged;
                    }
                }
                // Refresh reads this without a null check to find trading-company headquarters and
                // subsidiaries at the node.
                this.departmentOfCommerce = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfCommerce>();

                DepartmentOfDefense departmentOfDefense = this.privateColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
                if (departmentOfDefense != null)
                {
                    Hangar hangar;
                    if (departmentOfDefense.HangarsByGameEntityGUID.TryGetValue(this.privateColonizedStarSystem.GUID, out hangar))
                    {
                        hangar.CompositionChanged += this.Garrison_CompositionChanged;
                        hangar.Refreshed += this.Garrison_Refreshed;
                        hangar.DescriptorCollectionChanged += this.Garrison_DescriptorCollectionChanged;
                    }
                }

                // Kept in a field because RefreshTemporaryEffects asks it for the visible effects
                // on the system.
                this.departmentOfDevelopment = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDevelopment>();
                if (departmentOfDevelopment != null)
                {
                    this.departmentOfDevelopment.OnTemporaryEffectCollectionChanged += DepartmentOfDevelopment_OnTemporaryEffectCollectionChanged;
                }
            }
        }
    }

    /// <summary>
    /// These three wrappers are made in Bind and set to null in Unbind. RefreshSecurityAndUpkeep
    /// reads the stock and maximum values from them and uses them as tooltip targets.
    /// </summary>
    public GuiColonizedStarSystem GuiColonizedStarSystem { get; set; }

    public GuiSystemDefense GuiSystemDefense { get; set; }

    public GuiSystemDefense GuiCitadelDefense { get; set; }

    /// <summary>
    /// After Bind this is the same object as ColonizedStarSystem, cast down. Its Refreshed event
    /// therefore reaches ColonizedStarSystem_Refreshed through two subscriptions. That handler only
    /// sets Dirty, so two calls have the same effect as one.
    /// </summary>
    public ExploitedStarSystem ExploitedStarSystem
    {
        get
        {
            return this.privateExploitedStarSystem;
        }
        private set
        {
            if (this.privateExploitedStarSystem != null)
            {
                this.privateExploitedStarSystem.Refreshed -= this.ColonizedStarSystem_Refreshed;
            }

            this.privateExploitedStarSystem = value;

            if (this.privateExploitedStarSystem != null)
            {
                this.privateExploitedStarSystem.Refreshed += this.ColonizedStarSystem_Refreshed;
            }
        }
    }

    /// <summary>
    /// Set in OnBeginShow and set to null in OnEndHide. Turn-state changes can mark the panel dirty
    /// only while it is shown.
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
                this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
            }

            this.privateEndTurnService = value;

            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
            }
        }
    }

    /// <summary>
    /// Joins names with commas and puts a localized separator before the last one. [A] gives "A".
    /// [A, B] gives "A" + separator + "B", because the comma loop runs from index 1 up to Count - 2
    /// and so does nothing. [A, B, C] gives "A, B" + separator + "C". An empty list gives an empty
    /// string.
    /// </summary>
    public static string FormatSystemList(List<ColonizedStarSystem> systems)
    {
        if (systems.Count == 0)
        {
            return string.Empty;
        }

        string systemList = systems[0].LocalizedName;
        if (systems.Count > 1)
        {
            for (int i = 1; i < systems.Count - 1; i++)
            {
                systemList += ", " + systems[i].LocalizedName;
            }
            systemList += Gui.Localize("%StarSystemSideSystemListLastFormat") + systems[systems.Count - 1].LocalizedName;
        }

        return systemList;
    }

    /// <summary>
    /// The node must not be null. The system is read at once for its empire to bind the resources
    /// banner. The order matters: the setters subscribe first, then the wrappers are built from the
    /// system just stored.
    /// </summary>
    public virtual void Bind(StarSystemNode starSystemNode, ColonizedStarSystem colonizedStarSystem)
    {
        Gui.AssertNotNull(starSystemNode);
        this.StarSystemNode = starSystemNode;
        this.ColonizedStarSystem = colonizedStarSystem;
        this.GuiColonizedStarSystem = new GuiColonizedStarSystem(this.ColonizedStarSystem);
        this.GuiSystemDefense = new GuiSystemDefense(this.ColonizedStarSystem, "SystemDefense");
        this.GuiCitadelDefense = new GuiSystemDefense(this.ColonizedStarSystem, "CitadelDefense");
        // This is null unless the system really is an ExploitedStarSystem. That choice decides
        // between the mothership banner and the state banner, and whether the mothership group can
        // show.
        this.ExploitedStarSystem = this.ColonizedStarSystem as ExploitedStarSystem;

        this.ResourcesBanner.Bind(this.ColonizedStarSystem, this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfTheTreasury>());

        this.FidsiEnumerator.LoadStarSystem(this.AgeTransform, AgeTooltipAnchorMode.BottomCenter);

        // Cleared first, so binding again does not add duplicate drop-list entries after the old
        // ones.
        this.itemNames.Clear();
        this.itemIcons.Clear();
        this.itemDescriptions.Clear();

        // None.
        GuiElement noSystemSupervisorGuiElement = Gui.GetGuiElement("SystemSupervisorNone");
        // Entry 0 always stands for "no supervisor". RefreshPolicy falls back to it, and choosing
        // it posts an empty supervisor name.
        this.itemNames.Add(StaticString.Empty);
        this.itemIcons.Add(Gui.GetTexture(noSystemSupervisorGuiElement, Gui.ImageSize.Small, null));
        this.itemDescriptions.Add(noSystemSupervisorGuiElement.Description);

        // Fill itemNames for droplist.
        var systemSupervisors = Databases.GetDatabase<SystemSupervisorDefinition>();
        // Only definitions that the system's empire meets the prerequisites for, and that have a
        // GUI element, become entries. So a drop-list index is not an index into the database.
        foreach (SystemSupervisorDefinition systemSupervisorDefinition in systemSupervisors.GetValues())
        {
            if (!PrerequisiteHelper.CheckPrerequisites(this.ColonizedStarSystem.Empire, systemSupervisorDefinition))
            {
                continue;
            }

            GuiElement guiElement = Gui.GetGuiElement(systemSupervisorDefinition.Name);
            if (guiElement != null)
            {
                this.itemNames.Add(systemSupervisorDefinition.Name);
                this.itemIcons.Add(Gui.GetTexture(guiElement, Gui.ImageSize.Small, null));
                this.itemDescriptions.Add(guiElement.Description);
            }
        }

        // The drop list gets only icons and tooltips. The matching names stay in itemNames so a
        // selected index can be turned back into a supervisor name.
        this.PolicyDroplist.SetIcons(this.itemIcons);
        this.PolicyDroplist.SetTooltips(this.itemDescriptions);

        // Interactive content is enabled only when the system belongs to the player's empire, or
        // when none is given. Other empires' systems are shown but cannot be used.
        this.ContentGroup.Enable = (colonizedStarSystem == null || colonizedStarSystem.Empire == Gui.PlayerEmpire);
    }

    public virtual void Unbind()
    {
        // Resets the mothership tooltip to an empty ShipDesign tooltip with no target, so it does
        // not keep the GuiShip that RefreshExploited gave it.
        AgeTooltip ageTooltip = this.MothershipNameLabel.AgeTransform.AgeTooltip;
        if (ageTooltip != null)
        {
            ageTooltip.Class = "ShipDesign";
            ageTooltip.Content = string.Empty;
            ageTooltip.Target = null;
        }

        this.ResourcesBanner.Unbind();
        // Each assignment of null runs the matching setter, which removes that object's event
        // handlers before the reference is dropped.
        this.ExploitedStarSystem = null;
        this.GuiSystemDefense = null;
        this.GuiCitadelDefense = null;
        this.GuiColonizedStarSystem = null;
        this.ColonizedStarSystem = null;
        this.StarSystemNode = null;
        this.FidsiEnumerator.ReleaseTooltips();
        this.itemNames.Clear();
        this.itemIcons.Clear();
        this.itemDescriptions.Clear();
    }

    /// <summary>
    /// Runs once per load, apart from binding. The resources-banner subscription made here lasts
    /// until Unload, whatever system is bound.
    /// </summary>
    public override void Load()
    {
        base.Load();
        this.ContentGroup.StrictVisibility = true;
        this.ResourcesBanner.Refreshed += this.ResourcesBanner_Refresh;

        var entityActionDefinitions = Databases.GetDatabase<EntityActionDefinition>();
        EntityActionDefinition entityActionDefinition = null;
        // A missing entry is allowed. citadelJuggernautSpecializationDefinition then stays null
        // and the citadel group is never shown.
        if (entityActionDefinitions.TryGetValue(StarSystemLabel.JuggernautCitadelSpecializationName, out entityActionDefinition))
        {
            this.citadelJuggernautSpecializationDefinition = entityActionDefinition as SpecializeJuggernautShipActionDefinition;
        }
    }

    public override void Unload()
    {
        this.ResourcesBanner.Refreshed -= this.ResourcesBanner_Refresh;
        this.citadelJuggernautSpecializationDefinition = null;
        this.MothershipsTooltip.ReleaseData();
        base.Unload();
    }

    /// <summary>
    /// Takes the end-turn service so that changes in turn state mark the panel dirty while it is
    /// visible.
    /// </summary>
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.EndTurnService = Services.GetService<IEndTurnService>();
        this.ResourcesBanner.Show();

        // The tutorial key is built from the panel type and the system state, for example the type
        // name, "_", then "Colony". It is added only if none is already registered, so it depends
        // on a system having been bound before showing.
        if (string.IsNullOrEmpty(this.systemStateTutorialKey))
        {
            ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(service);

            this.systemStateTutorialKey = string.Format("{0}_{1}", this.GetType(), this.ColonizedStarSystem.State);
            service.AddKey(this.systemStateTutorialKey);
        }
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
    }

    /// <summary>
    /// Undoes what showing and refreshing registered: the banner, both tutorial keys, and the
    /// end-turn subscription. It does this before the base hide finishes.
    /// </summary>
    protected override void OnEndHide()
    {
        this.ResourcesBanner.Hide();

        if (!string.IsNullOrEmpty(this.systemStateTutorialKey))
        {
            ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(service);

            service.RemoveKey(this.systemStateTutorialKey);
            this.systemStateTutorialKey = null;
        }

        if (!string.IsNullOrEmpty(this.militaryStatusTutorialKey))
        {
            ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(service);

            service.RemoveKey(this.militaryStatusTutorialKey);
            this.militaryStatusTutorialKey = null;
        }

        this.EndTurnService = null;
        base.OnEndHide();
    }

    /// <summary>
    /// Rebuilds every section from the bound objects. It leaves early, with a warning, if either
    /// the node or the system is missing, because each step after that reads both.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();

        if (this.StarSystemNode == null)
        {
            Gui.LogWarning("Trying to refresh StarSystemInfoSidePanel without any StarSystemNode");
            return;
        }

        if (this.ColonizedStarSystem == null)
        {
            Gui.LogWarning("Trying to refresh StarSystemInfoSidePanel without any ColonizedStarSystem");
            return;
        }

        // Ghost systems hide the level display, but the level is still used below to choose the
        // banner.
        this.LevelGroup.Visible = this.ColonizedStarSystem.State != StarSystemState.Ghost;
        int level = this.ColonizedStarSystem.Level;

        GuiElement bannerGuiElement;
        if (this.ExploitedStarSystem == null)
        {
            // The element name is the state plus the level. A Colony at level 3 looks up
            // "ColonyLevel3". An exploited system uses the skinned "MothershipLevel3" element
            // instead.
            bannerGuiElement = Gui.GetGuiElement(this.ColonizedStarSystem.State.ToString() + "Level" + level);
        }
        else
        {
            bannerGuiElement = Gui.GetSkinGuiElement(Gui.GetGuiElement("MothershipLevel" + level));
        }
        this.SystemBannerImage.Image = Gui.GetTexture(bannerGuiElement, Gui.ImageSize.Large, null);
        this.LevelLabel.Text = level.ToString();
        this.SystemBanner.AgeTooltip.Content = bannerGuiElement.Description;

        // Both must be present. The tooltip wrapper needs the citadel and the specialization
        // definition loaded in Load.
        this.CitadelGroup.Visible = (this.ColonizedStarSystem.Citadel != null && this.citadelJuggernautSpecializationDefinition != null);
        if (this.CitadelGroup.Visible)
        {
            // A new wrapper is built on every refresh, so the tooltip always reflects the
            // citadel's current specialization.
            GuiJuggernautSpecialization guiJuggernautShipSpecialization = new GuiJuggernautSpecialization(this.citadelJuggernautSpecializationDefinition, this.ColonizedStarSystem.Citadel);
            this.CitadelGroup.AgeTooltip.Class = guiJuggernautShipSpecialization.TooltipClassActive;
            this.CitadelGroup.AgeTooltip.Target = guiJuggernautShipSpecialization;
            this.CitadelGroup.AgeTooltip.Context = this.ColonizedStarSystem;
        }

        this.HomeSystemImage.Visible = this.ColonizedStarSystem.IsMajorHomeSystem;
        if (this.HomeSystemImage.Visible)
        {
            this.HomeSystemImage.TintColor = this.ColonizedStarSystem.Empire.Color;
        }

        // Hidden by default. A headquarters at the node is checked first and wins; a subsidiary is
        // looked up only when there is no headquarters.
        this.TradeInfrastructuremage.Visible = false;
        TradingCompany tradingCompany = this.departmentOfCommerce.GetTradingCompanyAtNodePosition(this.StarSystemNode.NodePosition);
        if (tradingCompany != null)
        {
            this.TradeInfrastructuremage.Visible = true;
            this.TradeInfrastructuremage.AgeTransform.AgeTooltip.Content = Gui.Localize("%StarSystemSideHeadquarterDescription",
                                                                                         Gui.Localize(tradingCompany.LocalizedName));
            this.TradeInfrastructuremage.Image = Gui.GetTexture("TradingCompanyHeadquarter", Gui.ImageSize.Small, null);
        }
        else
        {
            TradingCompanyStructure tradingCompanySubsidiary = this.departmentOfCommerce.GetTradingCompanySubsidiaryAtNodePosition(this.StarSystemNode.NodePosition);
            if (tradingCompanySubsidiary != null)
            {
                this.TradeInfrastructuremage.Visible = true;
                this.TradeInfrastructuremage.AgeTransform.AgeTooltip.Content = Gui.Localize("%StarSystemSideSubsidiaryDescription");
                this.TradeInfrastructuremage.Image = Gui.GetTexture("TradingCompanySubsidiary", Gui.ImageSize.Small, null);
            }
        }

        // Shown only when the system has anti-vision strength above zero. The tooltip then names
        // every other major empire whose visibility of the system has reached at least Known.
        this.InvisibilityImage.Visible = this.ColonizedStarSystem.AntiVisionStrength > 0;
        if (this.InvisibilityImage.Visible)
        {
            var detectedInvisibilityEmpirenames = new List<string>();
            foreach (MajorEmpire majorEmpire in Gui.Game.EnumerableMajorEmpires)
            {
                // The owner is skipped, so only rival empires that have uncovered the system are
                // listed.
                if (majorEmpire != this.ColonizedStarSystem.Empire && this.ColonizedStarSystem.Visibility[majorEmpire] >= EntityVisibility.Layer.Known)
                {
                    var guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(majorEmpire);
                    detectedInvisibilityEmpirenames.Add(guiEmpire.GetLeaderName(this.ColonizedStarSystem.Empire,
                                                                        false,
                                                                        true,
                                                                        true,
                                                                        false,
                                                                        "%EmpireYouTitle"));
                }
            }

            if (detectedInvisibilityEmpirenames.Count > 0)
            {
                // The localization key depends on whether the system is a ghost, for example
                // "%GhostSideInvisibilityDetectedDescription". Leader names are joined with a
                // newline and a dash between them: two leaders A and B give "A\n- B".
                this.InvisibilityImage.AgeTransform.AgeTooltip.Content = Gui.Localize(string.Format("%{0}SideInvisibilityDetectedDescription", (this.ColonizedStarSystem.State == StarSystemState.Ghost ? "Ghost" : "StarSystem")),
                                                                                      Gui.HighlightText(this.ColonizedStarSystem.AntiVisionStrength.ToString()),
                                                                                      string.Join("\n- ", detectedInvisibilityEmpirenames.ToArray()));
            }
            else
            {
                this.InvisibilityImage.AgeTransform.AgeTooltip.Content = Gui.Localize(string.Format("%{0}SideInvisibilityUndetectedDescription", (this.ColonizedStarSystem.State == StarSystemState.Ghost ? "Ghost" : "StarSystem")),
                                                                                      Gui.HighlightText(this.ColonizedStarSystem.AntiVisionStrength.ToString()));
            }
        }

        // Lays out the table again after the home, trade and invisibility icons have had their
        // visibility changed, so the row matches the icons now shown.
        this.InfoIconsTable.ArrangeChildren(false);

        this.SystemTitleLabel.Text = this.StarSystemNode.LocalizedName;
        this.SystemTitleGroup.ArrangeChildren(false);

        // The sections are refreshed in this order. Each one sets its own group's visibility from
        // the system's state.
        this.RefreshExploited();
        this.RefreshSecurityAndUpkeep();
        this.RefreshMilitaryStatusAndOwnership();

        this.FidsiEnumerator.Refresh(this.ColonizedStarSystem.SimulationObject);

        // CanRenameSystem fills failureInfos and must run before the tooltip line that formats
        // those same entries.
        this.RenameButton.AgeTransform.Enable = this.CanRenameSystem(failureInfos);
        this.RenameButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos("%StarSystemSideRenameDescription", failureInfos, Gui.Rounding.None);

        this.RefreshSpecialFeatures();
        this.RefreshPolicy();
        this.RefreshTemporaryEffects();

        // Forces the resources banner to refresh now instead of waiting for its own dirty cycle.
        this.ResourcesBanner.RefreshNow();
    }

    /// <summary>
    /// The checks run in a fixed order and stop at the first failure, so only one reason is ever
    /// reported. A rival's ghost system reports CannotRenameGhostSystem, not
    /// CannotRenameEnemySystem. Only the player's own colony, on a non-special node, while the
    /// client state is ready, returns true.
    /// </summary>
    private bool CanRenameSystem(List<FailureInfo> failureInfos)
    {
        failureInfos.Clear();

        if (this.ColonizedStarSystem.State == StarSystemState.Ghost)
        {
            failureInfos.Add(new FailureInfo(FailureFlags.CannotRenameGhostSystem));
            return false;
        }

        if (this.ColonizedStarSystem.IsHiddenSystem)
        {
            failureInfos.Add(new FailureInfo(FailureFlags.CannotRenameHiddenSystem));
            return false;
        }

        if (this.StarSystemNode is SpecialNode)
        {
            failureInfos.Add(new FailureInfo(FailureFlags.CannotRenameSpecialNode));
            return false;
        }

        if (this.ColonizedStarSystem.Empire != Gui.PlayerEmpire)
        {
            failureInfos.Add(new FailureInfo(FailureFlags.CannotRenameEnemySystem));
            return false;
        }

        if (this.ColonizedStarSystem.State != StarSystemState.Colony)
        {
            failureInfos.Add(new FailureInfo(FailureFlags.StarSystemStateIsntColony));
            return false;
        }

        if (!Gui.GuiGameWindowService.IsCurrentClientStateReady())
        {
            failureInfos.Add(new FailureInfo(FailureFlags.NotReady));
            return false;
        }

        return true;
    }

    private void RefreshSecurityAndUpkeep()
    {
        // Security shows for colonies and ghosts, upkeep only for colonies, and the decolonize
        // toggle only for ghosts.
        this.SecurityAndUpkeepGroup.Visible = (this.ColonizedStarSystem.State == StarSystemState.Colony)
                                              || (this.ColonizedStarSystem.State == StarSystemState.Ghost);
        this.SystemUpkeepGroup.Visible = (this.ColonizedStarSystem.State == StarSystemState.Colony);

        this.DecolonizeGhostToggle.Visible = this.ColonizedStarSystem.State == StarSystemState.Ghost;

        DepartmentOfLabour agency = (DepartmentOfLabour)this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfLabour>();
        Gui.AssertNotNull(agency);

        // The toggle is on while a DecolonizeGhostAction is pending for this system. Its enabled
        // state and tooltip come from whether that action can be run now. All of this is worked
        // out even when the toggle is hidden.
        EntityAction entityAction = agency.GetEntityActionByEntityAndType<DecolonizeGhostAction>(this.ColonizedStarSystem);
        this.DecolonizeGhostToggle.State = (entityAction != null);

        EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(DecolonizeGhostAction.ActionDefinitionReference);
        Gui.AssertNotNull(entityActionDefinition);

        var failureInfos = new List<FailureInfo>();
        this.DecolonizeGhostToggle.Enable = entityActionDefinition.CanBeExecuted(this.ColonizedStarSystem, failureInfos, null);
        string descriptionText = Gui.Localize("%DecolonizeGhostActionDescription");
        // The localized description is combined with any failure reasons gathered by
        // CanBeExecuted, so a disabled toggle explains why it is disabled.
        this.DecolonizeGhostToggle.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(descriptionText, failureInfos, Gui.Rounding.None);

        if (this.SecurityAndUpkeepGroup.Visible)
        {
            // Shown as stock over maximum, for example "12/20". Each side is formatted by
            // Gui.FormatAmount.
            this.SecurityValue.Text = string.Format("{0}/{1}",
                                                    Gui.FormatAmount(this.GuiColonizedStarSystem.DefenseStock, true, true, false),
                                                    Gui.FormatAmount(this.GuiColonizedStarSystem.DefenseMax, true, true, false));
            // The tooltip is aimed at the system-defense wrapper, with the simulation object as
            // context, so it can break down the defense values.
            this.SecurityAndTroopsTooltip.Content = this.GuiSystemDefense.Name;
            this.SecurityAndTroopsTooltip.Class = this.GuiSystemDefense.TooltipClass;
            this.SecurityAndTroopsTooltip.Target = this.GuiSystemDefense;
            this.SecurityAndTroopsTooltip.Context = this.ColonizedStarSystem.SimulationObject;

            // Citadel manpower appears only when the system has a citadel. Its tooltip uses the
            // citadel-defense wrapper with the citadel as context.
            this.CitadelManpowerGroup.Visible = this.ColonizedStarSystem.Citadel != null;
            if (this.CitadelManpowerGroup.Visible)
            {
                this.CitadelManpowerValue.Text = string.Format("{0}/{1}",
                                                               Gui.FormatAmount(this.GuiColonizedStarSystem.CitadelDefenseStock, true, true, false),
                                                               Gui.FormatAmount(this.GuiColonizedStarSystem.CitadelDefenseMax, true, true, false));
                this.CitadelManpowerGroup.AgeTooltip.Content = this.GuiCitadelDefense.Name;
                this.CitadelManpowerGroup.AgeTooltip.Class = this.GuiCitadelDefense.TooltipClass;
                this.CitadelManpowerGroup.AgeTooltip.Target = this.GuiCitadelDefense;
                this.CitadelManpowerGroup.AgeTooltip.Context = this.ColonizedStarSystem.Citadel;
            }

            float moneyUpkeep = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemMoneyUpkeep);
            // The "[upkeepColored]" prefix is a markup tag placed in front of the number.
            this.UpkeepLabel.Text = "[upkeepColored]" + moneyUpkeep.ToString(0, false, false);
        }

    }

    /// <summary>
    /// Chooses at most one military status, in priority order: frozen by a time bubble, invaded,
    /// converted, besieged, blockaded. Conversion counts only when the owning empire has no ghost
    /// systems. It then keeps the registered tutorial key in step and shows ownership when the
    /// system is not fully owned.
    /// </summary>
    private void RefreshMilitaryStatusAndOwnership()
    {
        string tutorialKey = null;

        if (this.ColonizedStarSystem.Node.IsLocked)
        {
            this.SystemMilitaryStatusGroup.Visible = true;
            this.SystemMilitaryStatusLabel.Text = Gui.GetTitle(TimeBubbleFreezeTime);
            this.SystemMilitaryStatusIcon.Image = Gui.GetTexture(TimeBubbleFreezeTime, Gui.ImageSize.Small, null);
            this.SystemMilitaryStatusGroup.AgeTooltip.Target = new GuiDescriptorEffect(TimeBubbleFreezeTime, StarSystemLabel.FrozenColonizedStarSystem, "ClassStarSystem");
            tutorialKey = string.Format("StarSystemManagementStatus_{0}", TimeBubbleFreezeTime);
        }
        else if (this.ColonizedStarSystem.IsBeingInvaded)
        {
            this.SystemMilitaryStatusGroup.Visible = true;
            this.SystemMilitaryStatusLabel.Text = Gui.GetTitle(ColonyInfoSidePanel.InvadedStarSystem);
            this.SystemMilitaryStatusIcon.Image = Gui.GetTexture(ColonyInfoSidePanel.InvadedStarSystem, Gui.ImageSize.Small, null);
            this.SystemMilitaryStatusGroup.AgeTooltip.Target = new GuiDescriptorEffect(ColonyInfoSidePanel.InvadedStarSystem, StarSystemLabel.GroundBattleInProgressTag, "ClassStarSystem");
            tutorialKey = string.Format("StarSystemManagementStatus_{0}", ColonyInfoSidePanel.InvadedStarSystem);
        }
        else if ((this.ColonizedStarSystem.IsBeingConverted) && (!this.ColonizedStarSystem.Empire.HasGhostSystems))
        {
            this.SystemMilitaryStatusGroup.Visible = true;
            this.SystemMilitaryStatusLabel.Text = Gui.GetTitle(ColonyInfoSidePanel.ConvertedStarSystem);
            this.SystemMilitaryStatusIcon.Image = Gui.GetTexture(ColonyInfoSidePanel.ConvertedStarSystem, Gui.ImageSize.Small, null);
            this.SystemMilitaryStatusGroup.AgeTooltip.Target = new GuiDescriptorEffect(ColonyInfoSidePanel.ConvertedStarSystem, new StaticString(string.Empty), "ClassStarSystem");
            tutorialKey = string.Format("StarSystemManagementStatus_{0}", ColonyInfoSidePanel.ConvertedStarSystem);
        }
        else if (this.ColonizedStarSystem.IsUnderSiege)
        {
            this.SystemMilitaryStatusGroup.Visible = true;
            this.SystemMilitaryStatusLabel.Text = Gui.GetTitle(ColonyInfoSidePanel.BesiegedStarSystem);
            this.SystemMilitaryStatusIcon.Image = Gui.GetTexture(ColonyInfoSidePanel.BesiegedStarSystem, Gui.ImageSize.Small, null);
            this.SystemMilitaryStatusGroup.AgeTooltip.Target = new GuiDescriptorEffect(ColonyInfoSidePanel.BesiegedStarSystem,
                                                                                       SiegeStarSystemActionDefinition.BesiegedSystemTag,
                                                                                       "ClassStarSystem");
            tutorialKey = string.Format("StarSystemManagementStatus_{0}", ColonyInfoSidePanel.BesiegedStarSystem);
        }
        else if (this.ColonizedStarSystem.IsBeingBlockaded)
        {
            this.SystemMilitaryStatusGroup.Visible = true;
            this.SystemMilitaryStatusLabel.Text = Gui.GetTitle(ColonyInfoSidePanel.BlockadedStarSystem);
            this.SystemMilitaryStatusIcon.Image = Gui.GetTexture(ColonyInfoSidePanel.BlockadedStarSystem, Gui.ImageSize.Small, null);
            this.SystemMilitaryStatusGroup.AgeTooltip.Target = new GuiDescriptorEffect(ColonyInfoSidePanel.BlockadedStarSystem,
                                                                                       StarSystemLabel.BlockadedColonizedStarSystem,
                                                                                       "ClassStarSystem");
            tutorialKey = string.Format("StarSystemManagementStatus_{0}", ColonyInfoSidePanel.BlockadedStarSystem);
        }
        else
        {
            this.SystemMilitaryStatusGroup.Visible = false;
        }

        // The tutorial service is touched only when the status changes. The old key is removed
        // before the new one is added. When no status applies, the old key is removed and the
        // field ends up null.
        if (tutorialKey != this.militaryStatusTutorialKey)
        {
            if (!string.IsNullOrEmpty(this.militaryStatusTutorialKey))
            {
                ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
                Gui.AssertNotNull(service);
                service.RemoveKey(this.militaryStatusTutorialKey);
                this.militaryStatusTutorialKey = null;
            }

            this.militaryStatusTutorialKey = tutorialKey;

            if (!string.IsNullOrEmpty(this.militaryStatusTutorialKey))
            {
                ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
                Gui.AssertNotNull(service);
                service.AddKey(this.militaryStatusTutorialKey);
            }
        }

        // Ownership
        if (!this.ColonizedStarSystem.HasFullOwnership())
        {
            float ownership = this.ColonizedStarSystem.GetOwnership();
            GuiStarSystem guiStarSystem = GuiStarSystem.Instantiate(this.StarSystemNode, this.ColonizedStarSystem, false);
            this.OwnershipTooltip.Content = guiStarSystem.Name;
            this.OwnershipTooltip.Target = guiStarSystem;
            this.OwnershipGroup.Visible = true;
            this.OwnershipLabel.Text = ownership.ToString(0, true, false);
        }
        else
        {
            this.OwnershipGroup.Visible = false;
            this.OwnershipTooltip.ReleaseData();
        }

        // The shared parent group shows only if at least one of its two children is visible.
        this.MilitaryStatusAndOwnershipGroup.Visible = (this.SystemMilitaryStatusGroup.Visible || this.OwnershipGroup.Visible);
    }

    /// <summary>
    /// The mothership section appears only for an exploited system that is a colony. The detach
    /// button is enabled when the mothership reports that it can detach, and any failure reasons go
    /// into its tooltip.
    /// </summary>
    private void RefreshExploited()
    {
        this.MothershipGroup.Visible = (this.ColonizedStarSystem.State == StarSystemState.Colony) && (this.ExploitedStarSystem != null);
        if (this.MothershipGroup.Visible)
        {
            GuiShip guiShip = new GuiShip(this.ExploitedStarSystem.Mothership);
            this.MothershipNameLabel.Text = guiShip.Title;
            AgeTooltip ageTooltip = this.MothershipNameLabel.AgeTransform.AgeTooltip;
            if (ageTooltip != null)
            {
                ageTooltip.Class = guiShip.TooltipClass;
                ageTooltip.Target = guiShip;
            }

            var failureInfos = new List<FailureInfo>();
            this.DetachButton.Enable = this.ExploitedStarSystem.Mothership.CanDetach(failureInfos);
            this.DetachButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos("%StarSystemSideDetachMothershipDescription", failureInfos, Gui.Rounding.None);
        }
    }

    /// <summary>
    /// Selects the drop-list entry of the system's current supervisor. If there is no supervisor,
    /// or its name was not added to the list during Bind, entry 0 ("none") is selected. Changes are
    /// allowed only while the client state is ready.
    /// </summary>
    private void RefreshPolicy()
    {
        this.PolicyGroup.Visible = (this.ColonizedStarSystem.State == StarSystemState.Colony);
        if (this.PolicyGroup.Visible)
        {

            if (this.ColonizedStarSystem.Supervisor != null
                && this.itemNames.Contains(this.ColonizedStarSystem.Supervisor.Definition.Name))
            {
                this.PolicyDroplist.SelectedItem = this.itemNames.IndexOf(this.ColonizedStarSystem.Supervisor.Definition.Name);
            }
            else
            {
                this.PolicyDroplist.SelectedItem = 0;
            }
            this.PolicyDroplist.AgeTransform.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
        }
    }

    private void RefreshSpecialFeatures()
    {
        // Outposts never show special features. For other systems the section stays only while a
        // child group is visible.
        this.SpecialFeaturesTable.Visible = !(this.ColonizedStarSystem.State == StarSystemState.Outpost);
        if (this.SpecialFeaturesTable.Visible)
        {
            float wreckedMothershipCount = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.WreckedMothershipCount);
            this.MothershipsGroup.Visible = wreckedMothershipCount > 0;
            if (this.MothershipsGroup.Visible)
            {
                this.MothershipsLabel.Text = wreckedMothershipCount.ToString();

                // The tooltip takes the first wrecked mothership on the node. The assertion
                // requires at least one to exist whenever the count property is above zero.
                Game.Assert(this.ColonizedStarSystem.Node.WreckedMotherships.Count > 0);
                this.MothershipsTooltip.Target = new Cyrotor.Gui.GuiWreckedMothership(WreckedMothershipLabelWindow.ReclaimMothershipActionDefinition,
                                                                          this.ColonizedStarSystem.Node.WreckedMotherships[0].Mothership,
                                                                          Gui.PlayerGuiEmpire);
                this.MothershipsTooltip.Context = ColonizedStarSystem;
            }

            // Check if part of the simulation object is displayed, hide section otherwise.
            if (this.MothershipsGroup.Visible)
            {
                this.SpecialFeaturesTable.ArrangeChildren(false);
            }
            else
            {
                this.SpecialFeaturesTable.Visible = false;
            }
        }
    }

    /// <summary>
    /// Two or fewer effects use the full-line prefab; three or more use the compact item prefab.
    /// Both tables are hidden first, so with no effects neither is shown and the content group is
    /// not laid out again.
    /// </summary>
    private void RefreshTemporaryEffects()
    {
        temporaryEffects.Clear();

        SimulationObject systemSimulationObject = this.ColonizedStarSystem.SimulationObject;

        temporaryEffects = departmentOfDevelopment.GetVisibleTemporaryEffectsOnSimulationObject(systemSimulationObject);

        this.TemporaryEffectsLineTable.Visible = false;
        this.TemporaryEffectsSimpleItemTable.Visible = false;

        if (temporaryEffects.Count > 0)
        {
            if (temporaryEffects.Count <= 2)
            {
                this.TemporaryEffectsLineTable.Visible = true;
                this.TemporaryEffectsLineTable.ReserveChildren(temporaryEffects.Count, this.TemporaryEffectLinePrefab, "TemporaryEffectLine");
                this.TemporaryEffectsLineTable.RefreshChildrenIList(temporaryEffects, RefreshTemporaryEffectItem);
                this.TemporaryEffectsLineTable.ArrangeChildren(false);
            }
            else
            {
                this.TemporaryEffectsSimpleItemTable.Visible = true;
                this.TemporaryEffectsSimpleItemTable.ReserveChildren(temporaryEffects.Count, this.TemporaryEffectSimpleItemPrefab, "TemporaryEffectSimpleItem");
                this.TemporaryEffectsSimpleItemTable.RefreshChildrenIList(temporaryEffects, RefreshTemporaryEffectItem);
                this.TemporaryEffectsSimpleItemTable.ArrangeChildren(false);
            }
            this.ContentGroup.ArrangeChildren(false);
        }
    }

    /// <summary>
    /// Updates only items that carry a TemporaryEffectLine component. For any other item this does
    /// nothing.
    /// </summary>
    private void RefreshTemporaryEffectItem(AgeTransform tableItem, TemporaryEffect temporaryEffect, int index)
    {
        TemporaryEffectLine temporaryEffectLine = tableItem.GetComponent<TemporaryEffectLine>();
        if (temporaryEffectLine != null)
        {
            temporaryEffectLine.Refresh(temporaryEffect, this.ColonizedStarSystem.Empire, base.AgeTransform, AgeTooltipAnchorMode.BottomCenter);
            temporaryEffectLine.AgeTransform.ArrangeChildren(false);
        }
    }

    /// <summary>
    /// Sets the panel height to the content height plus one vertical spacing scaled by the upscale
    /// factor. A content height of 300, spacing of 10 and factor of 2 give 320.
    /// </summary>
    private void ComputeHeight()
    {
        this.ContentGroup.ArrangeChildren(false);
        this.AgeTransform.Height = (this.ContentGroup.Height + this.ContentGroup.VerticalSpacing * AgeUtils.CurrentUpscaleFactor());
    }

    /// <summary>
    /// Works only in god mode. It posts an order to transfer local manpower with the amount 100 for
    /// this system.
    /// </summary>
    private void OnClickManPowerCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            var order = new OrderTransferLocalManpower(ColonizedStarSystem.GUID, 100f);
            ColonizedStarSystem.Empire.PlayerControllers.Client.PostOrder(order);
        }
    }

    /// <summary>
    /// Opens the improvements window for the bound system. The system is assigned before the window
    /// is shown.
    /// </summary>
    private void OnImprovementsCb()
    {
        var improvementsManagementModalWindow = Gui.GuiService.GetWindow<ImprovementsManagementModalWindow>(true);
        improvementsManagementModalWindow.ColonizedStarSystem = this.ColonizedStarSystem;
        Gui.GuiService.ShowWindow(improvementsManagementModalWindow);
    }

    /// <summary>
    /// Turns the selected drop-list index back into a supervisor name through itemNames. Index 0
    /// posts an empty name, which means no supervisor.
    /// </summary>
    private void OnEntrySelectedCb(GameObject obj)
    {
        int selectedIndex = this.PolicyDroplist.SelectedItem;
        StaticString supervisorName = this.itemNames[selectedIndex];
        Order order = new OrderSetSystemSupervisor(Gui.PlayerEmpire.Index, this.ColonizedStarSystem.GUID, supervisorName);
        Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
    }

    /// <summary>
    /// In god mode this posts a state change to Lost. Otherwise it finds the pending
    /// AttachMothershipFleetAction started by the mothership's fleet, moves the view to the system
    /// in galaxy overview, selects the fleet once the view is ready, and cancels that action. It
    /// stops at the first match and does nothing if there is none.
    /// </summary>
    private void OnDetachCb()
    {
        Gui.AssertNotNull(this.ExploitedStarSystem);
        Gui.AssertNotNull(this.ExploitedStarSystem.Mothership);
        Gui.AssertNotNull(this.ExploitedStarSystem.Mothership.Garrison);

        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            Order order = new OrderChangeStarSystemState(this.ExploitedStarSystem.Empire.Index, this.ExploitedStarSystem.GUID, StarSystemState.Lost);
            Gui.GetActivePlayerController().PostOrder(order);
        }
        else
        {
            Fleet fleet = this.ExploitedStarSystem.Mothership.Garrison as Fleet;
            Gui.AssertNotNull(fleet);

            DepartmentOfLabour agency = this.ExploitedStarSystem.Empire.GetAgency<DepartmentOfLabour>();
            for (int i = 0; i < agency.EntityActions.Count; i++)
            {
                EntityAction entityAction = agency.EntityActions[i];
                // Actions with no initiator are skipped before the GUID is read.
                if (entityAction.Initiator == null)
                {
                    continue;
                }

                if ((entityAction.Initiator.GUID == fleet.GUID) && ((entityAction is AttachMothershipFleetAction)))
                {
                    Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.ExploitedStarSystem.Node.GalaxyPosition);

                    var fleetsScreen = Gui.GuiService.GetWindow<FleetsScreen>();
                    Gui.AssertNotNull(fleetsScreen);

                    UnityCoroutine.StartCoroutine(fleetsScreen, fleetsScreen.SelectFleetWhenViewReady(fleet));

                    IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
                    Order order = new OrderCancelEntityAction(service.ActivePlayerController.Empire.Index, entityAction.Id, false);
                    service.ActivePlayerController.PostOrder(order);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Asks for a new system name. The prompt starts with the current name and is limited to
    /// MaxChars. The two methods below check the input and submit it.
    /// </summary>
    private void OnRenameCb()
    {
        Gui.GuiService.RequestNewName(Gui.Localize("%StarSystemSideRenameInputDescription", this.ColonizedStarSystem.LocalizedName),
                                      this.ColonizedStarSystem.LocalizedName,
                                      MaxChars,
                                      this.OnSystemRenameInputChanged,
                                      this.OnSystemRenameInputValidated);
    }

    /// <summary>
    /// Rejects an empty name, and any name that matches another node's name ignoring case (both
    /// sides upper-cased). The node being renamed is left out, so changing only the letter case of
    /// its own name, "Alpha" to "ALPHA", is accepted. "Beta" is rejected if another node is called
    /// "beta".
    /// </summary>
    private bool OnSystemRenameInputChanged(string previousName, string newName, ref string failureDescription)
    {
        if (string.IsNullOrEmpty(newName))
        {
            failureDescription = "RenameEmpty";
            return false;
        }
        foreach (GameNode node in Gui.Game.Galaxy.GameNodes)
        {
            if (node != this.StarSystemNode)
            {
                if (node.LocalizedName.ToUpper() == newName.ToUpper())
                {
                    failureDescription = "RenameAlreadyUsed";
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Posts the rename with OnOrderComplete as the ticket callback, so the panel refreshes once
    /// the order resolves.
    /// </summary>
    private void OnSystemRenameInputValidated(string newName)
    {
        PlayerController activePlayerController = Gui.GetActivePlayerController();
        Order order = new OrderRenameStarSystem(activePlayerController.Empire.Index, this.ColonizedStarSystem.Node, newName);
        Ticket ticket;
        activePlayerController.PostOrder(order, out ticket, this.OnOrderComplete);
    }

    /// <summary>
    /// Called when a posted order's ticket is raised. It re-enables the panel and marks it dirty so
    /// the new name is shown.
    /// </summary>
    private void OnOrderComplete(object sender, TicketRaisedEventArgs e)
    {
        this.AgeTransform.Enable = true;
        this.Dirty = true;
    }

    /// <summary>
    /// The resources banner is visible only while its item table has some height. The panel height
    /// is then worked out again to fit.
    /// </summary>
    private void ResourcesBanner_Refresh(object sender, EventArgs e)
    {
        this.ResourcesBanner.AgeTransform.Visible = (this.ResourcesBanner.ResourceItemsTable.Height > 0f);
        this.ComputeHeight();
    }

    private void StarSystemNode_Refreshed(object sender)
    {
        this.Dirty = true;
    }

    private void ColonizedStarSystem_Refreshed(object sender)
    {
        this.Dirty = true;
    }

    /// <summary>
    /// Refreshes at once rather than setting Dirty, so the banner already shows the new level when
    /// its modifiers are started.
    /// </summary>
    private void ColonizedStarSystem_OnLevelUp(object sender, EventArgs e)
    {
        RefreshNow();
        SystemBanner.StartAllModifiers(true, false);
    }
    private void Queue_CollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void Garrison_CompositionChanged(object sender, EventArgs e)
    {
        this.Dirty = true;
    }

    private void Garrison_Refreshed(object sender)
    {
        this.Dirty = true;
    }

    private void Garrison_DescriptorCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    /// <summary>
    /// Works only in god mode. It moves the base ownership value by 0.2, downward while Left
    /// Control is held, and clamps the result to 0–1. 0.9 plus 0.2 is 1.1, clamped to 1.0.
    /// </summary>
    private void OnOwnershipGroupCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            float ownership = this.ColonizedStarSystem.SimulationObject.GetPropertyBaseValue(SimulationProperties.StarSystem.Ownership);
            int modifier = Input.GetKey(KeyCode.LeftControl) ? -1 : 1;

            ownership += 0.2f * modifier;
            ownership = Mathf.Clamp01(ownership);

            OrderSetOwnership order = new OrderSetOwnership(new GameEntityGUID[] { this.ColonizedStarSystem.GUID }, ownership);
            Gui.GetActivePlayerController().PostOrder(order);
        }
    }

    /// <summary>
    /// Works only in god mode. It subtracts 20 from base upkeep, or adds 20 while Left Control is
    /// held. 50 becomes 30, and the value is not clamped.
    /// </summary>
    private void OnUpkeepCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            float upkeep = this.ColonizedStarSystem.SimulationObject.GetPropertyBaseValue(SimulationProperties.StarSystem.SystemMoneyUpkeep);
            int modifier = Input.GetKey(KeyCode.LeftControl) ? -1 : 1;

            upkeep -= 20 * modifier;

            OrderSetSimulationProperty order = new OrderSetSimulationProperty();
            order.Add(this.ColonizedStarSystem.GUID, SimulationProperties.StarSystem.SystemMoneyUpkeep, upkeep);
            Gui.GetActivePlayerController().PostOrder(order);
        }
    }

    /// <summary>
    /// Opens the empire screen on its systems-list tab, then resets the clicked control's
    /// interaction state if it has an AgeControl.
    /// </summary>
    private void OnSystemBannerClickCb(GameObject obj = null)
    {
        EmpireScreen empireScreen = Gui.GuiService.GetWindow<EmpireScreen>();
        empireScreen.CurrentTabName = EmpireScreen.TabName.SystemsList;
        Gui.GuiService.ShowWindow(empireScreen);

        if (obj != null)
        {
            AgeControl ageControl = obj.GetComponent<AgeControl>();
            if (ageControl != null)
            {
                ageControl.OnResetInteraction();
            }
        }
    }

    /// <summary>
    /// Does the same for the economy screen, opening it on its economy tab.
    /// </summary>
    private void OnSystemLevelClickSb(GameObject obj = null)
    {
        EconomyScreen economyScreen = Gui.GuiService.GetWindow<EconomyScreen>();
        economyScreen.CurrentTabName = EconomyScreen.TabName.Economy;
        Gui.GuiService.ShowWindow(economyScreen);

        if (obj != null)
        {
            AgeControl ageControl = obj.GetComponent<AgeControl>();
            if (ageControl != null)
            {
                ageControl.OnResetInteraction();
            }
        }
    }

    /// <summary>
    /// Only the main-turn state and the finished-and-locked state mark the panel dirty. Rename and
    /// policy controls depend on whether the client state is ready.
    /// </summary>
    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Comparing types matches these exact state classes only, not types derived from them.
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || (e.GameClientStateType == typeof(GameClientState_Turn_Main)))
        {
            this.Dirty = true;
        }
    }

    /// <summary>
    /// Uses the mothership's current title both as the prompt value and as the initial text. When
    /// no exploited system is bound, null is passed to GetTitle.
    /// </summary>
    private void OnMothershipRenameCb(GameObject sender = null)
    {
        Mothership mothership = (this.ExploitedStarSystem != null) ? this.ExploitedStarSystem.Mothership : null;
        string currentName = GuiShip.GetTitle(mothership, null);
        Gui.GuiService.RequestNewName(Gui.Localize("%StarSystemSideRenameMothershipInputDescription", currentName),
                                      currentName,
                                      MaxChars,
                                      this.OnMothershipRenameInputChanged,
                                      this.OnMothershipRenameInputValidated);
    }

    /// <summary>
    /// Rejects an empty name, and any exact, case-sensitive match with the title of a mothership
    /// owned by the player. That covers motherships attached to exploited systems and those in
    /// fleets, including the one being renamed, so submitting its current title is reported as
    /// already used.
    /// </summary>
    private bool OnMothershipRenameInputChanged(string previousName, string newName, ref string failureDescription)
    {
        if (string.IsNullOrEmpty(newName))
        {
            failureDescription = "RenameEmpty";
            return false;
        }

        DepartmentOfTheInterior agency = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
        ReadOnlyCollection<ColonizedStarSystem> itemsList = (agency != null) ? agency.ColonizedStarSystems : null;
        if (itemsList != null)
        {
            for (int i = 0; i < itemsList.Count; i++)
            {
                ExploitedStarSystem exploitedStarSystem = itemsList[i] as ExploitedStarSystem;
                if ((exploitedStarSystem != null) && (GuiShip.GetTitle(exploitedStarSystem.Mothership, null) == newName))
                {
                    failureDescription = "RenameAlreadyUsed";
                    return false;
                }
            }
        }

        DepartmentOfDefense departmentOfDefense = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>();
        ReadOnlyCollection<Fleet> fleets = (departmentOfDefense != null) ? departmentOfDefense.Fleets : null;
        if (fleets != null)
        {
            for (int j = 0; j < fleets.Count; j++)
            {
                Mothership mothership = Mothership.GetMothershipInFleet(fleets[j]);
                if ((mothership != null) && (GuiShip.GetTitle(mothership, null) == newName))
                {
                    failureDescription = "RenameAlreadyUsed";
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Posts the ship rename with the same completion callback as the system rename.
    /// </summary>
    private void OnMothershipRenameInputValidated(string newName)
    {
        PlayerController activePlayerController = Gui.GetActivePlayerController();
        Order order = new OrderRenameShip(activePlayerController.Empire.Index, this.ExploitedStarSystem.Mothership, newName);
        Ticket ticket;
        activePlayerController.PostOrder(order, out ticket, this.OnOrderComplete);
    }

    /// <summary>
    /// Flips the toggle state at once so the click shows immediately. A pending decolonization is
    /// cancelled; if there is none, a new one is posted. The next Refresh sets the toggle again
    /// from the actual pending action.
    /// </summary>
    private void OnDecolonizeGhostToggleCb()
    {
        this.DecolonizeGhostToggle.State = !this.DecolonizeGhostToggle.State;

        ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystem;
        DepartmentOfLabour agency = (DepartmentOfLabour)colonizedStarSystem.Empire.GetAgency<DepartmentOfLabour>();
        Gui.AssertNotNull(agency);

        EntityAction entityAction = agency.GetEntityActionByEntityAndType<DecolonizeGhostAction>(colonizedStarSystem);
        if (entityAction != null)
        {
            Order order = new OrderCancelEntityAction(colonizedStarSystem.Empire.Index, entityAction.Id, false);
            Gui.GetActivePlayerController().PostOrder(order);
        }
        else
        {
            EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(DecolonizeGhostAction.ActionDefinitionReference);
            Gui.AssertNotNull(entityActionDefinition);
            Order order = new OrderEntityAction(this.ColonizedStarSystem.Empire.Index, entityActionDefinition, this.ColonizedStarSystem, null);
            Gui.GetActivePlayerController().PostOrder(order);
        }
    }

    /// <summary>
    /// Any change to the empire's temporary effects marks the panel dirty so
    /// RefreshTemporaryEffects rebuilds both tables.
    /// </summary>
    private void DepartmentOfDevelopment_OnTemporaryEffectCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
         this.Dirty = true;
    }
}
