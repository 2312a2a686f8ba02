/*
 * Shows the research tree as a zoomable wheel of quadrants, stages, technology items and links for
 * the inspected empire, and turns clicks into research orders. Load builds the quadrants, their
 * icons and the side panels once. OnPlayerEmpireChanged then binds an empire: stages first, then
 * technology items, which fill TechnologyItemByGuiTechnology and register with quadrantsByName,
 * and then links, which look both of those up. Refresh chooses which links are active, and
 * SpecificUpdate runs every frame for coasting, hover highlights, random link animation and the
 * zoom toggle. Zoom is either 1 or 4 on zoomController and is animated through
 * viewportModifierSet. Queue changes update GuiTechnologiesQueue at once and post orders, and
 * DepartmentOfScience events later rebuild that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Acts as the client of its quadrant items (sector clicks) and technology items (queue and dequeue
/// toggles), and reports through IsAccessible whether the screen may open.
/// </summary>
public class TechnologyScreen : GuiScreen, ITechnologyQuadrantClient, ITechnologyItemClient, IGameplayLockedScreen
{
	/// <summary>
	/// Unzoomed side length of the square wheel viewport in normalized units; the sums below use
	/// 782 (half 391, quarter 195.5, and 3128 at four times zoom).
	/// </summary>
	public const float ViewportNormalizedSize = 782f;

	/// <summary>
	/// The zoom controller only rests at 1 (zoomed out) or at this value (zoomed in); the per-frame
	/// checks compare against 4.
	/// </summary>
	public const float MaxZoomFactor = 4f;

	/// <summary>
	/// Duration of click-driven zoom, pan and zoom-out animations.
	/// </summary>
	public const float FastTransitionDuration = 0.3f;

	/// <summary>
	/// Delay before, and duration of, the automatic zoom-in on the first show after an empire is
	/// bound.
	/// </summary>
	public const float SlowTransitionDuration = 0.5f;

	/// <summary>
	/// Share of the last drag velocity kept for coasting, as the 0.5 factor in OnDragMoved.
	/// </summary>
	public const float SpeedInitialDampening = 0.5f;

	/// <summary>
	/// Coasting loses twice its starting speed per second, so it stops after half a second, as the
	/// factor 2 in SpecificUpdate.
	/// </summary>
	public const float SpeedDecelarationFactor = 2f;

	/// <summary>
	/// Minimum seconds between two random link animations.
	/// </summary>
	public const float LinkAnimationDelay = 0.1f;

	public Transform ResearchStatusSidePanelPrefab;

	public Transform ResearchKeySidePanelPrefab;

	public AgeTransform MainContainer;

	public AgeTransform Viewport;

	public GuiValueObserverBlender BlurMaskValueObserver;

	/// <summary>
	/// One mask per victory stage, handed out in quadrant order in Load, which asserts there are
	/// enough.
	/// </summary>
	public GuiValueObserverMultiplier[] VictoryBlurMasks;

	public Transform TechnologyQuadrantPrefab;

	public AgeTransform TechnologyQuadrantsContainer;

	public AgeTransform CenterWheel;

	public AgePrimitiveSector CenterDisk;

	public Transform TechnologyQuadrantIconPrefab;

	public AgeTransform QuadrantIconsContainer;

	public Transform TechnologyItemPrefab;

	public AgeTransform TechnologiesContainer;

	public Transform TechnologyLinkItemPrefab;

	public AgeTransform TechnologyLinksContainer;

	public AgeTransform HighlightFrame;

	public AgeTransform StageHighlightTargetsGroup;

	public GuiHighlightBaseTarget Stage0HighlightTarget;

	public TechnologyLookupPanel TechnologyLookupPanel;

	public AudioMaterial ShowScreenAudioMaterial;

	public AudioMaterial QueueTechnologyAudioMaterial;

	public AudioMaterial QueueTechnologyAtFirstPositionAudioMaterial;

	public AudioMaterial DequeueTechnologyAudioMaterial;

	private Empire privateInspectedEmpire;

	private GuiValueObserverMultiplier viewportZoomObserver;

	private GuiValueController zoomController;

	private ResearchStatusSidePanel researchStatusSidePanel;

	private ResearchKeySidePanel researchKeySidePanel;

	/// <summary>
	/// The two research side panels, shown and hidden together with the screen.
	/// </summary>
	private SidePanel[] technologyRelatedSidePanels;

	private DepartmentOfScience privateDepartmentOfScience;

	private DepartmentOfTheInterior inspectedDepartmentOfTheInterior;

	/// <summary>
	/// Viewport's first modifier set: by how the zoom methods fill it, item 0 animates X, item 1
	/// animates Y and item 2 animates zoom, with value 0 as the start and value 1 as the end.
	/// </summary>
	private AgeModifierSet viewportModifierSet;

	/// <summary>
	/// A focus request made while hidden; DefferedDoZoomIn applies and clears it after the next
	/// show.
	/// </summary>
	private GuiTechnology2 FocusedTechnology { get; set; }

	/// <summary>
	/// Reused for every link prerequisite check in Refresh; it points at the empire's simulation
	/// object only while an empire is bound.
	/// </summary>
	private PrerequisiteContext prerequisiteContext = new PrerequisiteContext();

	/// <summary>
	/// Angular width of one quadrant, 360 divided by the quadrant count, so four quadrants give 90
	/// degrees each.
	/// </summary>
	private float quadrantAngle;

	/// <summary>
	/// Half of the last drag velocity in units per second; it is the starting point of coasting and
	/// also the rate base for slowing down.
	/// </summary>
	private Vector2 maxInertialSpeed;

	/// <summary>
	/// Current coasting velocity; zero means idle, and sector clicks and forced zoom-ins are
	/// ignored while it is not zero.
	/// </summary>
	private Vector2 intertialSpeed;

	/// <summary>
	/// Filled by BindQuadrant during Load and keyed by quadrant element name; technology, link and
	/// unlock bindings index it directly and throw on an unknown name.
	/// </summary>
	private Dictionary<string, TechnologyQuadrantItem> quadrantsByName;

	/// <summary>
	/// Links made visible by the last Refresh; SpecificUpdate picks random ones from it to animate.
	/// </summary>
	private List<TechnologyLinkItem2> activeLinks;

	/// <summary>
	/// Seconds since the last link animation, reset on show and after each animation.
	/// </summary>
	private float currentTime;

	/// <summary>
	/// Set when an empire is bound so the next show ends with a delayed zoom-in on the center.
	/// </summary>
	private bool firstShow;

	/// <summary>
	/// Local copy of the pending research queue in order. The same list object is passed to every
	/// technology item and to the status side panel, so it is cleared and refilled in place rather
	/// than replaced.
	/// </summary>
	public List<GuiTechnology2> GuiTechnologiesQueue { get; private set; }

	public List<GuiTechnology2> SuggestedGuiTechnologies { get; private set; }

	/// <summary>
	/// Recreated on every empire bind and set to null on unbind; links, focus requests and unlock
	/// events look items up here.
	/// </summary>
	public Dictionary<GuiTechnology2, TechnologyItem2> TechnologyItemByGuiTechnology { get; private set; }

	public TechnologyScreenGuiElement TechnologyScreenGuiElement { get; private set; }

	public Empire InspectedEmpire
	{
		get
		{
			return this.privateInspectedEmpire;
		}
		private set
		{
			this.privateInspectedEmpire = value;
		}
	}

	/// <summary>
	/// Needs an empire to be bound, because inspectedDepartmentOfTheInterior is set only in
	/// BindInspectedEmpire.
	/// </summary>
	public bool IsAccessible
	{
		get
		{
			return this.inspectedDepartmentOfTheInterior.HomeSystemNode != null;
		}
	}

	public FailureInfo InaccessibilityFailureInfo
	{
		get
		{
			return new FailureInfo(FailureFlags.NoHomeSystem);
		}
	}

	public DepartmentOfScience InspectedDepartmentOfScience
	{
		get
		{
			return this.privateDepartmentOfScience;
		}
		// Moves the three event subscriptions from the old department to the new one; assigning
		// null, as UnbindInspectedEmpire does, detaches the handlers without attaching new ones.
		private set
		{
			if (this.privateDepartmentOfScience != null)
			{
				this.privateDepartmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
				this.privateDepartmentOfScience.TechnologyLinkUnlocked -= this.DepartmentOfScience_TechnologyLinkUnlocked;
				this.privateDepartmentOfScience.ResearchQueueChanged -= this.DepartmentOfScience_ResearchQueueChanged;
			}
			this.privateDepartmentOfScience = value;
			if (this.privateDepartmentOfScience != null)
			{
				this.privateDepartmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
				this.privateDepartmentOfScience.TechnologyLinkUnlocked += this.DepartmentOfScience_TechnologyLinkUnlocked;
				this.privateDepartmentOfScience.ResearchQueueChanged += this.DepartmentOfScience_ResearchQueueChanged;
			}
		}
	}

	public AgeTransform HighlightFrameOverride
	{
		get
		{
			return this.HighlightFrame;
		}
	}

	public ResearchKeySidePanel ResearchKeySidePanel
	{
		get
		{
			return this.researchKeySidePanel;
		}
	}

	public Dictionary<string, TechnologyQuadrantItem> QuadrantsByName
	{
		get
		{
			return this.quadrantsByName;
		}
	}

	/// <summary>
	/// When visible, the camera zooms or pans to the item at once; otherwise the request is stored
	/// and DefferedDoZoomIn applies it when the show ends. Either way the technology must have a
	/// bound item, or the dictionary lookup throws.
	/// </summary>
	public void FocusTechnology(GuiTechnology2 guiTechnology)
	{
		if (base.Visible)
		{
			this.FocusedTechnology = null;
			TechnologyItem2 item = this.TechnologyItemByGuiTechnology[guiTechnology];
			this.ForceZoomIn(item);
			item.FocusTechnology();
		}
		else
		{
			this.FocusedTechnology = guiTechnology;
		}
	}

	/// <summary>
	/// Ignored while an animation runs, an item is being dragged or the view is coasting, so clicks
	/// cannot stack animations.
	/// </summary>
	void ITechnologyQuadrantClient.OnSectorClick(TechnologyQuadrantItem item)
	{
		if (!this.viewportModifierSet.ModifiersRunning && !TechnologyItem2.Dragging && this.intertialSpeed.sqrMagnitude == 0f)
		{
			// Angles run from 0 at the top of the wheel, and the aim point sits at a quarter of
			// 782, halfway out the wheel's 391 radius. A sector spanning 0 to 90 has a center of
			// 45, so f is 45 degrees in radians and the aim is about (138.2, -138.2).
			float sectorCenterAngle = 0.5f * (item.MinAngle + item.MaxAngle);
			float f = 0.0174532924f * (90f - sectorCenterAngle);
			float aimRadius = 195.5f;
			float aimX = aimRadius * Mathf.Cos(f);
			float aimY = -aimRadius * Mathf.Sin(f);
			Vector2 aimPoint = new Vector2(aimX, aimY);
			// DoZoomIn multiplies the aim by 4 itself while DoTranslate does not, so when already
			// zoomed in the point is scaled here first.
			if (this.zoomController.CurrentValue != 4f)
			{
				this.DoZoomIn(aimPoint, 0.3f);
			}
			else
			{
				aimPoint *= 4f;
				this.DoTranslate(aimPoint, 0.3f);
			}
		}
	}

	/// <summary>
	/// The entry leaves the local queue at once for instant feedback, and the cancel order names
	/// the construction by GUID; the ResearchQueueChanged event later rebuilds the list from the
	/// real queue.
	/// </summary>
	void ITechnologyItemClient.DequeueTechnology(GuiTechnology2 guiTechnology)
	{
		Construction construction = this.InspectedDepartmentOfScience.ResearchQueue.Get(guiTechnology.TechnologyDefinition);
		if (construction == null)
		{
			Gui.LogError("Could not find technology '{0}' in the research queue", new object[]
			{
				guiTechnology.Name
			});
		}
		else
		{
			this.GuiTechnologiesQueue.Remove(guiTechnology);
			Gui.PlaySound(this.DequeueTechnologyAudioMaterial);
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			Order order = new OrderCancelResearch(activePlayerController.Empire.Index, construction.GUID);
			activePlayerController.PostOrder(order);
		}
	}

	/// <summary>
	/// The toggle already holds the newly requested state. Queuing is accepted only for an
	/// Available technology and dequeuing only for one InProgress or Queued. In both cases the
	/// toggle is disabled after the order is posted.
	/// </summary>
	void ITechnologyItemClient.OnToggleTechnologyItem(TechnologyItem2 technologyItem)
	{
		Gui.AssertNotNull(technologyItem);
		Gui.AssertNotNull(technologyItem.GuiTechnology);
		ScienceConstructibleElement.State technologyState = this.InspectedDepartmentOfScience.GetTechnologyState(technologyItem.GuiTechnology.TechnologyDefinition);
		if (technologyItem.Toggle.State && technologyState == ScienceConstructibleElement.State.Available)
		{
			this.QueueTechnology(technologyItem.GuiTechnology);
			technologyItem.Refresh();
			technologyItem.Toggle.Enable = false;
			// The tutorial event is sent only when an event service exists and an empire is bound.
			IEventService service = Services.GetService<IEventService>();
			if (service != null && this.InspectedEmpire != null)
			{
				service.Notify(new EventTutorial_TechnologySelected(this.InspectedEmpire, technologyItem.GuiTechnology.TechnologyDefinition.Name));
			}
		}
		else if (!technologyItem.Toggle.State && (technologyState == ScienceConstructibleElement.State.InProgress || technologyState == ScienceConstructibleElement.State.Queued))
		{
			((ITechnologyItemClient)this).DequeueTechnology(technologyItem.GuiTechnology);
			technologyItem.Refresh();
			technologyItem.Toggle.Enable = false;
		}
		else
		{
			// Any other pairing of toggle state and technology state posts no order and is only
			// logged.
			Gui.LogError("Trying to " + (technologyItem.Toggle.State ? "queue" : "unqueue") + " technology {0} in state {1}", new object[]
			{
				technologyItem.GuiTechnology.Name,
				technologyState
			});
		}
	}

	/// <summary>
	/// Load and every zoom method depend on these two components from the Viewport.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.zoomController = this.Viewport.GetComponent<GuiValueController>();
		this.viewportZoomObserver = this.Viewport.GetComponent<GuiValueObserverMultiplier>();
	}

	/// <summary>
	/// The order of steps matters: quadrants are bound before the victory loop, which reads
	/// quadrantsByName, and CenterWheel is sized before the icons, which are placed from its size.
	/// </summary>
	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.GuiTechnologiesQueue = new List<GuiTechnology2>();
		this.SuggestedGuiTechnologies = new List<GuiTechnology2>();
		this.viewportModifierSet = this.Viewport.AgeFirstModifierSet;
		this.TechnologyScreenGuiElement = Gui.GetGuiElement((StaticString)"TechnologyScreenDefinition") as TechnologyScreenGuiElement;
		Gui.AssertNotNull(this.TechnologyScreenGuiElement);
		// Must be set before BindQuadrant runs below, because it derives each quadrant's angle
		// range from this value.
		this.quadrantAngle = 360f / this.TechnologyScreenGuiElement.QuadrantGuiElements.Length;
		this.quadrantsByName = new Dictionary<string, TechnologyQuadrantItem>();
		this.TechnologyQuadrantsContainer.ReserveChildren(this.TechnologyScreenGuiElement.QuadrantGuiElements.Length, this.TechnologyQuadrantPrefab, "Item");
		this.TechnologyQuadrantsContainer.RefreshChildrenArray<TechnologyQuadrantGuiElement>(this.TechnologyScreenGuiElement.QuadrantGuiElements, new AgeTransform.RefreshTableItem<TechnologyQuadrantGuiElement>(this.BindQuadrant));
		// The observer scales only the viewport's width and height by the zoom value, not its
		// position, so the size becomes 782 at zoom 1 and 3128 at zoom 4, and the zoom methods set
		// the position themselves.
		this.viewportZoomObserver.Bind(this.zoomController);
		this.viewportZoomObserver.MultiplyX = false;
		this.viewportZoomObserver.MultiplyY = false;
		this.viewportZoomObserver.MultiplyWidth = true;
		this.viewportZoomObserver.NormalizedWidth = 782f;
		this.viewportZoomObserver.MultiplyHeight = true;
		this.viewportZoomObserver.NormalizedHeight = 782f;
		this.TechnologyLinksContainer.GetComponent<GuiValueObserverBlender>().Bind(this.zoomController);
		this.BlurMaskValueObserver.Bind(this.zoomController);
		// Only the first victory stage of each quadrant takes a blur mask (the break stops the
		// inner loop), and masks are handed out in quadrant order. That stage's highlight is then
		// bound to every quadrant's transparency, keyed by the quadrant name with "Technology"
		// removed.
		int victoryIndex = 0;
		foreach (TechnologyQuadrantItem quadrantItem in this.TechnologyQuadrantsContainer.GetChildren<TechnologyQuadrantItem>(true))
		{
			foreach (BaseTechnologyStageItem stageItem in quadrantItem.TechnologyStagesContainer.GetChildren<BaseTechnologyStageItem>(true))
			{
				if (stageItem is VictoryTechnologyStageItem)
				{
					Gui.Assert(victoryIndex < this.VictoryBlurMasks.Length);
					VictoryTechnologyStageItem victoryStageItem = (VictoryTechnologyStageItem)stageItem;
					victoryStageItem.ComputeVictorySectorGroupPosition(this.VictoryBlurMasks[victoryIndex], 782f, stageItem.MinRadius - victoryStageItem.VictoryGroupRadiusOffset, stageItem.MinAngle, this.zoomController);
					foreach (KeyValuePair<string, TechnologyQuadrantItem> pair in this.quadrantsByName)
					{
						victoryStageItem.BindHighlightToQuadrant(pair.Key.Replace("Technology", string.Empty), pair.Value.TransparencyController);
					}
					victoryIndex++;
					break;
				}
			}
		}
		// The wheel spans the inner radius of the quadrants in scaled pixels, and the negative
		// half-size offsets center it. For example, with MinQuadrantRadius 0.2 and upscale 1 the
		// width is 156.4 and the offset is -78.2.
		this.CenterWheel.Width = 782f * AgeUtils.CurrentUpscaleFactor() * this.TechnologyScreenGuiElement.MinQuadrantRadius;
		this.CenterWheel.PixelOffsetLeft = -0.5f * this.CenterWheel.Width;
		this.CenterWheel.Height = 782f * AgeUtils.CurrentUpscaleFactor() * this.TechnologyScreenGuiElement.MinQuadrantRadius;
		this.CenterWheel.PixelOffsetTop = -0.5f * this.CenterWheel.Height;
		this.QuadrantIconsContainer.ReserveChildren(this.TechnologyScreenGuiElement.QuadrantGuiElements.Length, this.TechnologyQuadrantIconPrefab, "Item");
		this.QuadrantIconsContainer.RefreshChildrenArray<TechnologyQuadrantGuiElement>(this.TechnologyScreenGuiElement.QuadrantGuiElements, new AgeTransform.RefreshTableItem<TechnologyQuadrantGuiElement>(this.BindQuadrantIcon));
		this.researchStatusSidePanel = this.sidePanelsWindow.AddSidePanel<ResearchStatusSidePanel>(this.ResearchStatusSidePanelPrefab);
		this.researchKeySidePanel = this.sidePanelsWindow.AddSidePanel<ResearchKeySidePanel>(this.ResearchKeySidePanelPrefab);
		this.researchKeySidePanel.Client = base.gameObject;
		yield return null;
		this.technologyRelatedSidePanels = new SidePanel[]
		{
			this.researchStatusSidePanel,
			this.researchKeySidePanel
		};
		this.activeLinks = new List<TechnologyLinkItem2>();
	}

	/// <summary>
	/// Undoes Load: it removes the side panels, unbinds the quadrants and detaches the three
	/// observers from the zoom controller.
	/// </summary>
	protected override void Unload()
	{
		this.activeLinks = null;
		this.sidePanelsWindow.RemoveSidePanel(this.researchKeySidePanel);
		this.sidePanelsWindow.RemoveSidePanel(this.researchStatusSidePanel);
		this.researchStatusSidePanel = null;
		this.researchKeySidePanel = null;
		this.technologyRelatedSidePanels = null;
		foreach (TechnologyQuadrantItem quadrantItem in this.TechnologyQuadrantsContainer.GetChildren<TechnologyQuadrantItem>(true))
		{
			quadrantItem.Unbind();
		}
		this.quadrantsByName = null;
		this.GuiTechnologiesQueue = null;
		this.BlurMaskValueObserver.Unbind();
		this.TechnologyLinksContainer.GetComponent<GuiValueObserverBlender>().Unbind();
		this.viewportZoomObserver.Unbind();
		base.Unload();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
	}

	/// <summary>
	/// ContainerNewlyShown is true only while this method runs its immediate refresh. The
	/// technology wrappers are updated before RefreshNow so items and links see the current science
	/// state, and dragging and the link timer start from zero on every show.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		TechnologyItem2.ContainerNewlyShown = true;
		base.OnBeginShow(instant);
		Gui.GuiWrapperProviderService.UpdateGuiTechnologies2(this.InspectedDepartmentOfScience);
		this.sidePanelsWindow.ShowSidePanels(this.technologyRelatedSidePanels);
		this.sidePanelsWindow.ShowTransition();
		this.TechnologyLookupPanel.Show();
		Gui.PlaySound(this.ShowScreenAudioMaterial);
		this.RefreshNow();
		TechnologyItem2.ContainerNewlyShown = false;
		this.currentTime = 0f;
		TechnologyItem2.Dragging = false;
		Gui.PlaySound(762488376u);
	}

	/// <summary>
	/// The zoom-in waits until the show transition has ended and runs as a coroutine so it can wait
	/// further on the first show.
	/// </summary>
	protected override void OnEndShow()
	{
		base.OnEndShow();
		base.StartCoroutine(this.DefferedDoZoomIn());
	}

	/// <summary>
	/// Resets the viewport's input state before hiding so no drag continues into the hidden screen.
	/// </summary>
	protected override void OnBeginHide(bool instant)
	{
		this.sidePanelsWindow.HideSidePanels(this.technologyRelatedSidePanels);
		this.Viewport.AgeControl.OnResetInteraction();
		base.OnBeginHide(instant);
		Gui.PlaySound(2404102090u);
	}

	protected override void OnEndHide()
	{
		this.TechnologyLookupPanel.Hide();
		base.OnEndHide();
	}

	/// <summary>
	/// Rebuilds the active link set. Every link is hidden first and shown again only when both ends
	/// are visible by definition and its prerequisites pass for the inspected empire.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		foreach (TechnologyQuadrantItem quadrantItem in this.TechnologyQuadrantsContainer.GetChildren<TechnologyQuadrantItem>(true))
		{
			quadrantItem.Refresh();
		}
		this.activeLinks.Clear();
		foreach (TechnologyLinkItem2 linkItem in this.TechnologyLinksContainer.GetChildren<TechnologyLinkItem2>(false))
		{
			linkItem.AgeTransform.Visible = false;
			Gui.AssertNotNull(linkItem.GuiTechnologyLink != null);
			Gui.AssertNotNull(linkItem.GuiTechnologyLink.SourceGuiTechnology != null);
			Gui.Assert(this.TechnologyItemByGuiTechnology.ContainsKey(linkItem.GuiTechnologyLink.SourceGuiTechnology));
			Gui.AssertNotNull(linkItem.GuiTechnologyLink.TargetGuiTechnology != null);
			Gui.Assert(this.TechnologyItemByGuiTechnology.ContainsKey(linkItem.GuiTechnologyLink.TargetGuiTechnology));
			TechnologyItem2 sourceItem = this.TechnologyItemByGuiTechnology[linkItem.GuiTechnologyLink.SourceGuiTechnology];
			TechnologyItem2 targetItem = this.TechnologyItemByGuiTechnology[linkItem.GuiTechnologyLink.TargetGuiTechnology];
			if (!sourceItem.VisibleByDefinition || !targetItem.VisibleByDefinition)
			{
				continue;
			}
			if (!PrerequisiteHelper.CheckPrerequisites(this.prerequisiteContext, linkItem.GuiTechnologyLink.TechnologyLinkDefinition, ConstructionFlags.Discard))
			{
				continue;
			}
			linkItem.AgeTransform.Visible = true;
			this.activeLinks.Add(linkItem);
		}
		// Suggestions are mapped from the department's technology definitions to wrappers by name;
		// SpecificUpdate marks each item from this list every frame.
		this.SuggestedGuiTechnologies.Clear();
		ReadOnlyCollection<TechnologyDefinition> suggestedTechnologies = this.InspectedDepartmentOfScience.SuggestedTechnologies;
		for (int i = 0; i < suggestedTechnologies.Count; i++)
		{
			this.SuggestedGuiTechnologies.Add(Gui.GuiWrapperProviderService.GetGuiTechnology2(suggestedTechnologies[i].Name, false));
		}
		this.sidePanelsWindow.RefreshVisibleSidePanelsNow();
	}

	/// <summary>
	/// Runs every frame while an empire is bound.
	/// </summary>
	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		if (this.InspectedEmpire != null)
		{
			// Coasting applies only when zoomed in. The view is clamped first, then moved by the
			// velocity, and then each axis slows linearly and is set to zero when it crosses zero.
			// For example, a starting speed of 200 loses 400 per second and stops after 0.5 s.
			if (this.zoomController.CurrentValue == 4f)
			{
				this.EnforceBounds();
				if (this.intertialSpeed.sqrMagnitude > 0f)
				{
					this.Viewport.X += this.intertialSpeed.x * Time.deltaTime;
					this.Viewport.Y += this.intertialSpeed.y * Time.deltaTime;
					bool wasSpeedPositive = this.intertialSpeed.x > 0f;
					this.intertialSpeed.x = this.intertialSpeed.x - this.maxInertialSpeed.x * 2f * Time.deltaTime;
					if ((wasSpeedPositive && this.intertialSpeed.x < 0f) || (!wasSpeedPositive && this.intertialSpeed.x > 0f))
					{
						this.intertialSpeed.x = 0f;
					}
					wasSpeedPositive = (this.intertialSpeed.y > 0f);
					this.intertialSpeed.y = this.intertialSpeed.y - this.maxInertialSpeed.y * 2f * Time.deltaTime;
					if ((wasSpeedPositive && this.intertialSpeed.y < 0f) || (!wasSpeedPositive && this.intertialSpeed.y > 0f))
					{
						this.intertialSpeed.y = 0f;
					}
				}
			}
			// Reads the zoom animation's start and end values; animateLocks is true only while a
			// running animation changes zoom, so a pure pan (4 to 4, from DoTranslate) does not
			// animate the locks.
			float zoomStartValue = (float)this.viewportModifierSet.ModifierItems[2].GetValue(0);
			float zoomEndValue = (float)this.viewportModifierSet.ModifierItems[2].GetValue(1);
			bool animateLocks = this.viewportModifierSet.ModifiersRunning && zoomStartValue != zoomEndValue;
			// Every item updates its visibility and suggestion marker each frame; Contains is a
			// linear search over the suggestion list.
			for (int i = 0; i < this.TechnologiesContainer.Children.Count; i++)
			{
				TechnologyItem2 component = this.TechnologiesContainer.Children[i].GetComponent<TechnologyItem2>();
				component.UpdateVisibility();
				component.UpdateSuggestionTop(this.SuggestedGuiTechnologies.Contains(component.GuiTechnology));
			}

			// Turns the cursor into viewport-relative coordinates so each quadrant's hover sector
			// can test it.
			Vector2 screenPoint = AgeManager.Instance.AgeCursor.ScreenPoint;
			screenPoint.x -= this.Viewport.X;
			screenPoint.y -= this.Viewport.Y;
			for (int i = 0; i < this.TechnologyQuadrantsContainer.Children.Count; i++)
			{
				TechnologyQuadrantItem technologyQuadrantItem = this.TechnologyQuadrantsContainer.Children[i].GetComponent<TechnologyQuadrantItem>();
				bool isHovered = technologyQuadrantItem.HoverSector.Contains(screenPoint);
				technologyQuadrantItem.Highlight(isHovered, this.zoomController.CurrentValue, animateLocks, this.CenterWheel.Width);
			}
			// For each quadrant's victory stage, the left bottom arc follows its own lock and the
			// right arc follows the lock of the next quadrant's first victory stage. The modulo
			// wraps the last quadrant to the first, so with four quadrants i = 3 pairs with index
			// 0.
			for (int i = 0; i < this.TechnologyQuadrantsContainer.Children.Count; i++)
			{
				TechnologyQuadrantItem quadrantItem = this.TechnologyQuadrantsContainer.Children[i].GetComponent<TechnologyQuadrantItem>();
				for (int j = 0; j < quadrantItem.TechnologyStagesContainer.Children.Count; j++)
				{
					VictoryTechnologyStageItem victoryStage = quadrantItem.TechnologyStagesContainer.Children[j].GetComponent<VictoryTechnologyStageItem>();
					if (victoryStage != null)
					{
						victoryStage.RefreshHighlight(this.zoomController.CurrentValue, animateLocks);
						int index = (i + 1) % this.TechnologyQuadrantsContainer.Children.Count;
						TechnologyQuadrantItem nextQuadrant = this.TechnologyQuadrantsContainer.Children[index].GetComponent<TechnologyQuadrantItem>();
						for (int k = 0; k < nextQuadrant.TechnologyStagesContainer.Children.Count; k++)
						{
							VictoryTechnologyStageItem nextVictoryStage = nextQuadrant.TechnologyStagesContainer.Children[k].GetComponent<VictoryTechnologyStageItem>();
							if (nextVictoryStage != null)
							{
								victoryStage.RefreshBottomLockedArcs(victoryStage.BottomLockedArcLeft.AgeTransform, victoryStage.Locked, animateLocks);
								victoryStage.RefreshBottomLockedArcs(victoryStage.BottomLockedArcRight.AgeTransform, nextVictoryStage.Locked, animateLocks);
								break;
							}
						}
					}
				}
			}
			// Once more than 0.1 s has passed, one active link is picked at random to animate;
			// Random.Range with int bounds never returns the upper bound, so the index stays in
			// range.
			this.currentTime += Time.deltaTime;
			if (this.currentTime > 0.1f && this.activeLinks.Count > 0)
			{
				TechnologyLinkItem2 technologyLinkItem = this.activeLinks[UnityEngine.Random.Range(0, this.activeLinks.Count)];
				technologyLinkItem.Animate();
				this.currentTime = 0f;
			}
			// The zoom toggle shows the resting zoom and stays usable at 1 or 4. During a zoom
			// animation it is disabled and shows the target value, so a click cannot start a
			// second animation.
			if (this.zoomController.CurrentValue == 4f)
			{
				this.researchKeySidePanel.ZoomInToggle.State = true;
				this.researchKeySidePanel.ZoomInToggle.Enable = true;
			}
			else if (this.zoomController.CurrentValue == 1f)
			{
				this.researchKeySidePanel.ZoomInToggle.State = false;
				this.researchKeySidePanel.ZoomInToggle.Enable = true;
			}
			else if (animateLocks)
			{
				this.researchKeySidePanel.ZoomInToggle.Enable = false;
				this.researchKeySidePanel.ZoomInToggle.State = (4f == (float)this.viewportModifierSet.ModifierItems[2].GetValue(1));
			}
		}
	}

	/// <summary>
	/// Technology items accept input only while the client state is ready, and each new turn marks
	/// the screen for refresh.
	/// </summary>
	protected override void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		this.TechnologiesContainer.Enable = Gui.GuiGameWindowService.IsClientStateReady(e.GameClientStateType);
		if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// The binding order matters: stages first, then technology items, which fill the dictionary
	/// and register with the quadrants, then links, which look up both. The queue is rebuilt before
	/// the status panel is bound because the panel keeps that list.
	/// </summary>
	private void BindInspectedEmpire()
	{
		this.InspectedDepartmentOfScience = this.InspectedEmpire.GetAgency<DepartmentOfScience>();
		this.inspectedDepartmentOfTheInterior = this.InspectedEmpire.GetAgency<DepartmentOfTheInterior>();
		Gui.AssertNotNull(this.InspectedDepartmentOfScience);
		Gui.AssertNotNull(this.inspectedDepartmentOfTheInterior);
		this.BindStages(this.InspectedEmpire);
		this.BindTechnologies();
		this.BindTechnologyLinks();
		this.ForceZoomOut();
		this.firstShow = true;
		this.RebuildGuiTechnologiesQueue();
		this.researchStatusSidePanel.BindInspectedEmpire(this.InspectedEmpire, this.GuiTechnologiesQueue);
		// Link prerequisites are evaluated against the empire's simulation object, which is
		// registered under the interpreter context name.
		this.prerequisiteContext.SimulationObject = this.InspectedEmpire.SimulationObject;
		this.prerequisiteContext.InterpreterContext.Clear();
		this.prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, this.InspectedEmpire.SimulationObject);
		this.Dirty = true;
	}

	/// <summary>
	/// Releases bindings in reverse order of BindInspectedEmpire. Clearing the science department
	/// also removes its event handlers.
	/// </summary>
	private void UnbindInspectedEmpire()
	{
		this.prerequisiteContext.SimulationObject = null;
		this.prerequisiteContext.InterpreterContext.Clear();
		this.researchStatusSidePanel.UnbindInspectedEmpire();
		this.GuiTechnologiesQueue.Clear();
		this.UnbindTechnologyLinks();
		this.UnbindTechnologies();
		this.UnbindStages();
		this.InspectedDepartmentOfScience = null;
		this.inspectedDepartmentOfTheInterior = null;
		Gui.GuiWrapperProviderService.UpdateGuiTechnologies2(null);
	}

	/// <summary>
	/// Refreshes the wrappers, then walks the pending constructions in queue order. It skips any
	/// without a wrapper and any already Researched, and attaches the construction to each wrapper
	/// it keeps.
	/// </summary>
	private void RebuildGuiTechnologiesQueue()
	{
		Gui.GuiWrapperProviderService.UpdateGuiTechnologies2(this.InspectedDepartmentOfScience);
		this.GuiTechnologiesQueue.Clear();
		for (int i = 0; i < this.InspectedDepartmentOfScience.ResearchQueue.PendingConstructions.Count; i++)
		{
			Construction construction = this.InspectedDepartmentOfScience.ResearchQueue.PendingConstructions[i];
			GuiTechnology2 guiTechnology = Gui.GuiWrapperProviderService.GetGuiTechnology2(construction.ConstructibleElement.Name, false);
			if (guiTechnology == null)
			{
				continue;
			}
			ScienceConstructibleElement.State technologyState = this.InspectedDepartmentOfScience.GetTechnologyState(guiTechnology.TechnologyDefinition);
			if (technologyState != ScienceConstructibleElement.State.Researched)
			{
				if (guiTechnology != null)
				{
					guiTechnology.Construction = construction;
					this.GuiTechnologiesQueue.Add(guiTechnology);
				}
			}
		}
	}

	/// <summary>
	/// Makes one child per technology wrapper; BindTechnologyItem fills the new dictionary as each
	/// child is bound.
	/// </summary>
	private void BindTechnologies()
	{
		this.TechnologyItemByGuiTechnology = new Dictionary<GuiTechnology2, TechnologyItem2>();
		this.TechnologiesContainer.ReserveChildren(Gui.GuiWrapperProviderService.GuiTechnologies2.Count, this.TechnologyItemPrefab, "Item");
		this.TechnologiesContainer.RefreshChildrenIList(Gui.GuiWrapperProviderService.GuiTechnologies2, new AgeTransform.RefreshTableItem<GuiTechnology2>(this.BindTechnologyItem));
	}

	private void UnbindTechnologies()
	{
		this.TechnologyLookupPanel.UnbindTechnologies();
		foreach (TechnologyQuadrantItem quadrantItem in this.TechnologyQuadrantsContainer.GetChildren<TechnologyQuadrantItem>(true))
		{
			quadrantItem.UnregisterTechnologies();
		}
		foreach (AgeTransform technologyTransform in this.TechnologiesContainer.Children)
		{
			TechnologyItem2 component = technologyTransform.GetComponent<TechnologyItem2>();
			component.Unbind();
		}
		this.TechnologyItemByGuiTechnology = null;
	}

	/// <summary>
	/// Clearing activeLinks keeps links from the previous empire from being animated before the
	/// next Refresh selects them again.
	/// </summary>
	private void BindTechnologyLinks()
	{
		this.TechnologyLinksContainer.ReserveChildren(Gui.GuiWrapperProviderService.GuiTechnologyLinks.Count, this.TechnologyLinkItemPrefab, "Item");
		this.TechnologyLinksContainer.RefreshChildrenIList(Gui.GuiWrapperProviderService.GuiTechnologyLinks, new AgeTransform.RefreshTableItem<GuiTechnologyLink2>(this.BindTechnologyLink));
		this.activeLinks.Clear();
	}

	private void UnbindTechnologyLinks()
	{
		foreach (TechnologyLinkItem2 linkItem in this.TechnologyLinksContainer.GetChildren<TechnologyLinkItem2>(true))
		{
			linkItem.Unbind();
		}
	}

	/// <summary>
	/// FirstRefresh is set on each stage before the empire is bound to it. The stage-0 highlight
	/// target is then fitted to the first quadrant's first stage and is hidden when that quadrant
	/// or stage component is missing.
	/// </summary>
	private void BindStages(Empire empire)
	{
		foreach (TechnologyQuadrantItem quadrantItem in this.TechnologyQuadrantsContainer.GetChildren<TechnologyQuadrantItem>(true))
		{
			foreach (BaseTechnologyStageItem stageItem in quadrantItem.TechnologyStagesContainer.GetChildren<BaseTechnologyStageItem>(true))
			{
				stageItem.FirstRefresh = true;
				stageItem.BindEmpire(empire);
			}
		}
		if (this.Stage0HighlightTarget != null)
		{
			AgeTransform ageTransform = this.Stage0HighlightTarget.AgeTransform;
			ageTransform.Visible = true;
			TechnologyQuadrantItem firstQuadrant = this.TechnologyQuadrantsContainer.Children[0].GetComponent<TechnologyQuadrantItem>();
			if (firstQuadrant != null)
			{
				BaseTechnologyStageItem firstStage = firstQuadrant.TechnologyStagesContainer.Children[0].GetComponent<BaseTechnologyStageItem>();
				if (firstStage != null)
				{
					// Margins center a box of stageRadius inside the target group. For example, a
					// radius of 200 in a 400 by 400 group gives a ratio of 0.5 and margins of 25
					// percent, so left is 25, right is 75, top is 25 and bottom is 75.
					float stageRadius = firstStage.AgeTransform.Height * firstStage.MinRadius;
					float heightRatio = stageRadius / this.StageHighlightTargetsGroup.Height;
					float widthRatio = stageRadius / this.StageHighlightTargetsGroup.Width;
					float horizontalMarginPercent = 100f * ((1f - widthRatio) / 2f);
					float verticalMarginPercent = 100f * ((1f - heightRatio) / 2f);
					ageTransform.PercentLeft = horizontalMarginPercent;
					ageTransform.PercentRight = 100f - horizontalMarginPercent;
					ageTransform.PercentTop = verticalMarginPercent;
					ageTransform.PercentBottom = 100f - verticalMarginPercent;
					this.Stage0HighlightTarget.Register();
					return;
				}
			}
			ageTransform.Visible = false;
		}
	}

	private void UnbindStages()
	{
		if (this.Stage0HighlightTarget != null)
		{
			this.Stage0HighlightTarget.Unregister();
		}
		foreach (TechnologyQuadrantItem quadrantItem in this.TechnologyQuadrantsContainer.GetChildren<TechnologyQuadrantItem>(true))
		{
			foreach (BaseTechnologyStageItem stageItem in quadrantItem.TechnologyStagesContainer.GetChildren<BaseTechnologyStageItem>(true))
			{
				stageItem.UnbindEmpire();
			}
		}
	}

	/// <summary>
	/// Each quadrant spans quadrantAngle around its center angle, so a center of 45 with 90-degree
	/// quadrants gives 0 to 90. A duplicate quadrant name makes Dictionary.Add throw.
	/// </summary>
	private void BindQuadrant(AgeTransform item, TechnologyQuadrantGuiElement quadrantGuiElement, int index)
	{
		item.name = quadrantGuiElement.Name;
		TechnologyQuadrantItem component = item.GetComponent<TechnologyQuadrantItem>();
		float minAngle = quadrantGuiElement.CenterAngle - 0.5f * this.quadrantAngle;
		float maxAngle = quadrantGuiElement.CenterAngle + 0.5f * this.quadrantAngle;
		component.Bind(quadrantGuiElement, this.TechnologyScreenGuiElement.MaxTechnologyStages, this.TechnologyScreenGuiElement.MinQuadrantRadius, this.TechnologyScreenGuiElement.MaxQuadrantRadius, minAngle, maxAngle, 782f, this.zoomController, this);
		this.quadrantsByName.Add(quadrantGuiElement.Name, component);
	}

	/// <summary>
	/// Icons sit on an ellipse at a quarter of the wheel size, which is halfway from the center to
	/// the edge, using the same angle rule as sector clicks. An angle of 0 gives (cx, cy - r) and
	/// 90 gives (cx + r, cy). The tooltip anchor is chosen by 90-degree bands around 90, 180 and
	/// 270, with everything else in the last band.
	/// </summary>
	private void BindQuadrantIcon(AgeTransform item, TechnologyQuadrantGuiElement quadrantGuiElement, int index)
	{
		item.name = quadrantGuiElement.Name;
		float wheelCenterX = this.CenterWheel.Width * 0.5f;
		float wheelCenterY = this.CenterWheel.Height * 0.5f;
		float iconOrbitRadiusX = this.CenterWheel.Width * 0.25f;
		float iconOrbitRadiusY = this.CenterWheel.Height * 0.25f;
		item.CenterX = wheelCenterX + iconOrbitRadiusX * Mathf.Cos(0.0174532924f * (90f - quadrantGuiElement.CenterAngle));
		item.CenterY = wheelCenterY - iconOrbitRadiusY * Mathf.Sin(0.0174532924f * (90f - quadrantGuiElement.CenterAngle));
		item.GetComponent<AgePrimitiveImage>().Image = Gui.GetTexture(quadrantGuiElement, Gui.ImageSize.Small, null);
		item.AgeTooltip.Content = quadrantGuiElement.Description;
		if (quadrantGuiElement.CenterAngle >= 45f && quadrantGuiElement.CenterAngle <= 135f)
		{
			item.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.BelowAndAbove;
		}
		else if (quadrantGuiElement.CenterAngle > 135f && quadrantGuiElement.CenterAngle <= 225f)
		{
			item.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.LeftAndRight;
		}
		else if (quadrantGuiElement.CenterAngle > 225f && quadrantGuiElement.CenterAngle <= 315f)
		{
			item.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.BelowAndTop;
		}
		else
		{
			item.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.BottomAndTop;
		}
	}

	/// <summary>
	/// Each item gets the shared queue list. It is registered in the dictionary, with the quadrant
	/// that owns its stage, and with the lookup panel; a wrapper bound twice makes Dictionary.Add
	/// throw.
	/// </summary>
	private void BindTechnologyItem(AgeTransform item, GuiTechnology2 guiTechnology, int index)
	{
		item.name = guiTechnology.Title;
		TechnologyItem2 component = item.GetComponent<TechnologyItem2>();
		component.Bind(guiTechnology, this.GuiTechnologiesQueue, this.InspectedDepartmentOfScience, this, this.zoomController);
		this.TechnologyItemByGuiTechnology.Add(guiTechnology, component);
		this.quadrantsByName[guiTechnology.GuiTechnologyStage.TechnologyQuadrantDefinition.Name].RegisterTechnology(component);
		this.TechnologyLookupPanel.BindTechnology(component);
	}

	/// <summary>
	/// Each endpoint sits at the middle radius of its stage band and at the item's angle within
	/// that stage. Both stages are searched in the source's quadrant. The inner endpoint comes
	/// first, and on equal radii the angles are sorted instead. For example, a source at 0.25 and
	/// 30 degrees with a target at 0.35 and 60 degrees gives first 30, second 60, and radii 0.25 to
	/// 0.35.
	/// </summary>
	private void BindTechnologyLink(AgeTransform item, GuiTechnologyLink2 guiTechnologyLink, int index)
	{
		item.name = guiTechnologyLink.Title + " " + guiTechnologyLink.TechnologyLinkDefinition.Name;
		TechnologyItem2 sourceItem = this.TechnologyItemByGuiTechnology[guiTechnologyLink.SourceGuiTechnology];
		TechnologyQuadrantItem technologyQuadrantItem = this.quadrantsByName[sourceItem.GuiTechnology.GuiTechnologyStage.TechnologyQuadrantDefinition.Name];
		BaseTechnologyStageItem sourceStage = technologyQuadrantItem.GetStageByName(sourceItem.GuiTechnology.GuiTechnologyStage.Name);
		float sourceRadius = 0.5f * (sourceStage.MinRadius + sourceStage.MaxRadius);
		float sourceAngle = sourceStage.GetTechnologyAngle(sourceItem);
		TechnologyItem2 targetItem = this.TechnologyItemByGuiTechnology[guiTechnologyLink.TargetGuiTechnology];
		BaseTechnologyStageItem targetStage = technologyQuadrantItem.GetStageByName(targetItem.GuiTechnology.GuiTechnologyStage.Name);
		float targetRadius = 0.5f * (targetStage.MinRadius + targetStage.MaxRadius);
		float targetAngle = targetStage.GetTechnologyAngle(targetItem);
		float firstAngle = Mathf.Min(sourceAngle, targetAngle);
		float secondAngle = Mathf.Max(sourceAngle, targetAngle);
		float minRadius = Mathf.Min(sourceRadius, targetRadius);
		float maxRadius = Mathf.Max(sourceRadius, targetRadius);
		if (sourceRadius == targetRadius)
		{
			firstAngle = Mathf.Min(sourceAngle, targetAngle);
			secondAngle = Mathf.Max(sourceAngle, targetAngle);
			minRadius = sourceRadius;
			maxRadius = sourceRadius;
		}
		else if (sourceRadius < targetRadius)
		{
			firstAngle = sourceAngle;
			secondAngle = targetAngle;
			minRadius = sourceRadius;
			maxRadius = targetRadius;
		}
		else
		{
			firstAngle = targetAngle;
			secondAngle = sourceAngle;
			minRadius = targetRadius;
			maxRadius = sourceRadius;
		}
		TechnologyLinkItem2 component = item.GetComponent<TechnologyLinkItem2>();
		// Radial depth of one stage band; for example, radii 0.2 to 1.0 with 4 stages give 0.2.
		float interRadius = (this.TechnologyScreenGuiElement.MaxQuadrantRadius - this.TechnologyScreenGuiElement.MinQuadrantRadius) / this.TechnologyScreenGuiElement.MaxTechnologyStages;
		if (guiTechnologyLink.TechnologyLinkDefinition.SubCategory == TechnologyLinkDefinition.TechnologyLinkTypeCostReduction)
		{
			component.BindCostReductionLine(guiTechnologyLink, minRadius, maxRadius, firstAngle, secondAngle, interRadius, this.zoomController);
		}
		else if (guiTechnologyLink.TechnologyLinkDefinition.SubCategory == TechnologyLinkDefinition.TechnologyLinkTypeExclusion)
		{
			// Exclusion links join technologies on one ring, so only the source radius is passed.
			component.BindExclusionLine(guiTechnologyLink, sourceRadius, firstAngle, secondAngle, interRadius, this.zoomController);
		}
		else
		{
			component.BindCostReductionLine(guiTechnologyLink, minRadius, maxRadius, firstAngle, secondAngle, interRadius, this.zoomController);
		}
	}

	/// <summary>
	/// Marks the screen for refresh and resets the camera one frame later through DeferredZoomout.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		this.Dirty = true;
		base.StartCoroutine(this.DeferredZoomout());
	}

	/// <summary>
	/// Starting a drag stops any coasting and flags dragging, which blocks sector clicks and forced
	/// zoom-ins.
	/// </summary>
	private void OnDragStarted(GameObject obj)
	{
		TechnologyItem2.Dragging = true;
		this.intertialSpeed = Vector2.zero;
	}

	/// <summary>
	/// Panning only works when zoomed in. Half of the frame's velocity is kept for coasting, so a
	/// 10 px move at a 0.02 s frame gives 500 px/s and stores 250.
	/// </summary>
	private void OnDragMoved(Vector2 offset)
	{
		if (this.zoomController.CurrentValue == 4f)
		{
			this.Viewport.X = this.Viewport.X + offset.x;
			this.Viewport.Y = this.Viewport.Y + offset.y;
			this.maxInertialSpeed = 0.5f * offset / Time.deltaTime;
			this.EnforceBounds();
		}
	}

	/// <summary>
	/// Releasing the drag starts coasting from the last stored velocity.
	/// </summary>
	private void OnDragCompleted(GameObject obj)
	{
		TechnologyItem2.Dragging = false;
		this.intertialSpeed = this.maxInertialSpeed;
	}

	/// <summary>
	/// A pending focus request wins and is applied immediately. Otherwise, on the first show after
	/// binding, the screen waits 0.5 s and then zooms onto the wheel center.
	/// </summary>
	private IEnumerator DefferedDoZoomIn()
	{
		if (this.FocusedTechnology != null)
		{
			TechnologyItem2 item = this.TechnologyItemByGuiTechnology[this.FocusedTechnology];
			this.ForceZoomIn(item);
			item.FocusTechnology();
			this.FocusedTechnology = null;
		}
		else if (this.firstShow)
		{
			yield return new WaitForSeconds(0.5f);
			Vector2 aimPoint = new Vector2(0f, 0f);
			this.DoZoomIn(aimPoint, 0.5f);
			this.firstShow = false;
		}
	}

	/// <summary>
	/// The aim is the cursor's offset from the viewport center in unscaled units, as DoZoomIn
	/// expects.
	/// </summary>
	private void OnZoomIn(GameObject obj)
	{
		Vector2 aimPoint = new Vector2((AgeManager.Instance.AgeCursor.ScreenPoint.x - this.Viewport.CenterX) / AgeUtils.CurrentUpscaleFactor(), (AgeManager.Instance.AgeCursor.ScreenPoint.y - this.Viewport.CenterY) / AgeUtils.CurrentUpscaleFactor());
		this.DoZoomIn(aimPoint, 0.3f);
	}

	/// <summary>
	/// Works only when not already at zoom 4 and nothing is animating. The aim is clamped to half
	/// the current viewport size, and all modifier values are in unscaled units. The end X centers
	/// the 3128-wide zoomed viewport and then shifts by four times the aim. For example, with a
	/// container width of 1920 and aim.x 100, the result is 0.5 × (1920 − 3128) − 400 = −1004,
	/// which puts the aim point at the container center of 960.
	/// </summary>
	private void DoZoomIn(Vector2 aimPoint, float transitionDuration)
	{
		if (this.zoomController.CurrentValue != 4f && !this.viewportModifierSet.ModifiersRunning)
		{
			float zoomedViewportSize = 3128f;
			float viewportWidth = this.Viewport.Width / AgeUtils.CurrentUpscaleFactor();
			float viewportHeight = this.Viewport.Height / AgeUtils.CurrentUpscaleFactor();
			aimPoint.x = Mathf.Clamp(aimPoint.x, -0.5f * viewportWidth, 0.5f * viewportWidth);
			aimPoint.y = Mathf.Clamp(aimPoint.y, -0.5f * viewportHeight, 0.5f * viewportHeight);
			this.viewportModifierSet.ModifierItems[0].AnimationMode = AgeInterpolationMode.FastOut;
			this.viewportModifierSet.ModifierItems[0].Duration = transitionDuration;
			this.viewportModifierSet.ModifierItems[0].SetValue(0, this.Viewport.X / AgeUtils.CurrentUpscaleFactor());
			this.viewportModifierSet.ModifierItems[0].SetValue(1, 0.5f * (this.MainContainer.Width / AgeUtils.CurrentUpscaleFactor() - zoomedViewportSize) - aimPoint.x * 4f);
			this.viewportModifierSet.ModifierItems[1].AnimationMode = AgeInterpolationMode.FastOut;
			this.viewportModifierSet.ModifierItems[1].Duration = transitionDuration;
			this.viewportModifierSet.ModifierItems[1].SetValue(0, this.Viewport.Y / AgeUtils.CurrentUpscaleFactor());
			this.viewportModifierSet.ModifierItems[1].SetValue(1, 0.5f * (this.MainContainer.Height / AgeUtils.CurrentUpscaleFactor() - zoomedViewportSize) - aimPoint.y * 4f);
			this.viewportModifierSet.ModifierItems[2].Duration = transitionDuration;
			this.viewportModifierSet.ModifierItems[2].SetValue(0, 1f);
			this.viewportModifierSet.ModifierItems[2].SetValue(1, 4f);
			this.viewportModifierSet.StartModifiers(true);
			this.intertialSpeed = Vector2.zero;
			Gui.PlaySound(2069825638u);
		}
	}

	/// <summary>
	/// Pans at zoom 4 with linear motion and a zoom value held at 4 to 4. Callers pass an aim
	/// already scaled by 4 because the end position here does not multiply it.
	/// </summary>
	private void DoTranslate(Vector2 aimPoint, float transitionDuration)
	{
		if (!this.viewportModifierSet.ModifiersRunning)
		{
			float zoomedViewportSize = 3128f;
			float viewportWidth = this.Viewport.Width / AgeUtils.CurrentUpscaleFactor();
			float viewportHeight = this.Viewport.Height / AgeUtils.CurrentUpscaleFactor();
			aimPoint.x = Mathf.Clamp(aimPoint.x, -0.5f * viewportWidth, 0.5f * viewportWidth);
			aimPoint.y = Mathf.Clamp(aimPoint.y, -0.5f * viewportHeight, 0.5f * viewportHeight);
			this.viewportModifierSet.ModifierItems[0].AnimationMode = AgeInterpolationMode.Linear;
			this.viewportModifierSet.ModifierItems[0].Duration = transitionDuration;
			this.viewportModifierSet.ModifierItems[0].SetValue(0, this.Viewport.X / AgeUtils.CurrentUpscaleFactor());
			this.viewportModifierSet.ModifierItems[0].SetValue(1, 0.5f * (this.MainContainer.Width / AgeUtils.CurrentUpscaleFactor() - zoomedViewportSize) - aimPoint.x);
			this.viewportModifierSet.ModifierItems[1].AnimationMode = AgeInterpolationMode.Linear;
			this.viewportModifierSet.ModifierItems[1].Duration = transitionDuration;
			this.viewportModifierSet.ModifierItems[1].SetValue(0, this.Viewport.Y / AgeUtils.CurrentUpscaleFactor());
			this.viewportModifierSet.ModifierItems[1].SetValue(1, 0.5f * (this.MainContainer.Height / AgeUtils.CurrentUpscaleFactor() - zoomedViewportSize) - aimPoint.y);
			this.viewportModifierSet.ModifierItems[2].Duration = transitionDuration;
			this.viewportModifierSet.ModifierItems[2].SetValue(0, 4f);
			this.viewportModifierSet.ModifierItems[2].SetValue(1, 4f);
			this.viewportModifierSet.StartModifiers(true);
			this.intertialSpeed = Vector2.zero;
		}
	}

	/// <summary>
	/// Animates back to the unzoomed view centered in the container; for example, a width of 1920
	/// gives an end X of 0.5 × (1920 − 782) = 569.
	/// </summary>
	private void OnZoomOut(GameObject obj)
	{
		if (this.zoomController.CurrentValue != 1f && !this.viewportModifierSet.ModifiersRunning)
		{
			float unzoomedViewportSize = 782f;
			this.viewportModifierSet.ModifierItems[0].AnimationMode = AgeInterpolationMode.FastOut;
			this.viewportModifierSet.ModifierItems[0].Duration = 0.3f;
			this.viewportModifierSet.ModifierItems[0].SetValue(0, this.Viewport.X / AgeUtils.CurrentUpscaleFactor());
			this.viewportModifierSet.ModifierItems[0].SetValue(1, 0.5f * (this.MainContainer.Width / AgeUtils.CurrentUpscaleFactor() - unzoomedViewportSize));
			this.viewportModifierSet.ModifierItems[1].AnimationMode = AgeInterpolationMode.FastOut;
			this.viewportModifierSet.ModifierItems[1].Duration = 0.3f;
			this.viewportModifierSet.ModifierItems[1].SetValue(0, this.Viewport.Y / AgeUtils.CurrentUpscaleFactor());
			this.viewportModifierSet.ModifierItems[1].SetValue(1, 0.5f * (this.MainContainer.Height / AgeUtils.CurrentUpscaleFactor() - unzoomedViewportSize));
			this.viewportModifierSet.ModifierItems[2].Duration = 0.3f;
			this.viewportModifierSet.ModifierItems[2].SetValue(0, 4f);
			this.viewportModifierSet.ModifierItems[2].SetValue(1, 1f);
			this.viewportModifierSet.StartModifiers(true);
			this.intertialSpeed = Vector2.zero;
			Gui.PlaySound(3081231081u);
		}
	}

	/// <summary>
	/// Waits one frame before snapping back to zoom 1.
	/// </summary>
	private IEnumerator DeferredZoomout()
	{
		yield return null;
		this.ForceZoomOut();
	}

	/// <summary>
	/// Snaps instantly with no animation. Extents are computed first so the container size is
	/// current, and running modifiers are reset. Position is set in scaled pixels, which is why 782
	/// is multiplied by the upscale factor here while the animated paths divide.
	/// </summary>
	private void ForceZoomOut()
	{
		this.intertialSpeed = Vector2.zero;
		float unzoomedViewportSize = 782f * AgeUtils.CurrentUpscaleFactor();
		this.MainContainer.ComputeExtents(0f, 0f);
		this.viewportModifierSet.ResetModifiers(true, false);
		this.Viewport.X = 0.5f * (this.MainContainer.Width - unzoomedViewportSize);
		this.Viewport.Y = 0.5f * (this.MainContainer.Height - unzoomedViewportSize);
		this.zoomController.ForceValue(1f);
	}

	/// <summary>
	/// Subtracting 391, half of 782, turns the item's normalized position into an offset from the
	/// wheel center. For example, (491, 291) becomes (100, -100), and at zoom 4 it is scaled to
	/// (400, -400) for DoTranslate.
	/// </summary>
	private void ForceZoomIn(TechnologyItem2 item)
	{
		if (!this.viewportModifierSet.ModifiersRunning && !TechnologyItem2.Dragging && this.intertialSpeed.sqrMagnitude == 0f)
		{
			Vector2 aimPoint = new Vector2(item.ZoomMultiplier.NormalizedX - 391f, item.ZoomMultiplier.NormalizedY - 391f);
			if (this.zoomController.CurrentValue != 4f)
			{
				this.DoZoomIn(aimPoint, 0.3f);
			}
			else
			{
				aimPoint *= 4f;
				this.DoTranslate(aimPoint, 0.3f);
			}
		}
	}

	/// <summary>
	/// The toggle already holds its new state: when on, the view zooms into the center, and when
	/// off, it zooms out.
	/// </summary>
	private void OnZoomSwitch()
	{
		if (this.researchKeySidePanel.ZoomInToggle.State)
		{
			Vector2 aimPoint = new Vector2(0f, 0f);
			this.DoZoomIn(aimPoint, 0.3f);
		}
		else
		{
			this.OnZoomOut(null);
		}
	}

	/// <summary>
	/// Holding Alt puts the technology at the head of the queue, otherwise at the end. The local
	/// list changes at once so the UI reflects it before the order is processed.
	/// </summary>
	private void QueueTechnology(GuiTechnology2 guiTechnology)
	{
		OrderQueueResearch.QueuePosition queuePosition = Input.IsAltKeyDown() ? OrderQueueResearch.QueuePosition.Head : OrderQueueResearch.QueuePosition.Normal;
		if (queuePosition == OrderQueueResearch.QueuePosition.Head)
		{
			this.GuiTechnologiesQueue.Insert(0, guiTechnology);
			Gui.PlaySound(this.QueueTechnologyAtFirstPositionAudioMaterial);
		}
		else
		{
			this.GuiTechnologiesQueue.Add(guiTechnology);
			Gui.PlaySound(this.QueueTechnologyAudioMaterial);
		}
		PlayerController activePlayerController = Gui.GetActivePlayerController();
		Order order = new OrderQueueResearch(activePlayerController.Empire.Index, guiTechnology.Name, queuePosition);
		activePlayerController.PostOrder(order);
	}

	/// <summary>
	/// The old empire is fully unbound before the new one is bound; a null empire leaves the screen
	/// unbound.
	/// </summary>
	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		if (this.InspectedEmpire != null)
		{
			this.UnbindInspectedEmpire();
		}
		this.InspectedEmpire = playerEmpire;
		if (this.InspectedEmpire != null)
		{
			this.BindInspectedEmpire();
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Keeps the viewport covering the container center: its left edge is never right of the
	/// center, and its right edge is never left of it. For example, a 1920 container with a 3128
	/// viewport keeps X between -2168 and 960.
	/// </summary>
	private void EnforceBounds()
	{
		if (this.Viewport.X > this.MainContainer.Width * 0.5f)
		{
			this.Viewport.X = this.MainContainer.Width * 0.5f;
		}
		else if (this.Viewport.X < 0.5f * this.MainContainer.Width - this.Viewport.Width)
		{
			this.Viewport.X = 0.5f * this.MainContainer.Width - this.Viewport.Width;
		}
		if (this.Viewport.Y > this.MainContainer.Height * 0.5f)
		{
			this.Viewport.Y = this.MainContainer.Height * 0.5f;
		}
		else if (this.Viewport.Y < 0.5f * this.MainContainer.Height - this.Viewport.Height)
		{
			this.Viewport.Y = 0.5f * this.MainContainer.Height - this.Viewport.Height;
		}
	}

	/// <summary>
	/// The shared queue list is rebuilt even while hidden so the side panel stays current, but a
	/// redraw is requested only when visible.
	/// </summary>
	private void DepartmentOfScience_ResearchQueueChanged(object sender, ConstructionChangeEventArgs e)
	{
		this.RebuildGuiTechnologiesQueue();
		if (base.Visible)
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// A stage unlock refreshes the quadrant that owns the stage. A technology unlock refreshes its
	/// item and quadrant, and TryGetValue skips technologies that have no bound item.
	/// </summary>
	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement scienceConstructibleElement)
	{
		this.RebuildGuiTechnologiesQueue();
		if (base.Visible)
		{
			if (scienceConstructibleElement is TechnologyStageDefinition)
			{
				GuiTechnologyStage guiTechnologyStage = Gui.GuiWrapperProviderService.GetGuiTechnologyStage(scienceConstructibleElement.Name);
				if (guiTechnologyStage != null)
				{
					TechnologyQuadrantItem technologyQuadrantItem = this.quadrantsByName[guiTechnologyStage.TechnologyQuadrantDefinition.Name];
					technologyQuadrantItem.Refresh();
				}
			}
			if (scienceConstructibleElement is TechnologyDefinition)
			{
				GuiTechnology2 guiTechnology = Gui.GuiWrapperProviderService.GetGuiTechnology2(scienceConstructibleElement.Name, false);
				TechnologyItem2 technologyItem;
				if (guiTechnology != null && this.TechnologyItemByGuiTechnology.TryGetValue(guiTechnology, out technologyItem))
				{
					technologyItem.Refresh();
					GuiTechnologyStage technologyStage = guiTechnology.GuiTechnologyStage;
					TechnologyQuadrantItem technologyQuadrant = this.quadrantsByName[technologyStage.TechnologyQuadrantDefinition.Name];
					technologyQuadrant.Refresh();
				}
			}
		}
	}

	/// <summary>
	/// Link visibility depends on prerequisites checked in Refresh, so an unlocked link marks the
	/// whole screen for refresh.
	/// </summary>
	private void DepartmentOfScience_TechnologyLinkUnlocked(object sender, TechnologyLinkDefinition technologyLink)
	{
		this.Dirty = true;
	}
}
