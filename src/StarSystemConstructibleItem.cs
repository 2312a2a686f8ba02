/*
 * Shows one constructible in a star system list, with its icon, title and optional role,
 * infinite-cost and festival markers, and decides whether it can be picked. Bind stores the
 * constructible, cost context and client, anchors tooltips to the client and prepares a
 * prerequisite context. RefreshContent reads that state to redraw the item, so it must run after
 * Bind. The enabled state depends first on whether instant costs are affordable and then on
 * prerequisite checks. Failures go into the constructible's FailureInfos when it provides them.
 * Unbind clears all bound state.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class StarSystemConstructibleItem : GuiBehaviour
{
    public AgeTransform RoleGroup;
    public AgePrimitiveImage RoleIcon;
    public AgeControlButton Button;
    public AgePrimitiveImage Icon;
    public AgePrimitiveLabel Title;
    public AgeTransform InfiniteGroup;
    public AgeTransform FestivalIcon;

    public IGuiConstructible GuiConstructible { get; private set; }
    public IFailureInfosProvider FailureInfosProvider { get; private set; }

    /// <summary>
    /// Taken from this GameObject in Awake. When the component is absent it stays null and
    /// highlighting is skipped.
    /// </summary>
    private GuiHighlightBaseTarget highlightTarget;
    private ICostResolutionContext costResolutionContext;
    private GameObject client;
    /// <summary>
    /// The name last passed to the highlight target, so binding the same constructible again does
    /// not specify it again. Unbind resets it, so the next bind specifies the target anew.
    /// </summary>
    private StaticString lastConstructibleName;
    private GuiStarSystemResourceImprovement guiStarSystemResourceImprovement;
    private bool useAltTitle;
    private bool forceEnabled;
    /// <summary>
    /// Reused across binds: Bind resets it to the current simulation object and Unbind empties it.
    /// </summary>
    private PrerequisiteContext prerequisiteContext = new PrerequisiteContext();

    public void Bind(IGuiConstructible guiConstructible, ICostResolutionContext costResolutionContext, GameObject client, bool useAltTitle = false, bool forceEnabled = false)
    {
        this.GuiConstructible = guiConstructible;
        this.FailureInfosProvider = guiConstructible as IFailureInfosProvider;

        this.costResolutionContext = costResolutionContext;
        this.client = client;
        this.useAltTitle = useAltTitle;
        this.forceEnabled = forceEnabled;

        AgeTransform anchor = null;
        if (this.client != null)
        {
            anchor = this.client.GetComponent<AgeTransform>();
        }

        if (this.RoleIcon != null && this.client != null)
        {
            AgeTooltip tooltipRole = this.RoleIcon.AgeTransform.AgeTooltip;
            tooltipRole.Anchor = anchor;
            tooltipRole.AnchorMode = AgeTooltipAnchorMode.HorizontalRightOutVerticalCenterIn;
        }

        if (this.InfiniteGroup != null)
        {
            AgeTooltip tooltipInfinite = this.InfiniteGroup.AgeTooltip;
            tooltipInfinite.Anchor = anchor;
            tooltipInfinite.AnchorMode = AgeTooltipAnchorMode.HorizontalRightOutVerticalCenterIn;
        }

        // The interpreter context is cleared before registering, so only the current simulation
        // object is held under the context name.
        this.prerequisiteContext.SimulationObject = costResolutionContext.SimulationObject;
        this.prerequisiteContext.InterpreterContext.Clear();
        this.prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, costResolutionContext.SimulationObject);

        if (this.highlightTarget != null && this.lastConstructibleName != guiConstructible.Name)
        {
            this.lastConstructibleName = guiConstructible.Name;

            this.highlightTarget.Specify(client.name, guiConstructible.Name);
        }

        this.guiStarSystemResourceImprovement = this.GuiConstructible as GuiStarSystemResourceImprovement;

        var colonizedStarSystem = this.costResolutionContext as ColonizedStarSystem;

        // The improvement receives the colonized system only when the cost context is one; Unbind
        // later sets it back to null.
        if (this.guiStarSystemResourceImprovement != null && colonizedStarSystem != null)
        {
            this.guiStarSystemResourceImprovement.ColonizedStarSystem = colonizedStarSystem;
        }

        if (this.FestivalIcon != null)
        {
            // Only constructibles in the festival subcategory show the festival icon, with a
            // tooltip that targets the constructible in the current cost context.
            if (this.GuiConstructible.SubCategory == PanelFeatureHisshosFestival.HisshosFestivalSubCategory)
            {
                this.FestivalIcon.Visible = true;
                this.FestivalIcon.AgeTooltip.Class = "HisshosFestival";
                this.FestivalIcon.AgeTooltip.Target = this.GuiConstructible;
                this.FestivalIcon.AgeTooltip.Context = this.costResolutionContext;
            }
            else
            {
                this.FestivalIcon.Visible = false;
            }
        }
    }

    public void Unbind()
    {
        this.lastConstructibleName = null;

        if (this.highlightTarget != null)
        {
            this.highlightTarget.Unregister();
        }

        this.AgeTransform.AgeTooltip.ReleaseData();

        if (this.guiStarSystemResourceImprovement != null)
        {
            this.guiStarSystemResourceImprovement.ColonizedStarSystem = null;
            this.guiStarSystemResourceImprovement = null;
        }

        // Failures recorded by RefreshContent are cleared so they do not stay on the constructible
        // after this item releases it.
        if (this.FailureInfosProvider != null)
        {
            this.FailureInfosProvider.FailureInfos.Clear();
        }

        this.GuiConstructible = null;
        this.FailureInfosProvider = null;
        this.costResolutionContext = null;
        this.client = null;
        this.useAltTitle = false;
        this.forceEnabled = false;
        this.prerequisiteContext.SimulationObject = null;
        this.prerequisiteContext.InterpreterContext.Clear();
    }

    public void RefreshContent()
    {
        this.Icon.Image = this.GuiConstructible.GetImage(Gui.ImageSize.Small);

        // Ship designs use their full title. Other constructibles use the localized Title, or
        // AltTitle when Bind asked for it.
        if (this.GuiConstructible is GuiShipDesign)
        {
            this.Title.Text = this.GuiConstructible.GetFullTitle(this.Title);
        }
        else
        {
            this.Title.Text = Gui.Localize(this.useAltTitle ? this.GuiConstructible.AltTitle : this.GuiConstructible.Title);
        }

        if (this.RoleGroup != null && this.RoleIcon != null)
        {
            // Hidden by default and shown only for ship designs with a non-empty role.
            this.RoleGroup.Visible = false;

            if (this.GuiConstructible is GuiShipDesign)
            {
                GuiShipDesign guiShipDesign = this.GuiConstructible as GuiShipDesign;

                if (!string.IsNullOrEmpty(guiShipDesign.Role))
                {
                    this.RoleGroup.Visible = true;

                    GuiElement role = Gui.GetGuiElement(guiShipDesign.Role);

                    this.RoleIcon.Image = Gui.GetTexture(role, Gui.ImageSize.Small);

                    AgeTooltip roleIconTooltip = this.RoleIcon.AgeTransform.AgeTooltip;

                    roleIconTooltip.Content = role.Description;
                }
            }
        }

        if (this.InfiniteGroup != null)
        {
            bool lowResource = false;
            // A single InfiniteCost among the constructible's costs shows the infinite marker; the
            // loop stops at the first one.
            for (int i = 0, count = this.GuiConstructible.Constructible.Costs.Length; i < count; ++i)
            {
                var cost = this.GuiConstructible.Constructible.Costs[i];
                if (cost is InfiniteCost)
                {
                    lowResource = true;
                    break;
                }
            }

            this.InfiniteGroup.Visible = lowResource;
        }

        this.AgeTransform.AgeTooltip.Class = this.GuiConstructible.TooltipClass;
        this.AgeTransform.AgeTooltip.Target = this.GuiConstructible;
        this.AgeTransform.AgeTooltip.Context = this.costResolutionContext;

        // Cleared on each refresh, so the list holds only the failures found by this pass.
        if (this.FailureInfosProvider != null)
        {
            this.FailureInfosProvider.FailureInfos.Clear();
        }

        // forceEnabled skips both the affordability and prerequisite checks and leaves
        // FailureInfos empty.
        if (this.forceEnabled)
        {
            this.AgeTransform.Enable = true;
        }
        else
        {
            if (this.GuiConstructible.Costs != null)
            {
                foreach (var cost in this.GuiConstructible.Costs)
                {
                    // Only instant costs and costs paid on completion are checked. The first
                    // unaffordable cost disables the item, records CannotAffordResourceCost when a
                    // provider exists, and returns. Prerequisites are then not checked, and at
                    // most one affordability failure is added.
                    if (cost.Instant || cost.InstantOnCompletion)
                    {
                        if (!DepartmentOfTheTreasury.CanAffordCost(costResolutionContext, GuiConstructible, cost))
                        {
                            if (this.FailureInfosProvider != null)
                            {
                                this.FailureInfosProvider.FailureInfos.Add(new FailureInfo(FailureFlags.CannotAffordResourceCost));
                            }

                            this.AgeTransform.Enable = false;
                            return;
                        }
                    }
                }
            }

            // With a failure provider, the overload that takes its FailureInfos records
            // prerequisite failures. Without one, the enabled state still follows the same check.
            this.AgeTransform.Enable = this.FailureInfosProvider != null ? PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(this.prerequisiteContext, this.GuiConstructible, this.GuiConstructible, this.FailureInfosProvider.FailureInfos, ConstructionFlags.EnqueuePrerequisites) : PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(this.prerequisiteContext, this.GuiConstructible, this.GuiConstructible, ConstructionFlags.EnqueuePrerequisites);

        }
    }

    protected override void Awake()
    {
        base.Awake();

        this.highlightTarget = base.GetComponent<GuiHighlightBaseTarget>();
    }

    protected override void OnDestroy()
    {
        this.highlightTarget = null;

        base.OnDestroy();
    }

    /// <summary>
    /// Sends this item so the client can read its GuiConstructible.
    /// </summary>
    private void OnClickCb(GameObject obj = null)
    {
        if(this.client != null)
        {
            this.client.SendMessage("OnClickConstructibleItem", this);
        }
    }
}
