/*
 * Keeps a screen-space label positioned over a galaxy planet, and marks it for refresh when the
 * planet, its star system, its colony, the assigned hero, the player's science department or the
 * turn state changes. BindPlanet stores the planet and its related simulation objects through
 * property setters that move event subscriptions from the old object to the new one, then looks up
 * the planet's and star system's scene objects. UnbindPlanet clears all of these again. Showing is
 * deferred to a coroutine that waits until the planet's screen position stops changing, then
 * positions the label and refreshes it. The static helpers fill a title or status label from any
 * planet and need no instance.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

/// <summary>
/// Every event handler here only sets Dirty, so label contents are redrawn later through GuiPanel's
/// dirty handling rather than inside the event callbacks.
/// </summary>
public abstract class PlanetLabel : GuiPanel
{
    /// <summary>
    /// RefreshPlanetStatus returns every value except None.
    /// </summary>
    public enum PlanetState
    {
        None = 0,
        ColonizedByMe = 1,
        ColonizedByEnemy = 2,
        OutpostByMe = 3,
        OutpostByEnemy = 4,
        Destroyed = 5,
        Unavailable = 6,
        Hostile = 7,
        Colonizable = 8,
    }

    /// <summary>
    /// Optional; when set, RefreshPositionAndSize sizes it to the planet's on-screen diameter and
    /// centres it on the label.
    /// </summary>
    public AgeTooltip PlanetTooltipFrame;

    /// <summary>
    /// Both focus flags are cleared in OnBeginHide, and isFocused is cleared again just before the
    /// refresh that follows a show.
    /// </summary>
    protected bool isFocused;
    protected bool keepRefreshingFocus;
    /// <summary>
    /// Cached from AgeTransform each time RefreshPositionAndSize recentres the label.
    /// </summary>
    protected Rect globalPosition;
    /// <summary>
    /// Vertical on-screen distance between the planet centre and a point one scaled radius away, in
    /// GUI units; the tooltip frame is twice this.
    /// </summary>
    protected float planetRadius;
    /// <summary>
    /// Obtained in BindPlanet and dropped in UnbindPlanet; ShowWhenTransitionFinished reads its
    /// camera and stops quietly if it is missing.
    /// </summary>
    protected Cyrotor.WeakReference<ICameraService> cameraService;
    protected GuiPlanet guiPlanet;
    protected AbstractGalaxyPlanet galaxyPlanet;
    protected GalaxyStarSystem galaxyStarSystem;
    /// <summary>
    /// Fetched once in Load rather than per bind, so it survives UnbindPlanet.
    /// </summary>
    protected IDatabase<AnomalyReductionDefinition> anomalyReductionDefinitionDatabase;

    private DepartmentOfScience departmentOfScience;
    /// <summary>
    /// Last sampled screen position of the planet; reset to zero on unbind so the next show samples
    /// the position again.
    /// </summary>
    private Vector3 previousPlanetScreenPosition = Vector3.zero;
    private Planet privatePlanet;
    private ColonizedPlanet privateColonizedPlanet;
    private Hero privateAssignedHero;
    /// <summary>
    /// Multiplies the planet's local x scale to get the world-space radius; kept so a rebind after
    /// a colonization change reuses it.
    /// </summary>
    private float radiusFactor;

    #region Event handlers
    /// <summary>
    /// Created once in Awake; the setters add and remove these same delegate instances, so each -=
    /// removes exactly what the matching += added.
    /// </summary>
    private SimulationObjectWrapper.PropertiesRefreshedEventHandler planetRefreshedHook;
    private EventHandler<CollectionChangeEventArgs> planetCuriosityCollectionChangedHook;
    private EventHandler<ColonizedPlanetChangedArgs> planetOnColonizedPlanetChangedHook;
    private EventHandler<PlanetTerraformationEventArgs> planetOnTerraformedHook;
    private StarSystemNode.ColonizationChangedEventHandler starSystemNodeOnColonizationChangedHook;
    private StarSystemNode.NameChangedEventHandler starSystemNodeOnNameChangedHook;
    private SimulationObjectWrapper.PropertiesRefreshedEventHandler colonizedPlanetRefreshedHook;
    private SimulationObjectWrapper.PropertiesRefreshedEventHandler starSystemNodeRefreshedHook;
    private SimulationObjectWrapper.PropertiesRefreshedEventHandler colonizedStarSystemRefreshedHook;
    private EventHandler colonizedStarSystemAssignedHeroChangedHook;
    private DepartmentOfScience.TechnologyUnlockedEventHandler departmentOfScienceTechnologyUnlockedHook;
    private CollectionChangeEventHandler heroSkillsUpdatedHook;
    #endregion Event handlers

    #region Properties which HAVE TO BE KEPT
    public DepartmentOfTheInterior DepartmentOfTheInterior { get; private set; }

    public Planet Planet
    {
        get
        {
            return this.privatePlanet;
        }

        // Removes every handler from the old planet and its StarSystemNode before swapping, so a
        // reused label no longer reacts to a planet it has left.
        private set
        {
            if (this.privatePlanet != null)
            {
                this.privatePlanet.Refreshed -= this.planetRefreshedHook;
                this.privatePlanet.CuriosityCollectionChanged -= this.planetCuriosityCollectionChangedHook;
                this.privatePlanet.OnColonizedPlanetChanged -= this.planetOnColonizedPlanetChangedHook;
                // Colonized and ghost colonized changes share one handler, which rebinds the whole
                // label.
                this.privatePlanet.OnGhostColonizedPlanetChanged -= this.planetOnColonizedPlanetChangedHook;
                this.privatePlanet.OnTerraformed -= this.planetOnTerraformedHook;
                this.privatePlanet.StarSystemNode.OnColonizationChanged -= this.starSystemNodeOnColonizationChangedHook;
                this.privatePlanet.StarSystemNode.OnNameChanged -= this.starSystemNodeOnNameChangedHook;
                this.privatePlanet.StarSystemNode.Refreshed -= this.starSystemNodeRefreshedHook;
            }

            this.privatePlanet = value;

            if (this.privatePlanet != null)
            {
                this.privatePlanet.Refreshed += this.planetRefreshedHook;
                this.privatePlanet.CuriosityCollectionChanged += this.planetCuriosityCollectionChangedHook;
                this.privatePlanet.OnColonizedPlanetChanged += this.planetOnColonizedPlanetChangedHook;
                this.privatePlanet.OnGhostColonizedPlanetChanged += this.planetOnColonizedPlanetChangedHook;
                this.privatePlanet.OnTerraformed += this.planetOnTerraformedHook;
                this.privatePlanet.StarSystemNode.OnColonizationChanged += this.starSystemNodeOnColonizationChangedHook;
                this.privatePlanet.StarSystemNode.OnNameChanged += this.starSystemNodeOnNameChangedHook;
                this.privatePlanet.StarSystemNode.Refreshed += this.starSystemNodeRefreshedHook;
            }
        }
    }
    public ColonizedPlanet ColonizedPlanet
    {
        get
        {
            return this.privateColonizedPlanet;
        }

        // Star system events are only wired if ColonizedStarSystem exists at the moment of
        // assignment.
        set
        {
            if (this.privateColonizedPlanet != null)
            {
                this.privateColonizedPlanet.Refreshed -= this.colonizedPlanetRefreshedHook;
                if (this.privateColonizedPlanet.ColonizedStarSystem != null)
                {
                    this.privateColonizedPlanet.ColonizedStarSystem.Refreshed -= this.colonizedStarSystemRefreshedHook;
                    this.privateColonizedPlanet.ColonizedStarSystem.AssignedHeroChanged -= this.ColonizedStarSystemAssignedHeroChanged;
                }
            }

            this.privateColonizedPlanet = value;

            if (this.privateColonizedPlanet != null)
            {
                this.privateColonizedPlanet.Refreshed += this.colonizedPlanetRefreshedHook;
                if (this.privateColonizedPlanet.ColonizedStarSystem != null)
                {
                    this.privateColonizedPlanet.ColonizedStarSystem.Refreshed += this.colonizedStarSystemRefreshedHook;
                    this.privateColonizedPlanet.ColonizedStarSystem.AssignedHeroChanged += this.ColonizedStarSystemAssignedHeroChanged;
                }
            }
        }
    }

    /// <summary>
    /// Holds no event subscriptions; ghost changes reach the label through the planet's
    /// OnGhostColonizedPlanetChanged instead.
    /// </summary>
    public ColonizedPlanet GhostColonizedPlanet { get; private set; }

    public Hero AssignedHero
    {
        get
        {
            return this.privateAssignedHero;
        }
        // Moves the SkillsUpdated subscription from the previous hero to the new one, so only the
        // current hero's skill changes mark the label dirty.
        set
        {
            if (this.privateAssignedHero != null)
            {
                this.privateAssignedHero.SkillsUpdated -= this.heroSkillsUpdatedHook;
            }

            this.privateAssignedHero = value;

            if (this.privateAssignedHero != null)
            {
                this.privateAssignedHero.SkillsUpdated += this.heroSkillsUpdatedHook;
            }
        }
    }

    public GameObject Client { get; set; }

    public DepartmentOfScience PlayerDepartmentOfScience
    {
        get
        {
            return this.departmentOfScience;
        }

        // Moves the TechnologyUnlocked subscription, so a technology unlocked by the player marks
        // the label dirty.
        set
        {
            if (this.departmentOfScience != null)
            {
                this.departmentOfScience.TechnologyUnlocked -= this.departmentOfScienceTechnologyUnlockedHook;
            }

            this.departmentOfScience = value;

            if (this.departmentOfScience != null)
            {
                this.departmentOfScience.TechnologyUnlocked += this.departmentOfScienceTechnologyUnlockedHook;
            }
        }
    }

    /// <summary>
    /// Relies on the ordering of the exploration states: Revealed and every later state count as
    /// revealed. Requires a bound Planet.
    /// </summary>
    public bool IsNodeRevealed { get { return this.Planet.StarSystemNode.Exploration[Gui.PlayerEmpire] >= EntityExploration.State.Revealed; } }

    public IOngoingFleetActionProvider OngoingFleetActionProvider { get; set; }
    #endregion Properties which HAVE TO BE KEPT

    private IEndTurnService privateEndTurnService;
    /// <summary>
    /// Assigned in OnBeginShow and cleared in OnEndHide, so turn-state changes only mark the label
    /// dirty while it is showing or shown.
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
    /// Unique planets and planets with a player-given name show their own localized name. Others
    /// show the star system name followed by a localized orbit label, fitted to the label width
    /// with '.' and the label's caps setting.
    /// </summary>
    public static void RefreshPlanetTitle(Planet planet, AgePrimitiveLabel titleLabel)
    {
        if (planet.IsUnique || !string.IsNullOrEmpty(planet.UserDefinedName))
        {
            titleLabel.Text = planet.LocalizedName;
        }
        else
        {
            string text;
            // For example, orbit 3 looks up "%PlanetNb3" and appends it after a space to the
            // system name.
            AgeUtils.TruncateStringWithSuffix(planet.StarSystemNode.LocalizedName, " " + Gui.Localize(string.Format("%PlanetNb{0}", planet.Orbit)), titleLabel, titleLabel.AgeTransform.Width, out text, '.', titleLabel.ForceCaps);
            titleLabel.Text = text;
        }
    }

    /// <summary>
    /// States are tested in a fixed order: colony or outpost, destroyed, cannot colonize (Hostile),
    /// not allowed (Unavailable), then Colonizable. The tooltip is written only if the label has
    /// one, and statusButton is used only for the Hostile hint.
    /// </summary>
    public static PlanetLabel.PlanetState RefreshPlanetStatus(Planet planet, AgePrimitiveLabel statusLabel, AgeControlButton statusButton = null)
    {
        AgeTooltip ageTooltip = statusLabel.AgeTransform.AgeTooltip;
        ColonizedPlanet colonizedPlanet = planet.ColonizedPlanet;
        // A colonized planet whose star system is neither a Colony nor an Outpost falls through to
        // the checks for uncolonized planets.
        if (colonizedPlanet != null)
        {
            if (colonizedPlanet.ColonizedStarSystem.State == StarSystemState.Colony)
            {
                // Ownership is compared with the player's empire; any other owner gets the enemy
                // text, tinted with that empire's colour.
                if (colonizedPlanet.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
                {
                    statusLabel.Text = Gui.Localize("%PlanetStatusColonizedByMeTitle");
                    statusLabel.TintColor = Gui.PlayerEmpire.Color;
                    if (ageTooltip != null)
                    {
                        ageTooltip.Content = Gui.Localize("%PlanetStatusColonizedByMeDescription");
                    }

                    return PlanetState.ColonizedByMe;
                }

                statusLabel.Text = Gui.Localize("%PlanetStatusColonizedByEnemyTitle");
                statusLabel.TintColor = colonizedPlanet.ColonizedStarSystem.Empire.Color;
                if (ageTooltip != null)
                {
                    ageTooltip.Content = Gui.Localize("%PlanetStatusColonizedByEnemyDescription");
                }

                return PlanetState.ColonizedByEnemy;
            }
            else if (colonizedPlanet.ColonizedStarSystem.State == StarSystemState.Outpost)
            {
                if (colonizedPlanet.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
                {
                    statusLabel.Text = Gui.Localize("%PlanetStatusOutpostTitle");
                    statusLabel.TintColor = Gui.PlayerEmpire.Color;
                    if (ageTooltip != null)
                    {
                        ageTooltip.Content = Gui.Localize("%PlanetStatusOutpostDescription");
                    }

                    return PlanetState.OutpostByMe;
                }

                statusLabel.Text = Gui.Localize("%PlanetStatusOutpostByTitle");
                statusLabel.TintColor = colonizedPlanet.ColonizedStarSystem.Empire.Color;
                if (ageTooltip != null)
                {
                    ageTooltip.Content = Gui.Localize("%PlanetStatusOutpostByDescription");
                }

                return PlanetState.OutpostByEnemy;
            }
        }

        // One list is passed to both colonization checks, so the Unavailable tooltip formats
        // whatever the list holds after both calls.
        List<FailureInfo> failureInfos = new List<FailureInfo>();
        if (planet.IsDestroyed)
        {
            statusLabel.Text = Gui.Localize("%PlanetStatusDestroyedTitle");
            statusLabel.TintColor = Gui.GetColor("PlanetLabelUncolonizable");
            if (ageTooltip != null)
            {
                string content = Gui.Localize("%PlanetStatusDestroyedDescription");
                IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
                // The restoration note is only appended when that downloadable content is shared;
                // unique planets get a note that they cannot be restored instead.
                if (service.IsShared(DownloadableContent16.ReadOnlyName))
                {
                    if (planet.IsUnique)
                    {
                        content += Gui.Localize("%PlanetStatusUniquePlanetCantBeRestoredDescription");
                    }
                    else
                    {
                        content += Gui.Localize("%PlanetStatusCanBeRestoredDescription", Gui.GetLocalizedTitle("ModuleSupportJuggernautTerraformer2", true));
                    }
                }

                ageTooltip.Content = content;
            }

            return PlanetState.Destroyed;
        }

        // Checked before IsEmpireAllowedToColonize, so a planet failing both is reported as
        // Hostile.
        if (!planet.IsEmpireAbleToColonize(Gui.PlayerEmpire, failureInfos))
        {
            statusLabel.Text = Gui.Localize("%PlanetStatusHostileTitle");
            statusLabel.TintColor = Gui.GetColor("PlanetLabelUncolonizable");
            if (ageTooltip != null)
            {
                ageTooltip.Content = Gui.FormatFailureInfos("%PlanetStatusHostileDescription", failureInfos, Gui.Rounding.None);
            }

            if (statusButton != null)
            {
                // Only the Hostile state writes failure hints onto the button.
                Gui.FormatButtonHint(statusButton.AgeTransform, failureInfos, false, null);
            }

            return PlanetState.Hostile;
        }

        if (!planet.IsEmpireAllowedToColonize(Gui.PlayerEmpire, failureInfos))
        {
            statusLabel.Text = Gui.Localize("%PlanetStatusUnavailableTitle");
            statusLabel.TintColor = Gui.GetColor("PlanetLabelUncolonizable");
            if (ageTooltip != null)
            {
                ageTooltip.Content = Gui.FormatFailureInfos("%PlanetStatusUnavailableDescription", failureInfos, Gui.Rounding.None);
            }

            return PlanetState.Unavailable;
        }

        statusLabel.Text = Gui.Localize("%PlanetStatusColonizableTitle");
        statusLabel.TintColor = Gui.GetColor("PlanetLabelColonizable");
        if (ageTooltip != null)
        {
            ageTooltip.Content = Gui.Localize("%PlanetStatusColonizableDescription");
        }

        return PlanetState.Colonizable;
    }

    #region GuiPanel overrides

    public override void Load()
    {
        base.Load();
        // Loaded here once per panel load, independent of any planet binding.
        this.anomalyReductionDefinitionDatabase = Databases.GetDatabase<AnomalyReductionDefinition>(false);
    }

    /// <summary>
    /// Orchestrates the bind and unbind of GuiPlanet.
    /// </summary>
    public virtual void BindPlanet(Planet planet, float planetRadiusFactor)
    {
        // Planet is assigned first because its setter wires the planet events and the following
        // lines read from it; a null planet throws on the next line.
        this.Planet = planet;
        this.ColonizedPlanet = this.Planet.ColonizedPlanet;
        this.GhostColonizedPlanet = this.Planet.GhostColonizedPlanet;

        // A hero is only taken from a colonized star system; otherwise any previous hero
        // subscription is released by assigning null.
        if (this.ColonizedPlanet != null && this.ColonizedPlanet.ColonizedStarSystem != null)
        {
            this.AssignedHero = this.ColonizedPlanet.ColonizedStarSystem.AssignedHero;
        }
        else
        {
            this.AssignedHero = null;
        }

        // A fresh GuiPlanet wrapper is built on every bind.
        this.guiPlanet = new GuiPlanet(planet);
        this.radiusFactor = planetRadiusFactor;
        this.PlayerDepartmentOfScience = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
        this.DepartmentOfTheInterior = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
        this.cameraService = Services.GetServiceWeakRef<ICameraService>();
        // The camera service must exist here; RefreshPositionAndSize depends on a camera obtained
        // from it.
        Gui.Assert(this.cameraService.IsAlive && this.cameraService.Target != null);

        IGalaxyEntityFactoryService service = Services.GetService<IGalaxyEntityFactoryService>();
        Gui.Assert(service != null);

        GameObject planetGo;
        // On failure galaxyPlanet keeps its current value, which is null after UnbindPlanet, and
        // ShowWhenTransitionFinished then logs an error and never shows.
        if (!service.TryGetValue(this.Planet.GUID, out planetGo))
        {
            Gui.LogError("GalaxyEntity(Planet) #{0} Not Found.", this.Planet.GUID);
            return;
        }

        this.galaxyPlanet = planetGo.GetComponent<AbstractGalaxyPlanet>();
        Gui.AssertNotNull(this.galaxyPlanet);

        GameObject systemGo;
        // If the star system object is missing, galaxyPlanet is already set but galaxyStarSystem
        // is not.
        if (!service.TryGetValue(this.Planet.StarSystemNode.GUID, out systemGo))
        {
            Gui.LogError("GalaxyEntity(StarSystem) #{0} Not Found.", this.Planet.StarSystemNode.GUID);
            return;
        }

        this.galaxyStarSystem = systemGo.GetComponent<GalaxyStarSystem>();
    }

    /// <summary>
    /// Removes current GuiPlanet as well as its linked variables binding.
    /// Unlinking is automatically done when assigning a new ColonizedPlanet.
    /// </summary>
    public virtual void UnbindPlanet()
    {
        // Clearing through the property setters removes every event subscription; ColonizedPlanet
        // is cleared before Planet. Setting Dirty to false discards any pending refresh.
        this.galaxyStarSystem = null;
        this.galaxyPlanet = null;
        this.previousPlanetScreenPosition = Vector3.zero;

        this.cameraService = null;
        this.PlayerDepartmentOfScience = null;
        this.DepartmentOfTheInterior = null;
        this.guiPlanet = null;
        this.AssignedHero = null;
        this.ColonizedPlanet = null;
        this.Planet = null;
        this.Dirty = false;
    }

    public virtual void RefreshPositionAndSize(Camera camera)
    {
        Gui.AssertNotNull(this.galaxyPlanet);
        // Projects the planet centre and a point one scaled radius further along world forward.
        // For example, localScale.x 2 and radiusFactor 0.5 give an offset of 1 world unit; if the
        // centre projects to y 300 and the offset point to y 260, planetRadius is 40 and the
        // tooltip frame becomes 80 by 80.
        var screenPoint = camera.WorldToGuiPoint(this.galaxyPlanet.transform.position);
        var cutSize = this.galaxyPlanet.transform.position + (Vector3.forward * this.galaxyPlanet.transform.localScale.x * this.radiusFactor);
        var p1 = camera.WorldToGuiPoint(cutSize);
        this.planetRadius = Mathf.Abs(screenPoint.y - p1.y);

        // Centres the label on the planet's projected position before caching its global
        // rectangle.
        this.AgeTransform.CenterX = screenPoint.x;
        this.AgeTransform.CenterY = screenPoint.y;
        this.globalPosition = this.AgeTransform.GetGlobalPosition();

        if (this.PlanetTooltipFrame != null)
        {
            this.PlanetTooltipFrame.AgeTransform.Width = 2 * this.planetRadius;
            this.PlanetTooltipFrame.AgeTransform.Height = 2 * this.planetRadius;
            this.PlanetTooltipFrame.AgeTransform.CenterOnParentHorizontally();
            this.PlanetTooltipFrame.AgeTransform.CenterOnParentVertically();
        }
    }
    #endregion GuiPanel overrides

    #region MonoBehaviour overrides
    protected override void Awake()
    {
        base.Awake();

        // Hooks must exist before any property setter runs, because the setters subscribe these
        // fields.
        this.planetRefreshedHook = this.PlanetRefreshed;
        this.planetCuriosityCollectionChangedHook = this.PlanetCuriosityCollectionChanged;
        this.planetOnColonizedPlanetChangedHook = this.PlanetOnColonizedPlanetChanged;
        this.planetOnTerraformedHook = this.PlanetOnTerraformed;
        this.starSystemNodeOnColonizationChangedHook = this.StarSystemNodeOnColonizationChanged;
        this.starSystemNodeOnNameChangedHook = this.StarSystemNodeOnNameChanged;
        this.colonizedPlanetRefreshedHook = this.ColonizedPlanetRefreshed;
        this.starSystemNodeRefreshedHook = this.StarSystemNodeRefreshed;
        this.colonizedStarSystemRefreshedHook = this.ColonizedStarSystemRefreshed;
        this.colonizedStarSystemAssignedHeroChangedHook = this.ColonizedStarSystemAssignedHeroChanged;
        this.departmentOfScienceTechnologyUnlockedHook = this.DepartmentOfScienceTechnologyUnlocked;
        this.heroSkillsUpdatedHook = this.HeroSkillsUpdated;
    }

    /// <summary>
    /// base.OnBeginShow is not called here; the coroutine calls it only once the camera has
    /// settled, and the label stays invisible until then.
    /// </summary>
    protected override void OnBeginShow(bool instant)
    {
        this.EndTurnService = Services.GetService<IEndTurnService>();
        this.AgeTransform.Visible = false;
        UnityCoroutine.StartCoroutine(this, this.ShowWhenTransitionFinished(instant), Gui.CoroutineExceptionCb);
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        this.isFocused = false;
        this.keepRefreshingFocus = false;
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        this.EndTurnService = null;
    }

    protected virtual IEnumerator ShowWhenTransitionFinished(bool instant)
    {
        // A label whose bind failed to find the planet's scene object stops here and is never
        // shown.
        if (this.Planet == null || this.galaxyPlanet == null)
        {
            Gui.LogError("Trying to show a PlanetLabel which is not bound to a planet.");
            yield break;
        }

        if (this.cameraService == null || this.cameraService.Target == null)
        {
            yield break;
        }

        Camera camera = cameraService.Target.Camera;
        if (camera == null)
        {
            yield break;
        }

        // Loops until two consecutive frames give the same screen position, so the label is placed
        // only after camera movement stops. After an unbind the stored position is zero, so in
        // practice at least one frame is waited.
        while (this.previousPlanetScreenPosition != camera.WorldToScreenPoint(this.galaxyPlanet.transform.position))
        {
            this.previousPlanetScreenPosition = camera.WorldToScreenPoint(this.galaxyPlanet.transform.position);
            yield return null;
            // The binding is checked again after each yielded frame, because the label may be
            // unbound while the coroutine waits.
            if (this.Planet == null || this.galaxyPlanet == null)
            {
                yield break;
            }
        }

        // The final position is computed from the settled camera before the base show logic runs,
        // so the label appears in place.
        this.RefreshPositionAndSize(camera);
        base.OnBeginShow(instant);

        this.isFocused = false;
        this.RefreshNow();
    }

    /// <summary>
    /// Handles both colonized and ghost colonized changes by tearing down the whole binding and
    /// rebuilding it with the same radius factor. Nothing happens while the label is not shown.
    /// </summary>
    protected virtual void PlanetOnColonizedPlanetChanged(object sender, ColonizedPlanetChangedArgs e)
    {
        if (!this.Shown)
        {
            return;
        }

        // Clearing ColonizedPlanet first removes its colony and star system subscriptions.
        this.ColonizedPlanet = null;
        this.GhostColonizedPlanet = null;
        // Kept in a local because UnbindPlanet sets Planet to null.
        var planet = this.Planet;
        // Hidden instantly so the rebind and the following Show start from a hidden panel.
        this.Hide(true);
        this.UnbindPlanet();

        if (planet != null)
        {
            this.BindPlanet(planet, this.radiusFactor);
            this.Show();
        }
    }
    #endregion MonoBehaviour overrides

    private void OnCancelTerraformPlanetCb()
    {
        // Client must be set by the owner; the planet is passed as the message argument.
        this.Client.SendMessage("OnCancelTerraformPlanet", this.Planet);
    }

    #region Simulation objects event handlers
    /// <summary>
    /// Terraforming can change what the label shows, so it is only marked for refresh here.
    /// </summary>
    private void PlanetOnTerraformed(object sender, PlanetTerraformationEventArgs e)
    {
        this.Dirty = true;
    }

    private void PlanetRefreshed(object sender)
    {
        this.Dirty = true;
    }

    private void PlanetCuriosityCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void ColonizedPlanetRefreshed(object sender)
    {
        this.Dirty = true;
    }

    private void ColonizedStarSystemRefreshed(object sender)
    {
        this.Dirty = true;
    }

    private void ColonizedStarSystemAssignedHeroChanged(object sender, EventArgs e)
    {
        // Re-reads the hero from the colony's star system so the AssignedHero setter moves the
        // SkillsUpdated subscription to the new hero.
        this.AssignedHero = this.ColonizedPlanet.ColonizedStarSystem.AssignedHero;
        this.Dirty = true;
    }

    private void StarSystemNodeOnColonizationChanged(object sender)
    {
        this.Dirty = true;
    }

    private void StarSystemNodeRefreshed(object sender)
    {
        this.Dirty = true;
    }

    private void StarSystemNodeOnNameChanged(object sender)
    {
        this.Dirty = true;
    }
    #endregion Simulation objects event handlers

    #region DepartmentOfScience event handlers
    private void DepartmentOfScienceTechnologyUnlocked(object sender, ConstructibleElement technology)
    {
        this.Dirty = true;
    }
    #endregion Department of Science event handlers

    #region Hero event handlers
    private void HeroSkillsUpdated(object sender, CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }
    #endregion

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Only entering the locked end-of-turn state or the main turn state marks the label dirty;
        // other client state changes are ignored.
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.Dirty = true;
        }
    }
}
