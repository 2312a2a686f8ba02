/*
 * Drives a lozenge widget for one or more bound garrisons and rebuilds all of its visuals from
 * that list. The visuals are the ship count, the stacked-garrison chevrons, the role icons, the
 * empire tint, the idle pulse, the additional data rows, the invisibility modifiers and the
 * tooltip. Both Bind overloads replace the list and call Refresh at once. Unbind only empties the
 * list and releases tooltip data, so the visuals stay as they were until the next Refresh. The
 * forceGarrisonsGroup flag set by Bind decides whether the tooltip describes one garrison or a
 * group, and a click forwards a message to a configured object.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Represent a label that display the number of ships in garrison.
/// </summary>
public class GarrisonsLabelButton : GuiBehaviour
{
    #region Serialized Variables

    /// <summary>
    /// Started while any bound fleet is idle and reset otherwise; RefreshPulseFeedback uses it
    /// without a null check.
    /// </summary>
    public AgeModifierSet PulseModifierSet;

    public AgePrimitiveImage LozengeBackground;

    public AgePrimitiveLabel ShipCountLabel;

    public AgePrimitiveImage LozengeChevronImage;

    public AgeTransform ExplorationShipIcon;

    public AgeTransform ColonyShipIcon;

    public AgeTransform DestructionModuleIcon;

    /// <summary>
    /// Optional: if either this table or AdditionalDataItemPrefab is null, RefreshAdditionalData
    /// returns before touching anything.
    /// </summary>
    public AgeTransform AdditionalDatasTable;

    public Transform AdditionalDataItemPrefab;

    /// <summary>
    /// Optional: RefreshMultiGarrisonsChevrons does nothing unless both this table and
    /// ChevronsPrefab are set.
    /// </summary>
    public AgeTransform MultiGarrisonsChevronsTable;

    public Transform ChevronsPrefab;

    /// <summary>
    /// Caps the chevron count: with 5 visible garrisons, Min(5 - 1, 3) gives 3 chevrons.
    /// </summary>
    public int MaxChevronsCount = 3;

    /// <summary>
    /// Optional; when null, no tooltip is set up and Unbind skips releasing data.
    /// </summary>
    public AgeTooltip Tooltip;

    /// <summary>
    /// Receives OnActivateMethod through SendMessage on click; when null, a click does nothing and
    /// plays no sound.
    /// </summary>
    public GameObject OnActivateObject;

    public string OnActivateMethod = string.Empty;

    #endregion

    #region Private Variables

    /// <summary>
    /// Garrisons currently shown; Bind copies entries in, so later changes to a caller's list are
    /// not seen.
    /// </summary>
    private List<Garrison> garrisons = new List<Garrison>();

    /// <summary>
    /// Scratch list reused by RefreshAdditionalData, holding each minigame team at most once.
    /// </summary>
    private List<MinigameTeam> garrisonTeams = new List<MinigameTeam>();

    /// <summary>
    /// Rows for the additional data table, rebuilt from scratch on each RefreshAdditionalData.
    /// </summary>
    private List<GuiWrapper> additionalDataList = new List<GuiWrapper>();

    /// <summary>
    /// When true, the tooltip uses the group form even if only one garrison is bound.
    /// </summary>
    private bool forceGarrisonsGroup = false;

    #endregion

    #region Constants

    /// <summary>
    /// Compared with ShipDesign.Role.Name in RefreshRoleIcons to decide the exploration and colony
    /// icons.
    /// </summary>
    public static readonly StaticString ShipRoleExploration = "ShipRoleExploration";

    public static readonly StaticString ShipRoleColonizer = "ShipRoleColonizer";

    public static readonly StaticString ShipRoleSuperColonizer = "ShipRoleSuperColonizer";

    public static readonly StaticString ShipRoleBattleship = "ShipRoleBattleship";

    public static readonly StaticString ShipRoleObliterator = "ShipRoleObliterator";

    #endregion

    #region Properties

    /// <summary>
    /// Tint used when several empires share the lozenge; while its alpha is about zero, the first
    /// empire's color is used instead.
    /// </summary>
    public Color MixedColor { get; set; }

    #endregion

    #region Implementation

    /// <summary>
    /// Binding a list always forces the group tooltip, even for a one-element list.
    /// </summary>
    public void Bind(List<Garrison> garrisons)
    {
        if (this.garrisons.Count > 0)
        {
            Unbind();
        }

        this.forceGarrisonsGroup = true;
        this.garrisons.AddRange(garrisons);
        this.Refresh();
    }

    /// <summary>
    /// Replaces any previous binding with a single garrison; the group tooltip is used only if the
    /// caller asks for it.
    /// </summary>
    public void Bind(Garrison garrison, bool forceGarrisonsGroup = false)
    {
        if (this.garrisons.Count > 0)
        {
            Unbind();
        }

        this.forceGarrisonsGroup = forceGarrisonsGroup;
        this.garrisons.Add(garrison);
        this.Refresh();
    }

    /// <summary>
    /// Does not refresh, so labels, icons and tooltip keep their last state until something calls
    /// Refresh again.
    /// </summary>
    public void Unbind()
    {
        this.garrisons.Clear();
        
        // Release the tooltip data to allow GC.
        if (this.Tooltip != null)
        {
            this.Tooltip.ReleaseData();
        }
    }

    /// <summary>
    /// Each step reads only the garrison list and its own widgets, apart from RefreshShipCount,
    /// which re-centres the label after setting its text.
    /// </summary>
    public void Refresh()
    {
        this.RefreshShipCount();
        this.RefreshMultiGarrisonsChevrons();
        this.RefreshRoleIcons();
        this.RefreshEmpireChevron();
        this.RefreshPulseFeedback();
        this.RefreshAdditionalData();
        this.RefreshLozengeColors();
        this.SetupTooltip();
    }

    /// <summary>
    /// With no bound garrison the given tooltip is left untouched, so any earlier content remains.
    /// </summary>
    public void SetupTooltip(AgeTooltip tooltip)
    {
        if (this.garrisons.Count > 0)
        {
            // The single form uses GuiGarrison and its DisplayedEmpire; the group form uses
            // GuiFleetGroup, with the first garrison's Empire as context.
            if (this.garrisons.Count == 1 && this.forceGarrisonsGroup == false)
            {
                // single garrison
                var singleGarrison = new GuiGarrison(this.garrisons[0]);
                tooltip.Content = singleGarrison.Name;
                tooltip.Class = singleGarrison.TooltipClass;
                tooltip.Target = singleGarrison;
                tooltip.Context = singleGarrison.DisplayedEmpire;
            }
            else
            {
                // multiple garrison
                var fleetSet = new GuiFleetGroup(this.garrisons);
                tooltip.Content = fleetSet.Name;
                tooltip.Class = fleetSet.TooltipClass;
                tooltip.Target = fleetSet;
                tooltip.Context = this.garrisons[0].Empire;
            }
        }
    }

    #endregion

    #region Behaviour Messages
    
    protected override void Awake()
    {
        base.Awake();

        // A fully transparent mixed color makes RefreshEmpireChevron fall back to an empire color
        // even for mixed lozenges.
        this.MixedColor = new Color(0f, 0f, 0f, 0f);
    }

    #endregion

    #region Refresh methods

    /// <summary>
    /// The exploration and colony icons consider only ships of the player's own garrisons, while
    /// the destruction icon considers ships of any empire; hero ships are included.
    /// </summary>
    protected virtual void RefreshRoleIcons()
    {
        bool exploreIconActive = false;
        bool colonyIconActive = false;
        bool destructionModuleActive = false;

        foreach (Garrison garrison in garrisons)
        {
            bool isPlayerEmpire = garrison.Empire == Gui.PlayerEmpire;

            foreach (Ship ship in garrison.ShipsIncludingHero)
            {
                if (isPlayerEmpire && colonyIconActive == false)
                {
                    if (ship.ShipDesign.Role.Name == ShipRoleColonizer || ship.ShipDesign.Role.Name == ShipRoleSuperColonizer)
                    {
                        colonyIconActive = true;
                    }
                }

                if (isPlayerEmpire && exploreIconActive == false)
                {
                    if (ship.ShipDesign.Role.Name == ShipRoleExploration)
                    {
                        exploreIconActive = true;
                    }
                }

                if (destructionModuleActive == false)
                {
                    if (ship.GetModuleByCategoryName(Module.ModuleCategoryDestruction) != null)
                    {
                        destructionModuleActive = true;
                    }
                }

                // Stops scanning this garrison once nothing more can change: a foreign garrison
                // can only add the destruction icon, and a player garrison is done once all three
                // flags are set.
                if (!isPlayerEmpire || (exploreIconActive && colonyIconActive))
                {
                    if (destructionModuleActive)
                    {
                        break;
                    }
                }
            }

            // Leaves the outer loop only when all three flags are set, so a foreign garrison with
            // a destruction module still lets later player garrisons add role icons.
            if (exploreIconActive && colonyIconActive)
            {
                if (destructionModuleActive)
                {
                    break;
                }
            }
        }

        // effectively disable icon depending on results of check.
        this.ExplorationShipIcon.Visible = exploreIconActive;
        this.ColonyShipIcon.Visible = colonyIconActive;
        this.DestructionModuleIcon.Visible = destructionModuleActive;
    }

    /// <summary>
    /// Skips automated fleets and fleets the player cannot see at least at the Exposed layer.
    /// Fleets add ShipsIncludingHeroCount and other garrisons add ShipsCount; for example, a
    /// visible fleet with 4 and a hangar with 2 show "6".
    /// </summary>
    private void RefreshShipCount()
    {
        int count = 0;

        for (int i = 0; i < this.garrisons.Count; i++)
        {
            var garrison = this.garrisons[i];

            var fleet = garrison as Fleet;
            if (fleet != null)
            {
                if (fleet.IsAutomated)
                {
                    continue;
                }

                // With no player empire or no visibility data the visibility test is skipped and
                // the fleet is counted.
                if (fleet.Visibility != null && Gui.PlayerEmpire != null)
                {
                    if (fleet.Visibility[Gui.PlayerEmpire] < EntityVisibility.Layer.Exposed)
                    {
                        continue;
                    }
                }
            }            

            count += fleet != null ? garrison.ShipsIncludingHeroCount : garrison.ShipsCount;
        }

        this.ShipCountLabel.Text = count.ToString();

        this.RefreshLabelCustomComputation();
    }

    /// <summary>
    /// Counts the garrisons the player sees at least at Exposed, with non-fleet garrisons always
    /// counted, and shows one chevron per garrison beyond the first. For example, 3 visible
    /// garrisons give 2 chevrons.
    /// </summary>
    private void RefreshMultiGarrisonsChevrons()
    {
        if (Gui.PlayerEmpire != null)
        {
            if (this.MultiGarrisonsChevronsTable != null && this.ChevronsPrefab != null)
            {
                int garrisonsCount = 0;

                for (int i = 0; i < this.garrisons.Count; i++)
                {
                    var fleet = this.garrisons[i] as Fleet;

                    if (fleet != null && fleet.Visibility != null)
                    {
                        if (fleet.Visibility[Gui.PlayerEmpire] < EntityVisibility.Layer.Exposed)
                        {
                            continue;
                        }
                    }

                    garrisonsCount++;
                }

                if (garrisonsCount > 1)
                {
                    // show chevrons according to the count of garrisons
                    var chevronCount = Mathf.Min(garrisonsCount - 1, this.MaxChevronsCount);
                    // Extra children already in the table are hidden rather than removed by the
                    // loop below.
                    this.MultiGarrisonsChevronsTable.ReserveChildren(chevronCount, this.ChevronsPrefab, "Item");
                    for (int i = 0; i < this.MultiGarrisonsChevronsTable.Children.Count; i++)
                    {
                        this.MultiGarrisonsChevronsTable.Children[i].Visible = i < chevronCount;
                    }
                }
                else
                {
                    // One visible garrison or none needs no chevron, so all children are
                    // destroyed.
                    this.MultiGarrisonsChevronsTable.DestroyAllChildren();
                }
            }
        }
    }

    /// <summary>
    /// The player's own garrisons are keyed by their real Empire and all others by DisplayedEmpire;
    /// the loop stops at the second distinct empire found.
    /// </summary>
    private void RefreshEmpireChevron()
    {
        if (this.LozengeChevronImage != null)
        {
            bool multiEmpire = false;

            // Mix colors if there is more than one empire represented in the lozenge.
            Empire empire = null;
            for (int i = 0; i < this.garrisons.Count; i++)
            {
                var garrison = this.garrisons[i];

                var displayedEmpire = garrison.Empire == Gui.PlayerEmpire ? garrison.Empire : garrison.DisplayedEmpire;
                if (empire != displayedEmpire)
                {
                    if (empire == null)
                    {
                        empire = displayedEmpire;
                    }
                    else
                    {
                        multiEmpire = true;
                        break;
                    }
                }
            }

            // A single empire gives its own color. Several empires give MixedColor, unless its
            // alpha is about zero, in which case the first empire's color is used. No empire at
            // all gives MixedColor.
            this.LozengeChevronImage.TintColor = empire != null && (multiEmpire == false || this.MixedColor.a <= float.Epsilon) ? empire.Color : this.MixedColor;
        }
    }

    private void RefreshPulseFeedback()
    {
        // search for fleets status
        bool enablePulseModifier = false;
        for (int i = 0; i < this.garrisons.Count; i++)
        {
            var fleet = this.garrisons[i] as Fleet;
            if (fleet != null && FleetsScreen.IsFleetIdle(fleet))
            {
                enablePulseModifier = true;
                break;
            }
        }

        if (enablePulseModifier)
        {
            // Starts the modifiers only when they are stopped, so a refresh during an idle phase
            // does not restart the animation.
            if (this.PulseModifierSet.ModifiersRunning == false)
            {
                this.PulseModifierSet.StartModifiers(true);
            }
        }
        else
        {
            if (this.PulseModifierSet.ModifiersRunning)
            {
                this.PulseModifierSet.ResetModifiers(true, false);
            }
        }
    }

    /// <summary>
    /// Centres the label in this widget: a parent 40 wide and a label 18 wide give X = 20 - 9 = 11.
    /// </summary>
    private void RefreshLabelCustomComputation()
    {
        // re-center text for two-digits counters
        this.ShipCountLabel.AgeTransform.X = (this.AgeTransform.Width * 0.5f - this.ShipCountLabel.AgeTransform.Width * 0.5f);
        this.ShipCountLabel.AgeTransform.Y = (this.AgeTransform.Height * 0.5f - this.ShipCountLabel.AgeTransform.Height * 0.5f);
    }

    private void RefreshAdditionalData()
    {
        if (this.AdditionalDatasTable == null || this.AdditionalDataItemPrefab == null)
        {
            return;
        }

        // Stays true when there is no fleet at all or every fleet is automated, and then the whole
        // table is hidden.
        bool onlyAutomation = true;

        this.garrisonTeams.Clear();
        for (int i = 0; i < this.garrisons.Count; i++)
        {
            var fleet = this.garrisons[i] as Fleet;
            if (fleet == null)
            {
                continue;
            }

            if (onlyAutomation && fleet.IsAutomated == false)
            {
                onlyAutomation = false;
            }

            // Teams from all fleets are merged, with Contains keeping each one once.
            foreach (var kvp in fleet.TeamByMinigameGUID)
            {
                // ensure no duplication.
                if (this.garrisonTeams.Contains(kvp.Value) == false)
                {
                    this.garrisonTeams.Add(kvp.Value);
                }
            }
        }

        if (onlyAutomation)
        {
            this.AdditionalDatasTable.Visible = false;
            return;
        }

        // Rows are appended in a fixed order: minigame teams, player honor actions, an intercepted
        // status, then vision strength.
        this.additionalDataList.Clear();

        foreach (var team in this.garrisonTeams)
        {
            this.additionalDataList.Add(Gui.GuiWrapperProviderService.GetGuiMinigameTeam(team.Name));
        }

        if (Gui.PlayerEmpire != null)
        {
            // check for player honor
            var departmentOfLabour = Gui.PlayerEmpire.GetAgency<DepartmentOfLabour>();
            if (departmentOfLabour != null)
            {
                // Keeps honor actions started by the player's empire whose target GUID matches one
                // of the bound garrisons.
                var actions = departmentOfLabour.GetEntityActionsByType<HonorAction>();
                for (int i = 0; i < actions.Length; i++)
                {
                    var honorAction = actions[i];
                    if (honorAction != null && 
                        honorAction.Initiator != null && honorAction.Initiator.EmpireIndex == Gui.PlayerEmpire.Index && 
                        honorAction.TargetEntity != null &&
                        garrisons.Any(match => match != null && match.GUID == honorAction.TargetEntity.GUID))
                    {
                        this.additionalDataList.Add(new GuiHonorAction(honorAction.HonorActionDefinition, GuiHonorAction.ReadOnlyTooltipClassSimple));
                    }
                }
            }
        }

        for (int i = 0; i < this.garrisons.Count; i++)
        {
            var fleet = this.garrisons[i] as Fleet;
            // Adds a single intercepted row, however many fleets were intercepted.
            if (fleet != null && fleet.HasBeenIntercepted)
            {
                this.additionalDataList.Add(new GuiFleetStatus(GuiFleetStatus.FleetStatusIntercepted, false));
                break;
            }
        }

        // Uses the largest CachedVisionStrength among fleets; when none is above zero, no vision
        // row is added.
        int maxVisionStrength = 0;
        for (int i = 0; i < this.garrisons.Count; i++)
        {
            var fleet = this.garrisons[i] as Fleet;
            if (fleet != null && fleet.CachedVisionStrength > maxVisionStrength)
            {
                maxVisionStrength = fleet.CachedVisionStrength;
            }
        }
        
        if (maxVisionStrength > 0)
        {
            this.additionalDataList.Add(new GuiFleetStatus(GuiFleetStatus.FleetStatusVisionStrength + maxVisionStrength, false));
        }

        if (this.additionalDataList.Count > 0)
        {
            this.AdditionalDatasTable.Visible = true;
            // Reserves one child per row, fills each through RefreshFleetAdditionalDataItem, then
            // lays them out.
            this.AdditionalDatasTable.ReserveChildren(this.additionalDataList.Count, this.AdditionalDataItemPrefab, "AdditionalDataItem");
            this.AdditionalDatasTable.RefreshChildrenIList(this.additionalDataList, this.RefreshFleetAdditionalDataItem);
            this.AdditionalDatasTable.ArrangeChildren(false);
        }
        else
        {
            this.AdditionalDatasTable.Visible = false;
        }
    }

    /// <summary>
    /// An AgeTable.RefreshTableObject event handler.
    /// </summary>
    protected void RefreshFleetAdditionalDataItem(AgeTransform item, GuiWrapper data, int index)
    {
        var guiData = data as GuiWrapper;
            
        // Items without a FleetAdditionalDataItem component are left as they are.
        var additionalDataItem = item.GetComponent<FleetAdditionalDataItem>();
        if (additionalDataItem != null)
        {
            additionalDataItem.Refresh(guiData);
        }
    }

    /// <summary>
    /// Only invisible fleets matter here. If any has its invisibility detected, the modifiers on
    /// the background and label are started. If such a fleet is only exposed to the player, they
    /// are reset with different flags. Otherwise they get a plain reset.
    /// </summary>
    private void RefreshLozengeColors()
    {
        bool invisibleShips = false;
        bool detectedInvisibleShips = false;
        for (int i = 0; i < this.garrisons.Count; i++)
        {
            var fleet = this.garrisons[i] as Fleet;
            if (fleet == null)
            {
                continue;
            }

            if (!fleet.IsInvisible)
            {
                continue;
            }

            if (fleet.InvisibilityDetected)
            {
                invisibleShips = true;
                detectedInvisibleShips = true;
            }
            else if (Gui.PlayerEmpire != null && fleet.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Exposed)
            {
                invisibleShips = true;
            }
        }

        // Update feedback.
        if (invisibleShips)
        {
            if (detectedInvisibleShips)
            {
                this.LozengeBackground.AgeTransform.StartAllModifiers(true);
                this.ShipCountLabel.AgeTransform.StartAllModifiers(true);
            }
            else
            {
                this.LozengeBackground.AgeTransform.ResetAllModifiers(false, true);
                this.ShipCountLabel.AgeTransform.ResetAllModifiers(false, true);
            }
        }
        else
        {
            this.LozengeBackground.AgeTransform.ResetAllModifiers();
            this.ShipCountLabel.AgeTransform.ResetAllModifiers();
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// Does nothing when no Tooltip is assigned.
    /// </summary>
    private void SetupTooltip()
    {
        if (this.Tooltip != null)
        {
            this.SetupTooltip(this.Tooltip);
        }
    }

    /// <summary>
    /// RequireReceiver makes Unity report an error if no component on the target has a method named
    /// OnActivateMethod.
    /// </summary>
    private void OnClickCb(GameObject sender = null)
    {
        if (this.OnActivateObject != null)
        {
            this.OnActivateObject.SendMessage(this.OnActivateMethod, this.gameObject, SendMessageOptions.RequireReceiver);
            Gui.PlaySound(4244732026u);
        }
    }

    #endregion
}
