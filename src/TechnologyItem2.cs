/*
 * Draws one technology node of a zoomable research tree. The node shows a state colour, its place
 * in the research queue, a progress gauge, the turns left, an affinity badge, an omniscience cost
 * marker and a radial fan of unlock icons. Bind prepares the interactive tree node and
 * BindAsHelper prepares a passive copy that reports toggles to a helper object. Both go through
 * CommonBind, which filters unlocks by the empire's prerequisites and picks the disk or hexagon
 * layout. Refresh works only after Bind, because it reads the shared queue list, and it sets the
 * VisibleByDefinition flag that UpdateVisibility later reads for culling.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

using System;
using System.Collections.Generic;
using UnityEngine;

public class TechnologyItem2 : GuiBehaviour
{
    /// <summary>
    /// Node side length in normalized zoom units. SetPosition subtracts half of it (6) so that its
    /// x and y name the node centre, and BindTechnologyUnlock uses it as the inner radius of the
    /// unlock ring.
    /// </summary>
    public const float TechnologyNormalizedSize = 12f;
    public const float UnlockAngleSpread = 45f;
    public const float GaugeJitterAngle = 3f;
    /// <summary>
    /// Smallest scale of the cost-modifier icon in RefreshCost. Adding the full 0.65 ratio term
    /// gives 1.25, which equals MaxGainScale.
    /// </summary>
    public const float MinGainScale = 0.6f;
    public const float MaxGainScale = 1.25f;
    public const float UnlockArcAngle = 45f;

    /// <summary>
    /// Each prefix is joined with a state name to form a colour key, for example
    /// TechnologyState2Background plus Queued.
    /// </summary>
    public static readonly string TechnologyStateBackgroundPrefix = "TechnologyState2Background";
    public static readonly string TechnologyStateIconPrefix = "TechnologyState2Icon";
    /// <summary>
    /// Static flags shared by every item. DisplayUnlocks gates the unlock fan and its hover fades.
    /// ContainerNewlyShown makes the in-progress item pulse in RefreshAnims. Dragging makes
    /// OnToggleCb undo a toggle instead of acting on it.
    /// </summary>
    public static bool DisplayUnlocks = true;
    public static bool ContainerNewlyShown;
    public static bool Dragging;

    [Header("Common")]
    public AgeControlToggle Toggle;
    public AgeTooltip Tooltip;
    public AgeTransform FirstInQueueGroup;
    public AgePrimitiveArc PulseCircle1;
    public AgePrimitiveArc PulseCircle2;
    public AgeTransform BlinkingFrame;
    public GuiValueObserverMultiplier ZoomMultiplier;
    public GuiHighlightBaseTarget HighlightTarget;

    [Header("NormalGroup")]
    public AgeTransform NormalTechnologyGroup;
    public AgePrimitive MainDisk;
    public AgeTransform OuterCircle;
    public AgeTransform Hover;

    [Header("JuggernautGroup")]
    public AgeTransform JuggernautTechnologyGroup;
    public AgeTransform JuggernautGroupMask;
    public AgePrimitive MainHexagon;
    public AgeTransform OuterHexagon;
    public AgeTransform HexagonHover;

    [Header("MinimizedGroup")]
    public AgeTransform MinimizedGroup;
    public AgePrimitiveImage MinimalTechnologyImage;

    [Header("DetailedGroup")]
    public AgeTransform DetailedGroup;
    public AgeTransform TitleGroup;
    public AgePrimitiveLabel TitleLabel;

    [Header("DetailedGroup - Queue & Progress")]
    public AgeTransform PositionInQueueGroup;
    public AgePrimitiveLabel PositionInQueueLabel;
    public AgePrimitiveImage TechnologyImage;
    public AgePrimitiveSector ProgressGauge;
    public AgePrimitiveSector HexagonProgressGauge;
    public AgeTransform TurnsGroup;
    public AgePrimitiveLabel TurnsLabel;

    [Header("DetailedGroup - Suggestion")]
    public AgeTransform TopSuggestionGroup;
    public AgeTransform BottomSuggestionGroup;
    public AgePrimitiveLabel BottomSuggestionTitle;
    public AgeTooltip BottomSuggestionTooltip;

    [Header("DetailedGroup - Affinity")]
    public AgeTransform AffinityGroup;
    public AgeTooltip AffinityTooltip;
    public AgePrimitiveImage AffinityIcon;

    [Header("DetailedGroup - Cost Modifiers")]
    public AgeTransform CostModifierGroup;
    public AgeTransform CostModifierReduced;
    public AgeTransform CostModifierIncreased;

    [Header("DetailedGroup - Unlocks")]
    public AgeTransform TechnologyUnlocksContainer;
    public Transform TechnologyUnlockItemPrefab;
    public AgeTransform TechnologyUnlockArcsContainer;
    public Transform TechnologyUnlockArcPrefab;
    public AudioMaterial TechnologyDiscoveredAudioMaterial;
    public AgeControlHoverArea TechnologyUnlocksHover;

    /// <summary>
    /// BindUnlocks sets these when it hides an unlock because of an inverted faction prerequisite,
    /// and CommonBind turns them into affinity badge names.
    /// </summary>
    private bool hasFailedMappingUnlocks;
    private bool hasFailedGameplayUnlocks;
    /// <summary>
    /// True only for the Refresh in which the state first becomes Researched, so the discovery
    /// pulse and sound fire once.
    /// </summary>
    private bool newlyResearched;
    /// <summary>
    /// Zero-based index in the shared queue, or -1 when the technology is not queued.
    /// </summary>
    private int positionInQueue;
    /// <summary>
    /// Cost and stock for the progress gauge. ComputeTechnologyState resets them to 1 and 0 before
    /// each read, so the ratio always has a nonzero divisor.
    /// </summary>
    private float cost;
    private float stock;
    /// <summary>
    /// Layout of the unlock fan. With an odd count the left side gets the extra item. The two
    /// angles are start values that BindTechnologyUnlock reads and then advances.
    /// </summary>
    private bool offUnlocksNumber;
    private int leftUnlocksNumber;
    private int rightUnlocksNumber;
    private float leftUnlockAngle;
    private float rightUnlockAngle;
    /// <summary>
    /// Unlocks that passed the prerequisite check. Only these are laid out, and only these are
    /// passed to FillAffinityNames.
    /// </summary>
    private readonly List<GuiUnlock> availableGuiUnlocks = new List<GuiUnlock>();
    private List<string> affinityNames = new List<string>();
    private string turnValue = string.Empty;

    /// <summary>
    /// After Refresh this includes the queue override: the queue head reads InProgress and later
    /// entries read Queued, whatever the department reports.
    /// </summary>
    public ScienceConstructibleElement.State TechnologyState { get; private set; }

    public GuiTechnology2 GuiTechnology { get; private set; }

    /// <summary>
    /// Written by RefreshVisibilityByDefinition and read by UpdateVisibility, which hides the item
    /// whenever this is false.
    /// </summary>
    public bool VisibleByDefinition { get; set; }

    /// <summary>
    /// Owned by the caller and shared across items. Index 0 counts as the technology now in
    /// research.
    /// </summary>
    private List<GuiTechnology2> GuiTechnologiesQueue { get; set; }

    private DepartmentOfScience DepartmentOfScience { get; set; }

    private ITechnologyItemClient Client { get; set; }

    private GameObject HelperClient { get; set; }

    /// <summary>
    /// Binds the zoom controller to this item's multiplier and to the blenders of the detailed,
    /// minimized and juggernaut-mask groups, so each one follows the zoom level. Client must be set
    /// when HighlightTarget exists, because its frame override is read from it.
    /// </summary>
    public void Bind(GuiTechnology2 guiTechnology, List<GuiTechnology2> guiTechnologiesQueue, DepartmentOfScience departmentOfScience, ITechnologyItemClient client, GuiValueController zoomController)
    {
        this.CommonBind(guiTechnology, departmentOfScience);
        this.ZoomMultiplier.Bind(zoomController);
        this.TechnologyUnlocksHover.GetComponent<GuiValueObserverMultiplier>().Bind(zoomController);
        this.DetailedGroup.GetComponent<GuiValueObserverBlender>().Bind(zoomController);
        this.MinimizedGroup.GetComponent<GuiValueObserverBlender>().Bind(zoomController);
        this.JuggernautGroupMask.GetComponent<GuiValueObserverBlender>().Bind(zoomController);
        this.GuiTechnologiesQueue = guiTechnologiesQueue;
        this.Client = client;
        if (this.HighlightTarget != null)
        {
            this.HighlightTarget.FrameOverride = this.Client.HighlightFrameOverride;
            // Registers the highlight under the technology definition name, so highlight requests
            // can find this node by that name.
            this.HighlightTarget.Specify((string)guiTechnology.TechnologyDefinition.Name);
        }
        this.BlinkingFrame.Visible = false;
    }

    /// <summary>
    /// Sets the state and colours directly instead of calling Refresh, which needs the queue and
    /// client that this path does not set. The state here is the raw department state, with no
    /// queue override.
    /// </summary>
    public void BindAsHelper(GuiTechnology2 guiTechnology, DepartmentOfScience departmentOfScience, GameObject client)
    {
        this.CommonBind(guiTechnology, departmentOfScience);
        // Sends clicks to OnToggleHelperCb, which forwards them to the helper object instead of an
        // ITechnologyItemClient.
        this.Toggle.OnSwitchMethod = "OnToggleHelperCb";
        this.HelperClient = client;
        this.TechnologyState = this.DepartmentOfScience.GetTechnologyState(this.GuiTechnology.TechnologyDefinition);
        this.Toggle.State = false;
        this.Toggle.Enable = true;
        // Unlike RefreshStatus, the outer ring is always shown here, whatever the state.
        string colorName = TechnologyStateBackgroundPrefix + this.TechnologyState.ToString();
        if (this.GuiTechnology.TechnologyGuiElement != null && this.GuiTechnology.TechnologyGuiElement.IsJuggernautTechnology)
        {
            this.MainHexagon.TintColor = Gui.GetColor(colorName, false);
            this.OuterHexagon.Visible = true;
        }
        else
        {
            this.MainDisk.TintColor = Gui.GetColor(colorName, false);
            this.OuterCircle.Visible = true;
        }
        colorName = TechnologyStateIconPrefix + this.TechnologyState.ToString();
        this.TechnologyImage.TintColor = Gui.GetColor(colorName, false);
        this.TitleGroup.Visible = true;
        this.TechnologyUnlocksContainer.Visible = true;
        // Sets the fade modifier's first value to 1 and resets it, so the unlock fan appears fully
        // opaque without any hover.
        this.TechnologyUnlocksContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, 1f);
        this.TechnologyUnlocksContainer.ResetAllModifiers(true, false, true);
        // The turn count is built only here; Refresh never calls RefreshTurns.
        this.RefreshTurns();
    }

    /// <summary>
    /// DepartmentOfScience must be assigned before BindUnlocks, which reads its empire. BindUnlocks
    /// must run before FillAffinityNames, because it fills availableGuiUnlocks and the failure
    /// flags that the affinity logic reads.
    /// </summary>
    public void CommonBind(GuiTechnology2 guiTechnology, DepartmentOfScience departmentOfScience)
    {
        this.GuiTechnology = guiTechnology;
        this.DepartmentOfScience = departmentOfScience;
        this.TechnologyImage.Image = this.GuiTechnology.GetImage(Gui.ImageSize.Small);
        this.Tooltip.Class = this.GuiTechnology.TooltipClass;
        this.Tooltip.Target = this.GuiTechnology;
        this.Tooltip.Context = departmentOfScience.Empire;
        this.BindUnlocks();
        this.affinityNames.Clear();
        this.GuiTechnology.FillAffinityNames(this.availableGuiUnlocks, this.affinityNames);
        // Unlocks hidden by a faction prerequisite still add a badge: the player faction's
        // affinity mapping name or its gameplay trait name.
        if (this.hasFailedMappingUnlocks)
        {
            this.affinityNames.Add((string)Gui.PlayerGuiEmpire.GuiFaction.MajorGuiPopulation.Definition.AffinityMapping.Name);
        }
        if (this.hasFailedGameplayUnlocks)
        {
            this.affinityNames.Add((string)Gui.PlayerGuiEmpire.GuiFaction.AffinityGameplayTrait.Name);
        }
        this.AffinityGroup.Visible = this.affinityNames.Count > 0;
        // Prefers the gameplay-trait name and falls back to the first name. For names [Mapping,
        // Gameplay] the icon and tooltip use Gameplay.
        if (this.AffinityGroup.Visible)
        {
            string affinityName = string.Empty;
            for (int index = 0; index < this.affinityNames.Count; index++)
            {
                if ((StaticString)this.affinityNames[index] == Gui.PlayerGuiEmpire.GuiFaction.AffinityGameplayTrait.Name)
                {
                    affinityName = this.affinityNames[index];
                    break;
                }
            }
            if (string.IsNullOrEmpty(affinityName))
            {
                affinityName = this.affinityNames[0];
            }
            this.AffinityIcon.Image = Gui.GetTexture(affinityName, Gui.ImageSize.Small, null);
            this.AffinityTooltip.Content = Gui.Localize("%TechnologyItemAffinityDescription", new object[]
            {
                Gui.HighlightText(Gui.GetLocalizedTitle(affinityName, false))
            });
        }
        this.TitleLabel.Text = this.GuiTechnology.Title;
        // Sets the texture to its real pixel size; OnApplyHighDefinition does the same again when
        // the resolution scale changes.
        Gui.ForceRealTextureSize(this.TechnologyImage, true);
        // Later steps branch on NormalTechnologyGroup.Visible, so this choice also decides which
        // tint, hover and gauge RefreshStatus and RefreshQueueAndProgress update.
        if (this.GuiTechnology.TechnologyGuiElement != null && this.GuiTechnology.TechnologyGuiElement.IsJuggernautTechnology)
        {
            this.JuggernautTechnologyGroup.Visible = true;
            this.NormalTechnologyGroup.Visible = false;
        }
        else
        {
            this.JuggernautTechnologyGroup.Visible = false;
            this.NormalTechnologyGroup.Visible = true;
        }
    }

    /// <summary>
    /// Undoes Bind step by step, then runs CommonUnbind. Use UnbindAsHelper for items set up with
    /// BindAsHelper.
    /// </summary>
    public void Unbind()
    {
        if (this.HighlightTarget != null)
        {
            this.HighlightTarget.Unregister();
            this.HighlightTarget.FrameOverride = null;
        }
        this.JuggernautGroupMask.GetComponent<GuiValueObserverBlender>().Unbind();
        this.TechnologyUnlocksHover.GetComponent<GuiValueObserverMultiplier>().Unbind();
        this.MinimizedGroup.GetComponent<GuiValueObserverBlender>().Unbind();
        this.DetailedGroup.GetComponent<GuiValueObserverBlender>().Unbind();
        this.ZoomMultiplier.Unbind();
        this.CostModifierGroup.AgeTooltip.ReleaseData();
        this.CommonUnbind();
    }

    public void UnbindAsHelper()
    {
        this.CommonUnbind();
    }

    public void CommonUnbind()
    {
        // Unbinds each unlock child before references are cleared, so none keeps its unlock or
        // empire binding.
        foreach (UnlockableItem unlockableItem in this.TechnologyUnlocksContainer.GetChildren<UnlockableItem>(true))
        {
            unlockableItem.Unbind();
        }
        this.Tooltip.ReleaseData();
        // After this Refresh cannot run until the item is bound again, because nearly every
        // refresh step reads GuiTechnology and DepartmentOfScience.
        this.GuiTechnology = null;
        this.DepartmentOfScience = null;
        base.AgeTransform.Visible = false;
    }

    /// <summary>
    /// Places the node in normalized units that the multiplier scales by zoom. For x=100 and y=40
    /// the node covers 94 to 106 and 34 to 46, so its centre lands on the given point.
    /// </summary>
    public void SetPosition(float x, float y)
    {
        this.ZoomMultiplier.MultiplyX = true;
        this.ZoomMultiplier.MultiplyY = true;
        this.ZoomMultiplier.MultiplyWidth = true;
        this.ZoomMultiplier.NormalizedWidth = TechnologyNormalizedSize;
        this.ZoomMultiplier.MultiplyHeight = true;
        this.ZoomMultiplier.NormalizedHeight = TechnologyNormalizedSize;
        this.ZoomMultiplier.NormalizedX = x - 6f;
        this.ZoomMultiplier.NormalizedY = y - 6f;
        // The unlock hover area is 24 wide and 12 tall and starts 6 units left of the node, so it
        // reaches 6 units past each side of the 12-wide node.
        GuiValueObserverMultiplier hoverMultiplier = this.TechnologyUnlocksHover.GetComponent<GuiValueObserverMultiplier>();
        hoverMultiplier.MultiplyX = true;
        hoverMultiplier.MultiplyY = true;
        hoverMultiplier.MultiplyWidth = true;
        hoverMultiplier.NormalizedWidth = 24f;
        hoverMultiplier.MultiplyHeight = true;
        hoverMultiplier.NormalizedHeight = TechnologyNormalizedSize;
        hoverMultiplier.NormalizedX = -6f;
        hoverMultiplier.NormalizedY = 0f;
    }

    /// <summary>
    /// The order matters. ComputeTechnologyState fills the state, queue index, cost, stock and
    /// newlyResearched, and the later steps read those values.
    /// </summary>
    public void Refresh()
    {
        this.ComputeTechnologyState();
        this.RefreshStatus();
        this.RefreshQueueAndProgress();
        this.RefreshCost();
        this.RefreshAnims();
        this.RefreshVisibilityByDefinition();
    }

    public void UpdateVisibility()
    {
        if (!this.VisibleByDefinition)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        // Culling: an item whose global rect falls fully off screen is hidden even if visible by
        // definition.
        if (!new Rect(0f, 0f, (float)Screen.width, (float)Screen.height).Overlaps(base.AgeTransform.GetGlobalPosition()))
        {
            base.AgeTransform.Visible = false;
            return;
        }
        base.AgeTransform.Visible = true;
        // A pulse circle whose fade has reached zero alpha is hidden until AnimatePulseCircle
        // shows it again.
        if (this.PulseCircle1.AgeTransform.Alpha == 0f)
        {
            this.PulseCircle1.AgeTransform.Visible = false;
        }
        if (this.PulseCircle2.AgeTransform.Alpha == 0f)
        {
            this.PulseCircle2.AgeTransform.Visible = false;
        }
    }

    public void UpdateSuggestionTop(bool suggested)
    {
        if (this.TopSuggestionGroup != null)
        {
            this.TopSuggestionGroup.Visible = suggested;
        }
    }

    public void UpdateSuggestionBottom(Cyrotor.Unity.Gui.GuiElement guiElement)
    {
        // Runs only when both bottom-suggestion widgets are assigned; guiElement is then read for
        // its title and description.
        if (this.BottomSuggestionTitle != null && this.BottomSuggestionTooltip != null)
        {
            this.BottomSuggestionTitle.Text = guiElement.Title;
            this.BottomSuggestionTooltip.Content = guiElement.Description;
        }
    }

    public void FocusTechnology()
    {
        this.AnimatePulseCircle(this.PulseCircle1, Color.yellow, this.TechnologyDiscoveredAudioMaterial);
        this.AnimatePulseCircle(this.PulseCircle2, Color.yellow, this.TechnologyDiscoveredAudioMaterial);
    }

    protected override void Awake()
    {
        base.Awake();
        // Replaces whatever was assigned in the inspector with the multiplier component on this
        // same object.
        this.ZoomMultiplier = base.GetComponent<GuiValueObserverMultiplier>();
    }

    private void AnimatePulseCircle(AgePrimitiveArc circle, Color color, AudioMaterial audioMaterial = null)
    {
        circle.AgeTransform.Visible = true;
        circle.TintColor = color;
        // Resets before starting, so a pulse that is still running restarts from the beginning.
        // The sound plays once for each call that passes one.
        circle.AgeTransform.ResetAllModifiers(true, false, true);
        circle.AgeTransform.StartAllModifiers(true, false);
        if (audioMaterial != null)
        {
            Gui.PlaySound(audioMaterial);
        }
    }

    /// <summary>
    /// Keeps an unlock unless it provides prerequisites and those fail for UnlockAvailability, so
    /// unlocks without prerequisites are always kept. For a dropped unlock, the first prerequisite
    /// that is both inverted and flagged Faction sets exactly one failure flag. A dropped unlock
    /// with no such prerequisite sets neither flag.
    /// </summary>
    private void BindUnlocks()
    {
        this.availableGuiUnlocks.Clear();
        this.hasFailedMappingUnlocks = false;
        this.hasFailedGameplayUnlocks = false;
        for (int index = 0; index < this.GuiTechnology.TechnologyUnlocks.Count; index++)
        {
            GuiUnlock guiUnlock = this.GuiTechnology.TechnologyUnlocks[index];
            IPrerequisiteProvider prerequisiteProvider = guiUnlock.Unlock as IPrerequisiteProvider;
            if (prerequisiteProvider != null && !PrerequisiteHelper.CheckPrerequisites(this.DepartmentOfScience.Empire.SimulationObject, prerequisiteProvider, ConstructionFlags.UnlockAvailability))
            {
                if (prerequisiteProvider.Prerequisites != null)
                {
                    for (int prerequisiteIndex = 0; prerequisiteIndex < prerequisiteProvider.Prerequisites.Length; prerequisiteIndex++)
                    {
                        Prerequisite prerequisite = prerequisiteProvider.Prerequisites[prerequisiteIndex];
                        if (prerequisite.Inverted && prerequisite.HasFlag("Faction"))
                        {
                            // Content that names AffinityGameplay marks the gameplay trait; any
                            // other faction content marks the population mapping.
                            if (prerequisite.PrerequisiteContent.Contains("AffinityGameplay"))
                            {
                                this.hasFailedGameplayUnlocks = true;
                            }
                            else
                            {
                                this.hasFailedMappingUnlocks = true;
                            }
                            break;
                        }
                    }
                }
            }
            else
            {
                this.availableGuiUnlocks.Add(guiUnlock);
            }
        }
        // Centres each side of the fan on 270 or 90 degrees in steps of 45. With 5 unlocks, left
        // gets 3 with start angle 270+45=315 and right gets 2 with start angle 90-22.5=67.5. Even
        // indices then land at 315, 270 and 225, and odd indices at 67.5 and 112.5.
        this.offUnlocksNumber = this.availableGuiUnlocks.Count % 2 == 1;
        this.leftUnlocksNumber = this.availableGuiUnlocks.Count / 2 + (this.offUnlocksNumber ? 1 : 0);
        this.rightUnlocksNumber = this.availableGuiUnlocks.Count / 2;
        this.leftUnlockAngle = 270f + 22.5f * (this.leftUnlocksNumber - 1);
        this.rightUnlockAngle = 90f - 22.5f * (this.rightUnlocksNumber - 1);
        // RefreshChildrenIList calls BindTechnologyUnlock for each unlock with its index. That
        // callback reads the angles computed just above, so these steps must stay in this order.
        this.TechnologyUnlocksContainer.ReserveChildren(this.availableGuiUnlocks.Count, this.TechnologyUnlockItemPrefab, "TechnologyUnlock");
        this.TechnologyUnlocksContainer.RefreshChildrenIList<GuiUnlock>(this.availableGuiUnlocks, new AgeTransform.RefreshTableItem<GuiUnlock>(this.BindTechnologyUnlock));
    }

    private void ComputeTechnologyState()
    {
        ScienceConstructibleElement.State state = this.DepartmentOfScience.GetTechnologyState(this.GuiTechnology.TechnologyDefinition);
        // Compares against the previous TechnologyState, so the assignment at the end of this
        // method must stay last.
        this.newlyResearched = state == ScienceConstructibleElement.State.Researched && this.TechnologyState != ScienceConstructibleElement.State.Researched;
        this.positionInQueue = -1;
        for (int index = 0; index < this.GuiTechnologiesQueue.Count; index++)
        {
            if (this.GuiTechnologiesQueue[index] == this.GuiTechnology)
            {
                // The queue overrides the department state: the head shows InProgress and every
                // later entry shows Queued.
                if (index == 0)
                {
                    state = ScienceConstructibleElement.State.InProgress;
                }
                else
                {
                    state = ScienceConstructibleElement.State.Queued;
                }
                this.positionInQueue = index;
                break;
            }
        }
        this.cost = 1f;
        this.stock = 0f;
        if (this.GuiTechnology.Construction != null)
        {
            this.GuiTechnology.GetCostAndStock(out this.cost, out this.stock);
            // A zero cost becomes 1 of 1, which draws a full gauge and avoids dividing by zero.
            if (this.cost == 0f)
            {
                this.cost = 1f;
                this.stock = 1f;
            }
        }
        this.TechnologyState = state;
    }

    private void RefreshStatus()
    {
        // The toggle is on while the technology is queued or in progress. It is also clickable
        // when Available, so an available technology can be queued.
        this.Toggle.State = this.TechnologyState == ScienceConstructibleElement.State.Queued || this.TechnologyState == ScienceConstructibleElement.State.InProgress;
        this.Toggle.Enable = this.TechnologyState == ScienceConstructibleElement.State.InProgress || this.TechnologyState == ScienceConstructibleElement.State.Queued || this.TechnologyState == ScienceConstructibleElement.State.Available;
        string colorName = TechnologyStateBackgroundPrefix + this.TechnologyState.ToString();
        if (this.NormalTechnologyGroup.Visible)
        {
            this.Hover.Visible = this.Toggle.Enable;
            this.MainDisk.TintColor = Gui.GetColor(colorName, false);
            this.OuterCircle.Visible = this.TechnologyState == ScienceConstructibleElement.State.Available || this.TechnologyState == ScienceConstructibleElement.State.Queued || this.TechnologyState == ScienceConstructibleElement.State.InProgress;
        }
        else
        {
            this.HexagonHover.Visible = this.Toggle.Enable;
            this.MainHexagon.TintColor = Gui.GetColor(colorName, false);
            this.OuterHexagon.Visible = this.TechnologyState == ScienceConstructibleElement.State.Available || this.TechnologyState == ScienceConstructibleElement.State.Queued || this.TechnologyState == ScienceConstructibleElement.State.InProgress;
        }
        colorName = TechnologyStateIconPrefix + this.TechnologyState.ToString();
        this.TechnologyImage.TintColor = Gui.GetColor(colorName, false);
        this.MinimalTechnologyImage.TintColor = this.TechnologyImage.TintColor;
        // The title is hidden for Researched, NotAvailable and Disabled nodes.
        this.TitleGroup.Visible = this.TechnologyState != ScienceConstructibleElement.State.Researched && this.TechnologyState != ScienceConstructibleElement.State.NotAvailable && this.TechnologyState != ScienceConstructibleElement.State.Disabled;
        this.TechnologyUnlocksContainer.Visible = DisplayUnlocks;
        this.TechnologyUnlockArcsContainer.Visible = DisplayUnlocks;
        if (DisplayUnlocks)
        {
            // Researched or disabled nodes keep their fan faded out (start alpha 0) and enable the
            // hover area, so hovering reveals it. Other nodes show the fan at full alpha and need
            // no hover.
            if (this.TechnologyState == ScienceConstructibleElement.State.Researched || this.TechnologyState == ScienceConstructibleElement.State.Disabled)
            {
                this.TechnologyUnlocksHover.AgeTransform.Enable = true;
                this.TechnologyUnlocksContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, 0f);
                this.TechnologyUnlockArcsContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, 0f);
            }
            else
            {
                this.TechnologyUnlocksHover.AgeTransform.Enable = false;
                this.TechnologyUnlocksContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, 1f);
                this.TechnologyUnlockArcsContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, 1f);
            }
            // Resetting applies the new start alpha at once, without animating to it.
            this.TechnologyUnlocksContainer.ResetAllModifiers(true, false, true);
            this.TechnologyUnlockArcsContainer.ResetAllModifiers(true, false, true);
        }
    }

    private void RefreshQueueAndProgress()
    {
        // The label shows a one-based position: queue index 2 reads as 3.
        this.PositionInQueueGroup.Visible = this.positionInQueue >= 0 && (this.TechnologyState == ScienceConstructibleElement.State.Queued || this.TechnologyState == ScienceConstructibleElement.State.InProgress);
        this.PositionInQueueLabel.Text = (this.positionInQueue + 1).ToString();
        // The gauge shows for in-progress items and for unresearched ones with a positive cost.
        // The gauge for the unused shape is hidden.
        bool showProgress = this.TechnologyState == ScienceConstructibleElement.State.InProgress || (this.TechnologyState != ScienceConstructibleElement.State.Researched && this.cost > 0f);
        if (this.NormalTechnologyGroup.Visible)
        {
            this.HexagonProgressGauge.AgeTransform.Parent.Visible = false;
            this.ProgressGauge.AgeTransform.Visible = showProgress;
            if (this.ProgressGauge.AgeTransform.Visible && this.cost > 0f)
            {
                // Maps the stock ratio to an arc angle: a stock of 30 out of 120 gives 90 degrees.
                float angle = 360f * (this.stock / this.cost);
                this.ProgressGauge.MinAngle = 0f;
                this.ProgressGauge.MaxAngle = angle;
            }
        }
        else
        {
            this.ProgressGauge.AgeTransform.Visible = false;
            this.HexagonProgressGauge.AgeTransform.Parent.Visible = showProgress;
            if (this.HexagonProgressGauge.AgeTransform.Parent.Visible && this.cost > 0f)
            {
                float angle = 360f * (this.stock / this.cost);
                this.HexagonProgressGauge.MinAngle = 0f;
                this.HexagonProgressGauge.MaxAngle = angle;
            }
        }
    }

    /// <summary>
    /// Under omniscience, the summed descriptor values are a cost fraction: 0.2 gives 80 percent
    /// and shows the reduced icon. The icon scale is 0.6 + 0.65 * min(|80-100|/50, 1) = 0.86, and a
    /// deviation of 50 points or more reaches 1.25. A negative sum shows the increased icon.
    /// </summary>
    private void RefreshCost()
    {
        float costPercent = 100f;
        if (this.DepartmentOfScience.HasOmniscience && this.TechnologyState != ScienceConstructibleElement.State.Researched && this.TechnologyState != ScienceConstructibleElement.State.NotAvailable)
        {
            float reduction = 0f;
            OmniscienceInfo omniscienceInfo = new OmniscienceInfo(Gui.PlayerEmpire, this.GuiTechnology.TechnologyDefinition);
            if (omniscienceInfo.Descriptor != null)
            {
                SimulationModifierDescriptor[] modifierDescriptors = omniscienceInfo.Descriptor.SimulationModifierDescriptors;
                if (modifierDescriptors != null)
                {
                    for (int index = 0; index < modifierDescriptors.Length; index++)
                    {
                        reduction += modifierDescriptors[index].ComputeValue((SimulationObject)Gui.PlayerEmpire, (SimulationObject)Gui.PlayerEmpire, SimulationPropertyRefreshContext.GetContext(-1));
                    }
                }
            }
            float reductionPercent = reduction * 100f;
            costPercent = 100f - reductionPercent;
            // The tooltip target changes only when a reduction exists. Otherwise it keeps whatever
            // target it had before.
            if (reduction != 0f)
            {
                this.CostModifierGroup.AgeTooltip.Target = omniscienceInfo;
            }
        }
        if (costPercent != 100f)
        {
            this.CostModifierGroup.Visible = true;
            this.CostModifierReduced.Visible = costPercent < 100f;
            this.CostModifierIncreased.Visible = costPercent > 100f;
            float ratio = Mathf.Clamp(Mathf.Abs(costPercent - 100f) / 50f, 0f, 1f);
            float scale = MinGainScale + ratio * 0.65f;
            this.CostModifierReduced.UniformScale = scale;
            this.CostModifierIncreased.UniformScale = scale;
        }
        else
        {
            this.CostModifierGroup.Visible = false;
        }
    }

    private void RefreshTurns()
    {
        int remainingTurns = this.DepartmentOfScience.GetTechnologyRemainingTurn(this.GuiTechnology.TechnologyDefinition);
        // A negative value or int.MaxValue is shown as the infinite token instead of a number.
        if (remainingTurns >= 0 && remainingTurns < int.MaxValue)
        {
            this.turnValue = string.Format("{0}[turnColored]", remainingTurns);
        }
        else
        {
            this.turnValue = "[infinite][turnColored]";
        }
        // Measures the text with the label's font and adds its margins, then shifts left by half
        // that width to centre the group. The text is measured before it is assigned to the label.
        this.TurnsGroup.Width = this.TurnsLabel.AgeTransform.PixelMarginLeft + this.TurnsLabel.Font.ComputeTextWidth(this.turnValue, this.TurnsLabel.UsedSize, this.TurnsLabel.ForceCaps, true) + this.TurnsLabel.AgeTransform.PixelMarginRight;
        this.TurnsGroup.PixelOffsetLeft = -0.5f * this.TurnsGroup.Width;
        this.TurnsLabel.AgeTransform.ComputeExtents(0f, 0f);
        this.TurnsLabel.Text = this.turnValue;
    }

    private void RefreshAnims()
    {
        // A newly researched node pulses both circles in the researched colour with the discovery
        // sound.
        if (this.newlyResearched)
        {
            this.AnimatePulseCircle(this.PulseCircle1, Gui.GetColor(TechnologyStateIconPrefix + ScienceConstructibleElement.State.Researched.ToString(), false), this.TechnologyDiscoveredAudioMaterial);
            this.AnimatePulseCircle(this.PulseCircle2, Gui.GetColor(TechnologyStateIconPrefix + ScienceConstructibleElement.State.Researched.ToString(), false), this.TechnologyDiscoveredAudioMaterial);
        }
        if (this.TechnologyState == ScienceConstructibleElement.State.InProgress)
        {
            // The in-progress node pulses only when the container has just been shown. Its
            // first-in-queue marker shows and restarts on every refresh.
            if (ContainerNewlyShown)
            {
                this.AnimatePulseCircle(this.PulseCircle1, Gui.GetColor(TechnologyStateIconPrefix + ScienceConstructibleElement.State.InProgress.ToString(), false), null);
                this.AnimatePulseCircle(this.PulseCircle2, Gui.GetColor(TechnologyStateIconPrefix + ScienceConstructibleElement.State.InProgress.ToString(), false), null);
            }
            this.FirstInQueueGroup.Visible = true;
            this.FirstInQueueGroup.StartAllModifiers(true, true);
        }
        else
        {
            this.FirstInQueueGroup.Visible = false;
        }
    }

    private void RefreshVisibilityByDefinition()
    {
        this.VisibleByDefinition = true;
        // A node whose Discard prerequisites fail is hidden for good, and the visibility rule
        // below is skipped.
        if (!PrerequisiteHelper.CheckPrerequisites((SimulationObject)this.DepartmentOfScience.Empire, this.GuiTechnology.TechnologyDefinition, ConstructionFlags.Discard))
        {
            this.VisibleByDefinition = false;
            return;
        }
        // VisibleWhenUnlocked technologies stay hidden until they are researched.
        if (this.GuiTechnology.TechnologyDefinition.Visibility == TechnologyDefinitionVisibility.VisibleWhenUnlocked && this.TechnologyState != ScienceConstructibleElement.State.Researched)
        {
            this.VisibleByDefinition = false;
        }
    }

    /// <summary>
    /// Even indices go on the left side and walk down in 45-degree steps; odd indices go on the
    /// right side and walk up. At upscale factor 1 the inner radius is 12, each item is 24 square,
    /// and the outer radius is 12+24-2=34.
    /// </summary>
    private void BindTechnologyUnlock(AgeTransform tableItem, GuiUnlock guiUnlock, int index)
    {
        UnlockableItem unlockableItem = tableItem.GetComponent<UnlockableItem>();
        unlockableItem.Bind(guiUnlock, this.DepartmentOfScience.Empire as Empire);
        float angle = index % 2 == 0 ? this.leftUnlockAngle : this.rightUnlockAngle;
        float innerRadius = TechnologyNormalizedSize * AgeUtils.CurrentUpscaleFactor();
        float itemSize = 24f * AgeUtils.CurrentUpscaleFactor();
        float outerRadius = innerRadius + itemSize - 2f * AgeUtils.CurrentUpscaleFactor();
        unlockableItem.SetRadialPosition(innerRadius, itemSize, outerRadius, angle, itemSize, itemSize);
        if (index % 2 == 0)
        {
            this.leftUnlockAngle -= 45f;
        }
        else
        {
            this.rightUnlockAngle += 45f;
        }
    }

    private void OnToggleCb(GameObject obj = null)
    {
        // A click that ends a drag flips the toggle back and resets its interaction, so dragging
        // the tree neither queues nor dequeues anything.
        if (!Dragging)
        {
            // In god mode, clicking an unresearched technology dequeues it if needed and then
            // posts an unlock order, with the Alt key state as the order's flag. The normal toggle
            // handling is skipped.
            if (GodGalaxyCursor.IsGuiInGodMode() && this.TechnologyState != ScienceConstructibleElement.State.Researched)
            {
                if (this.TechnologyState == ScienceConstructibleElement.State.Queued || this.TechnologyState == ScienceConstructibleElement.State.InProgress)
                {
                    this.Client.DequeueTechnology(this.GuiTechnology);
                }
                Order order = new OrderUnlockTechnology(this.DepartmentOfScience.Empire.Index, this.GuiTechnology.TechnologyDefinition.Name, Input.IsAltKeyDown());
                ((Empire)this.DepartmentOfScience.Empire).PlayerControllers.Client.PostOrder(order);
                return;
            }
            // A toggle that just turned on pulses the first circle in the Queued colour before the
            // client handles it.
            if (this.Toggle.State)
            {
                this.AnimatePulseCircle(this.PulseCircle1, Gui.GetColor(TechnologyStateIconPrefix + ScienceConstructibleElement.State.Queued.ToString(), false), null);
            }
            if (this.Client != null)
            {
                this.Client.OnToggleTechnologyItem(this);
            }
            // Marks the tooltip to be rebuilt, since the queue state it shows may have changed.
            this.Tooltip.DirtyTarget = true;
        }
        else
        {
            this.Toggle.State = !this.Toggle.State;
            this.Toggle.OnResetInteraction();
        }
    }

    private void OnToggleHelperCb(GameObject obj = null)
    {
        // Calls a method named OnToggleItem on the helper object through Unity message dispatch,
        // passing this item.
        this.HelperClient.SendMessage("OnToggleItem", this);
    }

    private void OnEnterHoverCb(GameObject obj)
    {
        if (DisplayUnlocks)
        {
            // Fades from the current alpha to 1 instead of from a fixed start, so a fade cut short
            // by leaving continues smoothly.
            this.TechnologyUnlocksContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, this.TechnologyUnlocksContainer.Alpha);
            this.TechnologyUnlocksContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(1, 1f);
            this.TechnologyUnlocksContainer.StartAllModifiers(true, false);
            this.TechnologyUnlockArcsContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, this.TechnologyUnlockArcsContainer.Alpha);
            this.TechnologyUnlockArcsContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(1, 1f);
            this.TechnologyUnlockArcsContainer.StartAllModifiers(true, false);
        }
    }

    private void OnLeaveHoverCb(GameObject obj)
    {
        if (DisplayUnlocks)
        {
            // The mirror of OnEnterHoverCb: fades from the current alpha down to 0.
            this.TechnologyUnlocksContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, this.TechnologyUnlocksContainer.Alpha);
            this.TechnologyUnlocksContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(1, 0f);
            this.TechnologyUnlocksContainer.StartAllModifiers(true, false);
            this.TechnologyUnlockArcsContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, this.TechnologyUnlockArcsContainer.Alpha);
            this.TechnologyUnlockArcsContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(1, 0f);
            this.TechnologyUnlockArcsContainer.StartAllModifiers(true, false);
        }
    }

    private void OnApplyHighDefinition(float scale)
    {
        Gui.ForceRealTextureSize(this.TechnologyImage, true);
    }

    /// <summary>
    /// Tooltip data for the cost-modifier marker: a title key, a description and at most one
    /// simulation descriptor. RefreshCost sums that descriptor's modifiers to get the cost change.
    /// </summary>
    private class OmniscienceInfo : ITitleProvider, IDescriptionProvider, IDescriptorEffectProvider
    {
        public OmniscienceInfo(Empire empire, TechnologyDefinition technologyDefinition)
        {
            var departmentOfScience = empire.GetAgency<DepartmentOfScience>();
            Game.AssertNotNull(departmentOfScience);
            // The constructor picks exactly one description. A technology tagged for no
            // omniscience gets the disabled text. A researched technology gets the count of
            // empires that know it. One with no descriptor gets the none text. One with a
            // descriptor that no empire knows gets the monopoly text, and any other gets the short
            // count text. Only the last two cases keep a descriptor.
            if (technologyDefinition.Tags.Contains(ConstructibleTags.TagNoOmniscience))
            {
                Description = "%PanelFeatureOmniscienceBonusDisabledDescription";
                this.Descriptor = null;
            }
            else
            {
                // The number of empires that have this technology, shown against the number of
                // major empires in the game.
                int knowingEmpiresCount = global::DepartmentOfScience.GetEmpiresTechnologyUnlocks(technologyDefinition.Name);
                if (departmentOfScience.GetTechnologyState(technologyDefinition) == ScienceConstructibleElement.State.Researched)
                {
                    Description = Gui.Localize("%PanelFeatureOmniscienceBonusShortDescription", new object[]
                    {
                        knowingEmpiresCount,
                        Gui.Game.MajorEmpiresCount
                    });
                    this.Descriptor = null;
                }
                else
                {
                    SimulationDescriptor omniscienceDescriptor = departmentOfScience.GetOmniscienceDescriptor(technologyDefinition);
                    if (omniscienceDescriptor == null)
                    {
                        Description = Gui.Localize("%PanelFeatureOmniscienceBonusNoneDescription", new object[]
                        {
                            knowingEmpiresCount,
                            Gui.Game.MajorEmpiresCount
                        });
                        this.Descriptor = null;
                    }
                    else
                    {
                        this.Descriptor = omniscienceDescriptor;
                        if (knowingEmpiresCount == 0)
                        {
                            Description = Gui.Localize("%PanelFeatureOmniscienceBonusMonopolyShortDescription");
                        }
                        else
                        {
                            Description = Gui.Localize("%PanelFeatureOmniscienceBonusShortDescription", new object[]
                            {
                                knowingEmpiresCount,
                                Gui.Game.MajorEmpiresCount
                            });
                        }
                    }
                }
            }
        }

        public string Title
        {
            get
            {
                return "%PanelFeatureOmniscienceTitle";
            }
        }

        public string Description { get; private set; }

        public SimulationDescriptor Descriptor { get; private set; }

        public StaticString DefaultClass
        {
            get { return "ClassEmpire"; }
        }

        /// <summary>
        /// Yields one descriptor when one was kept and nothing otherwise, so RefreshCost then sees
        /// no reduction.
        /// </summary>
        public IEnumerable<SimulationDescriptor> GetDescriptors()
        {
            if (this.Descriptor != null)
            {
                yield return this.Descriptor;
            }
            yield break;
        }

        /// <summary>
        /// Ignores the label and the wrap flag and always returns the title key.
        /// </summary>
        public string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
        {
            return this.Title;
        }
    }
}
