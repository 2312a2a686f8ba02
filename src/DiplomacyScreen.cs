/*
 * Draws the other major empires as angular sectors in a ring around a center empire. Each empire
 * also gets a leader card, and relation-state arcs span runs of empires in the same alliance.
 * Every subscribed foreign-affairs, contract, alliance and war event only sets Dirty. Refresh then
 * rebuilds everything in a fixed order: sort, angles, empire sectors, leader cards, groups,
 * relation arcs, because each later step reads dictionaries the earlier ones fill. A coroutine
 * started on show watches dirtyHoverStatus to dim every empire but the hovered one. Swap mode
 * recenters the ring on another known empire, and active minigames switch hologram materials to
 * per-team sets.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

public class DiplomacyScreen : GuiScreen, IGameplayLockedScreen, IAnimationDataProvider
{
	#region Comparer

	/// <summary>
	/// Empires with an alliance sort before those without, and larger alliances come first.
	/// Alliances of equal size are ordered by localized name, and Index breaks ties only when both
	/// empires share the same alliance reference, including both null. Example: x in a 3-member
	/// alliance and y in a 2-member one gives -(3.CompareTo(2)) = -1, so x comes first. When
	/// alliance names differ, this keeps each alliance's members adjacent, which
	/// BuildListOfEmpiresGroups relies on.
	/// </summary>
	public class EmpireByStateComparer : IComparer<GuiEmpire>
	{
		public int Compare(GuiEmpire x, GuiEmpire y)
		{
			if (x.Alliance != y.Alliance)
			{
				if (x.Alliance == null)
				{
					return 1;
				}
				if (y.Alliance == null)
				{
					return -1;
				}
				if (x.Alliance.EmpireCount != y.Alliance.EmpireCount)
				{
					return -x.Alliance.EmpireCount.CompareTo(y.Alliance.EmpireCount);
				}
				return x.Alliance.LocalizedName.CompareTo(y.Alliance.LocalizedName);
			}
			return x.Index.CompareTo(y.Index);
		}
	}

	#endregion

	#region LeaderCardComparer

	/// <summary>
	/// Orders leader cards by their bound sector's center angle, largest first, since right is
	/// compared to left. Each compared transform must carry a LeaderCard already bound to an
	/// EmpireSector.
	/// </summary>
	public class LeaderCardComparer : IComparer<AgeTransform>
	{
		public int Compare(AgeTransform left, AgeTransform right)
		{
			var lc1 = left.GetComponent<LeaderCard>();
			var lc2 = right.GetComponent<LeaderCard>();
			return lc2.EmpireSector.CenterAngle.CompareTo(lc1.EmpireSector.CenterAngle);
		}
	}

	#endregion

	#region MaterialSetData

	/// <summary>
	/// One hologram material set. SetName is matched against minigame team names, and Color tints
	/// the matching team label in Refresh.
	/// </summary>
	[Serializable]
	public class MaterialSetData
	{
		public string SetName;
		public Material BaseMaterial;
		public string ReflectionMaterialPath;
		public Color Color;
	}

	#endregion

	#region Serialized Data

	public Transform DiplomacyAllianceSidePanelPrefab;
	public Transform DiplomacyContextualEffectsSidePanelPrefab;
	public AgePrimitiveImage BackgroundImage;
	public Transform EmpireSectorPrefab;
	public Transform RelationStateSectorPrefab;
	public Transform LeaderCardPrefab;
	public AgeScreen AgeScreen;
	public AgeTransform EmpireSectorsContainer;
	public AgeTransform RelationStateSectorsContainer;
	public AgeTransform LeaderCardsContainer;
	public AgeTransform HoverSector;
	public AgeModifierSet HoverSectorModifierSet;
	public AgeTransform CenterRingIconDummy;
	public AgeControlToggle SwapModeToggle;
	public AgePrimitiveLabel CenterEmpireTitle;
	public AgeTransform CenterEmpireHologramAgeTransform;
	public HologramPortaitDisplay CenterEmpireHologram;
	/// <summary>
	/// DefaultSectorAngle is the per-empire wedge when there are at most 7 other empires.
	/// DefaultStartAngle is the margin kept on each side when there are more.
	/// </summary>
	public float DefaultSectorAngle;
	public float DefaultStartAngle;

	[Header("Metaplot")]
	public AgeTransform MetaplotTeamsPanel;
	public AgeTooltip MetaplotTeamsTitleTooltip;
	/// <summary>
	/// Paired by index with MetaplotHologramMaterials; material sets beyond the label count get no
	/// label.
	/// </summary>
	public AgePrimitiveLabel[] TeamLabels;
	public MaterialSetData DefaultHologramMaterials;
	public MaterialSetData[] MetaplotHologramMaterials;

	#endregion

	#region Fields

	public static readonly string WarExhaustGuiElementName = "WarExhaust";
	public static readonly string PressureGuiElementName = "Pressure";

	private DiplomacyAllianceSidePanel diplomacyAllianceSidePanel;
	private DiplomacyContextualEffectsSidePanel diplomacyContextualEffectsSidePanel;
	private DepartmentOfForeignAffairs privateDepartmentOfForeignAffairs;
	/// <summary>
	/// These weak references are assigned only through their properties, whose setters move the
	/// event subscriptions.
	/// </summary>
	private Cyrotor.WeakReference<IDiplomaticContractRepositoryService> privateDiplomaticContractRepositoryService;
	private Cyrotor.WeakReference<IAllianceRepositoryService> privateAllianceRepositoryService;
	private Cyrotor.WeakReference<IDiplomaticWarRepositoryService> warRepositoryService;
	private IMinigamesManagementService minigamesManagementService;
	/// <summary>
	/// The real* values are fixed per Refresh. The current* values are cursors that
	/// RefreshEmpireSector advances as it binds consecutive sectors.
	/// </summary>
	private float realSectorAngle;
	private float realStartAngle;
	private float currentSectorAngle;
	private float currentStartAngle;
	/// <summary>
	/// Holds the major empires other than the center one. ChangeCenterEmpire rebuilds it, and
	/// Refresh sorts it.
	/// </summary>
	private List<GuiEmpire> otherGuiEmpires = new List<GuiEmpire>();
	/// <summary>
	/// Holds runs of consecutive empires in otherGuiEmpires that share a non-null alliance; an
	/// empire with no alliance forms a group by itself.
	/// </summary>
	private List<List<GuiEmpire>> guiEmpiresGroups = new List<List<GuiEmpire>>();
	/// <summary>
	/// These three maps are filled during Refresh and cleared on hide and release.
	/// UpdateHoverStatus indexes them directly for every empire in otherGuiEmpires.
	/// </summary>
	private Dictionary<GuiEmpire, EmpireSector> empireSectorByGuiEmpire = new Dictionary<GuiEmpire, EmpireSector>();
	private Dictionary<GuiEmpire, RelationStateSector> relationSectorByGuiEmpire = new Dictionary<GuiEmpire, RelationStateSector>();
	private Dictionary<GuiEmpire, LeaderCard> leaderCardsByGuiEmpire = new Dictionary<GuiEmpire, LeaderCard>();
	private EmpireByStateComparer empireByStateComparer = new EmpireByStateComparer();
	private LeaderCardComparer leaderCardComparer = new LeaderCardComparer();
	private NegotiationModalWindow negotiationModalWindow;
	private GuiEmpire privateHoveredGuiEmpire;
	/// <summary>
	/// Set by the HoveredGuiEmpire setter and at the end of Refresh, then cleared by
	/// UpdateHoverStatus once it has reapplied dimming.
	/// </summary>
	private bool dirtyHoverStatus;

	#endregion

	#region Constructor

	public DiplomacyScreen()
	{
	}

	#endregion

	#region Events

	public event Action OnAnimationDataChanged;

	#endregion

	#region Properties

	public Empire PlayerEmpire { get; private set; }
	public GuiEmpire PlayerGuiEmpire { get; private set; }

	public DepartmentOfForeignAffairs DepartmentOfForeignAffairs
	{
		get
		{
			return privateDepartmentOfForeignAffairs;
		}
		// Detaches every handler from the previous department before storing and attaching to the
		// new one, so swapping departments never leaves handlers on both or subscribes twice.
		private set
		{
			if (privateDepartmentOfForeignAffairs != null)
			{
				privateDepartmentOfForeignAffairs.DiplomaticRelationStateChange -= this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
				privateDepartmentOfForeignAffairs.OnDiplomaticAbilityChanged -= this.DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
				privateDepartmentOfForeignAffairs.OnPressureReset -= this.DepartmentOfForeignAffairs_OnPressureReset;
				privateDepartmentOfForeignAffairs.FactionPactCollectionChanged -= this.DepartmentOfForeignAffairs_FactionPactCollectionChanged;
				privateDepartmentOfForeignAffairs.ActiveContextualEffectsCollectionChange -= this.DepartmentOfForeignAffairs_ActiveContextualEffectsCollectionChange;
			}
			privateDepartmentOfForeignAffairs = value;
			if (privateDepartmentOfForeignAffairs != null)
			{
				privateDepartmentOfForeignAffairs.DiplomaticRelationStateChange += this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
				privateDepartmentOfForeignAffairs.OnDiplomaticAbilityChanged += this.DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
				privateDepartmentOfForeignAffairs.OnPressureReset += this.DepartmentOfForeignAffairs_OnPressureReset;
				privateDepartmentOfForeignAffairs.FactionPactCollectionChanged += this.DepartmentOfForeignAffairs_FactionPactCollectionChanged;
				privateDepartmentOfForeignAffairs.ActiveContextualEffectsCollectionChange += this.DepartmentOfForeignAffairs_ActiveContextualEffectsCollectionChange;
			}
		}
	}

	public bool IsAccessible
	{
		get
		{
			// Dereferences the department, so it is only valid after OnPlayerEmpireChanged has set
			// a non-null player empire.
			return this.DepartmentOfForeignAffairs.HasMetAnyMajorEmpire;
		}
	}

	public FailureInfo InaccessibilityFailureInfo
	{
		get
		{
			return new FailureInfo(FailureFlags.NoEmpireMet);
		}
	}

	public GuiEmpire CenterGuiEmpire { get; set; }
	public GuiEmpire HoveredGuiEmpire
	{
		get
		{
			return privateHoveredGuiEmpire;
		}
		set
		{
			// The dirty flag is raised even when the value is unchanged, so re-hovering the same
			// empire still makes the coroutine reapply dimming.
			if (value != privateHoveredGuiEmpire)
			{
				privateHoveredGuiEmpire = value;
			}
			dirtyHoverStatus = true;
		}
	}
	public bool InSwapMode { get; set; }

	public override bool HasVideoBackground
	{
		get
		{
			return false;
		}
	}

	public WindowGuiElement DiplomacyWindowGuiElement { get; private set; }

	private Cyrotor.WeakReference<IDiplomaticContractRepositoryService> DiplomaticContractRepositoryService
	{
		get
		{
			return privateDiplomaticContractRepositoryService;
		}
		set
		{
			// Unsubscribes through the old reference's Target before replacing it; assigning null
			// therefore just detaches.
			if (privateDiplomaticContractRepositoryService != null)
			{
				privateDiplomaticContractRepositoryService.Target.DiplomaticContractRepositoryChange -= this.DiplomaticContractRepositoryService_DiplomaticContractRepositoryChange;
				privateDiplomaticContractRepositoryService.Target.DiplomaticContractStateChange -= this.DiplomaticContractRepositoryService_DiplomaticContractStateChange;
			}
			privateDiplomaticContractRepositoryService = value;
			if (privateDiplomaticContractRepositoryService != null)
			{
				privateDiplomaticContractRepositoryService.Target.DiplomaticContractRepositoryChange += this.DiplomaticContractRepositoryService_DiplomaticContractRepositoryChange;
				privateDiplomaticContractRepositoryService.Target.DiplomaticContractStateChange += this.DiplomaticContractRepositoryService_DiplomaticContractStateChange;
			}
		}
	}

	private Cyrotor.WeakReference<IAllianceRepositoryService> AllianceRepositoryService
	{
		get
		{
			return privateAllianceRepositoryService;
		}
		set
		{
			if (privateAllianceRepositoryService != null)
			{
				privateAllianceRepositoryService.Target.OnAllianceCollectionChange -= this.AllianceRepositoryService_OnAllianceCollectionChange;
			}
			privateAllianceRepositoryService = value;
			if (privateAllianceRepositoryService != null)
			{
				privateAllianceRepositoryService.Target.OnAllianceCollectionChange += this.AllianceRepositoryService_OnAllianceCollectionChange;
			}
		}
	}

	private Cyrotor.WeakReference<IDiplomaticWarRepositoryService> WarRepositoryService
	{
		get
		{
			return warRepositoryService;
		}
		set
		{
			if (warRepositoryService != null)
			{
				warRepositoryService.Target.OnForceTruceStateChanged -= this.WarRepositoryService_OnForceTruceStateChanged;
				warRepositoryService.Target.OnWarCollectionChange -= this.WarRepositoryService_OnWarCollectionChange;
			}
			warRepositoryService = value;
			if (warRepositoryService != null)
			{
				warRepositoryService.Target.OnForceTruceStateChanged += this.WarRepositoryService_OnForceTruceStateChanged;
				warRepositoryService.Target.OnWarCollectionChange += this.WarRepositoryService_OnWarCollectionChange;
			}
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Picks one of four named colors. A war-state relation uses the war exhaustion palette and any
	/// other relation uses the pressure palette, while isPositive selects blue over red.
	/// </summary>
	public static Color GetPressureColor(GuiEmpire watchingEmpire, GuiEmpire inspectedEmpire, bool isPositive)
	{
		Color color;
		bool isWarState = watchingEmpire.GetRelationStateWith(inspectedEmpire).IsWarState;
		if (isPositive)
		{
			color = (isWarState ? Gui.GetColor("WarExhaustColorPositiveBlue") : Gui.GetColor("PressureColorPositiveBlue"));
		}
		else
		{
			color = (isWarState ? Gui.GetColor("WarExhaustColorNegativeRed") : Gui.GetColor("PressureColorNegativeRed"));
		}
		return color;
	}

	public override bool HandleInput(StaticString inputAction)
	{
		// While swapping, right-click or exit cancels swap mode and recenters on the player.
		// Returning true keeps the base screen from also handling that input.
		if (this.InSwapMode && (inputAction == InputAction.RightClick || inputAction == InputAction.Exit))
		{
			this.InSwapMode = false;
			this.ChangeCenterEmpire(PlayerEmpire);
			return true;
		}
		return base.HandleInput(inputAction);
	}

	/// <summary>
	/// Yields the shared "Select" trigger only to the receiver that belongs to the bound portrait
	/// of the hovered empire's leader card. Every other receiver gets an empty sequence.
	/// </summary>
	public IEnumerable<AnimationData> GetAnimationDatas(IAnimationDataReceiver receiver)
	{
		if (this.HoveredGuiEmpire != null)
		{
			foreach (var kvp in this.leaderCardsByGuiEmpire)
			{
				if (kvp.Value.PortraitDisplay.IsBinded && object.ReferenceEquals(kvp.Value.PortraitDisplay.Portrait.AnimationDataReceiver, receiver) && this.HoveredGuiEmpire.Index == kvp.Key.Index)
				{
					yield return this.animationData;
				}
			}
		}
		yield break;
	}

	public bool CanNegotiateWith(EmpireSector empireSector)
	{
		// Negotiation is allowed only while the player's own empire is centered, the sector is
		// known, the inspected empire is not eliminated, and swap mode is off.
		return object.ReferenceEquals(CenterGuiEmpire.Empire, Gui.PlayerEmpire) && empireSector.IsKnown && !empireSector.InspectedGuiEmpire.Empire.HasBeenEliminated && !this.InSwapMode;
	}

	#endregion

	#region GuiScreen

	/// <summary>
	/// Adds both side panels after the base load, then waits one frame before fetching the window
	/// element, looked up by this type's runtime name, and its large background texture.
	/// </summary>
	protected override IEnumerator Load()
	{
		yield return base.Load();
		diplomacyAllianceSidePanel = sidePanelsWindow.AddSidePanel<DiplomacyAllianceSidePanel>(DiplomacyAllianceSidePanelPrefab);
		diplomacyContextualEffectsSidePanel = sidePanelsWindow.AddSidePanel<DiplomacyContextualEffectsSidePanel>(DiplomacyContextualEffectsSidePanelPrefab);
		yield return null;
		DiplomacyWindowGuiElement = Gui.GetGuiElement(base.GetType().ToString()) as WindowGuiElement;
		Gui.AssertNotNull(DiplomacyWindowGuiElement);
		BackgroundImage.Image = Gui.GetTexture(DiplomacyWindowGuiElement, Gui.ImageSize.Large);
	}

	protected override void Unload()
	{
		DiplomacyWindowGuiElement = null;
		sidePanelsWindow.RemoveSidePanel(diplomacyAllianceSidePanel);
		sidePanelsWindow.RemoveSidePanel(diplomacyContextualEffectsSidePanel);
		diplomacyAllianceSidePanel = null;
		diplomacyContextualEffectsSidePanel = null;
		base.Unload();
	}

	/// <summary>
	/// Waits for each service in turn. Assigning through the properties also subscribes this
	/// screen's handlers, and the negotiation window is fetched only after all services are
	/// available.
	/// </summary>
	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		yield return Gui.WaitForServiceThenAssignWeakRef<IDiplomaticContractRepositoryService>((Cyrotor.WeakReference<IDiplomaticContractRepositoryService> serviceWeakRef) => this.DiplomaticContractRepositoryService = serviceWeakRef);
		yield return Gui.WaitForServiceThenAssignWeakRef<IAllianceRepositoryService>((Cyrotor.WeakReference<IAllianceRepositoryService> serviceWeakRef) => this.AllianceRepositoryService = serviceWeakRef);
		yield return Gui.WaitForServiceThenAssignWeakRef<IDiplomaticWarRepositoryService>((Cyrotor.WeakReference<IDiplomaticWarRepositoryService> serviceWeakRef) => this.WarRepositoryService = serviceWeakRef);
		yield return Gui.WaitForServiceThenAssign<IMinigamesManagementService>((service) => this.minigamesManagementService = service);
		negotiationModalWindow = Gui.GuiService.GetWindow<NegotiationModalWindow>();
	}

	protected override void OnGameReleasing()
	{
		negotiationModalWindow = null;
		// Setting these properties to null unsubscribes the handlers before the cached maps are
		// cleared and the spawned children destroyed.
		DiplomaticContractRepositoryService = null;
		AllianceRepositoryService = null;
		WarRepositoryService = null;
		minigamesManagementService = null;
		HoveredGuiEmpire = null;
		otherGuiEmpires.Clear();
		guiEmpiresGroups.Clear();
		leaderCardsByGuiEmpire.Clear();
		LeaderCardsContainer.DestroyAllChildren();
		empireSectorByGuiEmpire.Clear();
		EmpireSectorsContainer.DestroyAllChildren();
		relationSectorByGuiEmpire.Clear();
		RelationStateSectorsContainer.DestroyAllChildren();
		base.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Recenters on the current player empire each time the screen opens and resets swap and
		// hover state. The refresh happens before the hover coroutine starts, since that coroutine
		// indexes the maps Refresh fills.
		this.OnPlayerEmpireChanged(Gui.PlayerEmpire);
		InSwapMode = false;
		HoverSectorModifierSet.ResetModifiers(true, true);
		HoverSector.Alpha = 0f;
		this.RefreshNow();
		StartCoroutine(this.UpdateHoverStatus());
		Gui.PlaySound(3016642632u);
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		this.Dirty = true;
	}

	/// <summary>
	/// Unbinds every view and clears the maps. The hover coroutine ends on its own once Shown turns
	/// false.
	/// </summary>
	protected override void OnEndHide()
	{
		base.OnEndHide();
		CenterEmpireHologram.Unbind();
		this.UnbindLeaderCards();
		foreach (EmpireSector empireSector in EmpireSectorsContainer.GetChildren<EmpireSector>(true))
		{
			empireSector.Unbind();
		}
		foreach (RelationStateSector relationStateSector in RelationStateSectorsContainer.GetChildren<RelationStateSector>(true))
		{
			relationStateSector.Unbind();
		}
		diplomacyAllianceSidePanel.Unbind();
		sidePanelsWindow.HideSidePanel(diplomacyAllianceSidePanel);
		diplomacyContextualEffectsSidePanel.Unbind();
		sidePanelsWindow.HideSidePanel(diplomacyContextualEffectsSidePanel);
		this.Dirty = false;
		InSwapMode = false;
		empireSectorByGuiEmpire.Clear();
		relationSectorByGuiEmpire.Clear();
		leaderCardsByGuiEmpire.Clear();
		HoveredGuiEmpire = null;
		Gui.PlaySound(2404102090u);
	}

	protected override void Refresh()
	{
		base.Refresh();
		// While the negotiation window is open, the rebuild is skipped entirely and the current
		// display is left as is.
		if (negotiationModalWindow.Shown)
		{
			return;
		}
		// Metaplot mode means at least one minigame is active; only the first one is consulted for
		// teams.
		bool metaplotMode = minigamesManagementService.ActiveMinigames.Count > 0;

		CenterEmpireHologram.Unbind();
		this.UnbindLeaderCards();
		CenterEmpireTitle.Text = CenterGuiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
		if (CenterEmpireHologramAgeTransform != null)
		{
			if (GuiEmpire.IsKnownByLookingPlayer(CenterGuiEmpire.Empire, Gui.PlayerEmpire))
			{
				// Falls back to the unknown-faction model when no model loads. If both are null,
				// the hologram's visibility is left as it was.
				GameObject modelGameObject = CenterGuiEmpire.GuiFaction.LoadModel(CenterGuiEmpire.Empire.HasBeenEliminated);
				if (modelGameObject == null)
				{
					modelGameObject = CenterGuiEmpire.GuiFaction.LoadUnkownModel();
				}
				if (modelGameObject != null)
				{
					CenterEmpireHologramAgeTransform.Visible = true;
					CenterEmpireHologram.Bind(modelGameObject, null, true, true, null, PlayerGuiEmpire.Empire, CenterGuiEmpire.Empire);
					// Places the hologram so its bottom center sits on the ring icon. Example:
					// icon at (500,400) with width 200 and height 300 gives a position of
					// (400,100).
					Rect ringIconPosition = CenterRingIconDummy.GetGlobalPosition();
					Vector2 vector = AgeScreen.LocalToCameraPoint(ringIconPosition.position);
					vector.x -= 0.5f * CenterEmpireHologramAgeTransform.Width;
					vector.y -= CenterEmpireHologramAgeTransform.Height;
					CenterEmpireHologramAgeTransform.Position = new Rect(vector, CenterEmpireHologramAgeTransform.Position.size);

					MaterialSetData materialData = this.DefaultHologramMaterials;
					if (metaplotMode)
					{
						MinigameTeam centerTeam = this.minigamesManagementService.ActiveMinigames[0].GetTeam(CenterGuiEmpire.Empire);
						if (centerTeam != null)
						{
							materialData = this.RetrieveMetaplotData(centerTeam.Name);
						}
					}
					Game.AssertNotNull(materialData);

					CenterEmpireHologram.ReplaceMaterial(materialData.BaseMaterial);
					CenterEmpireHologram.ReplaceReflectionMaterialPath(materialData.ReflectionMaterialPath);
					CenterEmpireHologram.Refresh();
				}
			}
			else
			{
				CenterEmpireHologramAgeTransform.Visible = false;
			}
		}
		// Sorting must come before the angle cursor runs and before grouping, because both depend
		// on list order.
		otherGuiEmpires.Sort(empireByStateComparer);
		// With more than 7 empires, they share 360 minus both margins. Example: DefaultStartAngle
		// 30 and 10 empires gives 300/10 = 30 per sector and a start of (360-300)/2 = 30. With 5
		// empires and DefaultSectorAngle 40, the start is (360-200)/2 = 80. With zero empires, the
		// start is 180.
		realSectorAngle = otherGuiEmpires.Count > 7 ? (360 - DefaultStartAngle * 2) / (float)otherGuiEmpires.Count : DefaultSectorAngle;
		currentSectorAngle = realSectorAngle;
		realStartAngle = (360 - realSectorAngle * otherGuiEmpires.Count) / 2;
		currentStartAngle = realStartAngle;
		var HoverSectorPrimitiveSector = HoverSector.GetComponent<AgePrimitiveSector>();
		Gui.AssertNotNull(HoverSectorPrimitiveSector);
		// The hover wedge spans one sector centered on 0° and is later tilted to the hovered
		// sector's mid angle.
		HoverSectorPrimitiveSector.MinAngle = realSectorAngle / 2 * -1;
		HoverSectorPrimitiveSector.MaxAngle = realSectorAngle / 2;
		empireSectorByGuiEmpire.Clear();

		// Empire sectors are bound first because RefreshLeaderCard looks up
		// empireSectorByGuiEmpire. Afterwards the cards are sorted by sector angle.
		EmpireSectorsContainer.ReserveChildren(otherGuiEmpires.Count, EmpireSectorPrefab, "EmpireSector");
		EmpireSectorsContainer.RefreshChildrenIList(otherGuiEmpires, RefreshEmpireSector);
		// Sectors accept input only while the current client state counts as ready.
		EmpireSectorsContainer.Enable = Gui.GuiGameWindowService.IsClientStateReady(Gui.GuiGameWindowService.CurrentGameClientStateType);

		leaderCardsByGuiEmpire.Clear();
		LeaderCardsContainer.ReserveChildren(otherGuiEmpires.Count, LeaderCardPrefab, "LeaderCard");
		LeaderCardsContainer.RefreshChildrenIList(otherGuiEmpires, RefreshLeaderCard);
		LeaderCardsContainer.Children.Sort(leaderCardComparer);

		// Groups are built after the sectors because RefreshRelationStateSector reads each group's
		// first and last sector angles.
		BuildListOfEmpiresGroups();
		relationSectorByGuiEmpire.Clear();
		RelationStateSectorsContainer.ReserveChildren(guiEmpiresGroups.Count, RelationStateSectorPrefab, "RelationStateSector");
		RelationStateSectorsContainer.RefreshChildrenIList(guiEmpiresGroups, RefreshRelationStateSector);
		RelationStateSectorsContainer.ArrangeChildren(false);
		if (CenterGuiEmpire.Alliance != null)
		{
			// The panel is bound and shown only when it is not already visible or is in the middle
			// of hiding; it is refreshed in either case.
			if (!diplomacyAllianceSidePanel.Visible || diplomacyAllianceSidePanel.Hiding)
			{
				diplomacyAllianceSidePanel.Bind(CenterGuiEmpire);
				this.sidePanelsWindow.ShowSidePanel(diplomacyAllianceSidePanel);
			}
			diplomacyAllianceSidePanel.RefreshNow();
		}
		else if (CenterGuiEmpire.Alliance == null && diplomacyAllianceSidePanel.Shown)
		{
			diplomacyAllianceSidePanel.Unbind();
			this.sidePanelsWindow.HideSidePanel(diplomacyAllianceSidePanel);
		}
		// This test uses the player's department, not the centered empire, even though the panel
		// is bound to the centered empire.
		if (this.DepartmentOfForeignAffairs.ActiveContextualDiplomacyEffects.Count > 0)
		{
			if (!diplomacyContextualEffectsSidePanel.Visible || diplomacyContextualEffectsSidePanel.Hiding)
			{
				diplomacyContextualEffectsSidePanel.Bind(CenterGuiEmpire);
				this.sidePanelsWindow.ShowSidePanel(diplomacyContextualEffectsSidePanel);
			}
			diplomacyContextualEffectsSidePanel.RefreshNow();
		}
		else if (diplomacyContextualEffectsSidePanel.Shown)
		{
			diplomacyContextualEffectsSidePanel.Unbind();
			this.sidePanelsWindow.HideSidePanel(diplomacyContextualEffectsSidePanel);
		}
		SwapModeToggle.State = InSwapMode;
		this.SwapModeToggle.AgeTransform.FitToLastVisibleChildHorizontally();
		this.SwapModeToggle.AgeTransform.CenterOnParentHorizontally();
		this.MetaplotTeamsPanel.Visible = metaplotMode;
		if (metaplotMode)
		{
			this.MetaplotTeamsPanel.Visible = true;
			// Each material set gives one team label. The tooltip names the team whose empires
			// include the player's; if no team does, the tooltip keeps its previous content.
			for (int i = 0; i < this.MetaplotHologramMaterials.Length; ++i)
			{
				var metaplotData = this.MetaplotHologramMaterials[i];
				var metaplotTeam = Gui.GuiWrapperProviderService.GetGuiMinigameTeam(metaplotData.SetName);
				var metaplotTeamName = metaplotTeam.GetFullTitle(null, false);
				var metaplotTeamColor = metaplotData.Color;
				if (i < this.TeamLabels.Length)
				{
					this.TeamLabels[i].Text = metaplotTeamName;
					this.TeamLabels[i].TintColor = metaplotTeamColor;
				}
				if (metaplotTeam.GuiEmpires.Contains(Gui.PlayerGuiEmpire))
				{
					MetaplotTeamsTitleTooltip.Content = Gui.Localize("%DiplomacyScreenMetaplotTeamsDescription", Gui.ColorizeText(metaplotTeamName, metaplotTeamColor));
				}
			}
		}

		// Forces dimming to be recomputed against the newly bound sectors and cards.
		this.dirtyHoverStatus = true;
	}

	protected virtual void OnScreenResolutionChange(AgeScreen.ResolutionMessage message)
	{
		if (AgeTransform.IsVisibleInHierarchy())
		{
			this.Dirty = true;
		}
	}

	protected override void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Sector input follows client readiness, and each turn start triggers a rebuild.
		this.EmpireSectorsContainer.Enable = Gui.GuiGameWindowService.IsClientStateReady(e.GameClientStateType);
		if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
		{
			this.Dirty = true;
		}
	}

	#endregion

	#region AgeTransform Callbacks

	/// <summary>
	/// Chooses materials by the empire's team in the first active minigame, or the defaults.
	/// Requires this empire's sector to be bound already, and links card and sector both ways. Add
	/// throws on a duplicate key, so Refresh clears the map first.
	/// </summary>
	private void RefreshLeaderCard(AgeTransform tableItem, GuiEmpire guiEmpire, int index)
	{
		LeaderCard leaderCard = tableItem.GetComponent<LeaderCard>();
		if (leaderCard != null)
		{
			MaterialSetData materialData = this.DefaultHologramMaterials;
			bool metaplotMode = minigamesManagementService.ActiveMinigames.Count > 0;
			if (metaplotMode)
			{
				Minigame currentMinigame = minigamesManagementService.ActiveMinigames[0];
				Game.AssertNotNull(currentMinigame);
				Game.AssertNotNull(guiEmpire);

				MinigameTeam team = currentMinigame.GetTeam(guiEmpire.Empire);
				if (team != null)
				{
					materialData = this.RetrieveMetaplotData(team.Name);
				}
			}
			Game.AssertNotNull(materialData);
			leaderCard.Bind(CenterGuiEmpire, guiEmpire, empireSectorByGuiEmpire[guiEmpire], AgeScreen, InSwapMode, materialData.BaseMaterial, materialData.ReflectionMaterialPath, this, this);
			empireSectorByGuiEmpire[guiEmpire].BindLeaderCard(leaderCard);
			leaderCardsByGuiEmpire.Add(guiEmpire, leaderCard);
		}
	}

	/// <summary>
	/// Gives each empire the next wedge from the cursor. Example: start 80 with an angle of 40
	/// yields [80,120], then [120,160], and so on.
	/// </summary>
	private void RefreshEmpireSector(AgeTransform tableItem, GuiEmpire guiEmpire, int index)
	{
		EmpireSector empireSector = tableItem.GetComponent<EmpireSector>();
		if (empireSector != null)
		{
			empireSector.Highlight.ProjectionScreen = AgeScreen;
			empireSector.Bind(CenterGuiEmpire, guiEmpire, currentStartAngle, currentStartAngle + currentSectorAngle, this);
			empireSectorByGuiEmpire.Add(guiEmpire, empireSector);
			currentStartAngle += realSectorAngle;
		}
	}

	/// <summary>
	/// The arc spans from the first member's start angle to the last member's end angle. Only the
	/// first group shows its leading radial line. Groups are never empty, so indexing [0] holds.
	/// </summary>
	private void RefreshRelationStateSector(AgeTransform tableItem, List<GuiEmpire> guiEmpiresGroup, int index)
	{
		RelationStateSector relationSector = tableItem.GetComponent<RelationStateSector>();
		if (relationSector != null)
		{

			EmpireSector firstEmpireSector = empireSectorByGuiEmpire[guiEmpiresGroup[0]];
			EmpireSector lastEmpireSector = empireSectorByGuiEmpire[guiEmpiresGroup[guiEmpiresGroup.Count - 1]];
			relationSector.Bind(CenterGuiEmpire, guiEmpiresGroup, firstEmpireSector.StartAngle, lastEmpireSector.EndAngle, this);
			relationSector.FirstRadialLine.AgeTransform.Visible = index == 0;
			for (int i = 0; i < guiEmpiresGroup.Count; i++)
			{
				relationSectorByGuiEmpire.Add(guiEmpiresGroup[i], relationSector);
			}
			currentStartAngle += realSectorAngle;
		}
	}

	private void UnbindLeaderCards()
	{
		LeaderCard[] leaderCards = LeaderCardsContainer.GetComponentsInChildren<LeaderCard>();
		if (leaderCards != null)
		{
			for (int i = 0; i < leaderCards.Length; i++)
			{
				leaderCards[i].Unbind();
			}
		}
	}

	#endregion

	#region Callbacks

	/// <summary>
	/// Every repository and department handler below only marks the screen dirty, so several events
	/// in a row cost a single rebuild.
	/// </summary>
	private void AllianceRepositoryService_OnAllianceCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged(object sender, DiplomaticAbilityChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfForeignAffairs_OnPressureReset(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfForeignAffairs_FactionPactCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfForeignAffairs_ActiveContextualEffectsCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DiplomaticContractRepositoryService_DiplomaticContractRepositoryChange(object sender, DiplomaticContractRepositoryChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DiplomaticContractRepositoryService_DiplomaticContractStateChange(object sender, DiplomaticContractStateChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void WarRepositoryService_OnForceTruceStateChanged(object sender, ForceTruceStateChangedEventArgs e)
	{
		this.Dirty = true;
	}

	private void WarRepositoryService_OnWarCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void OnClickEmpireSector(EmpireSector empireSector)
	{
		// In swap mode, a known, non-eliminated empire becomes the new center. Otherwise the click
		// opens negotiation if CanNegotiateWith allows it.
		if (InSwapMode) // swap center empire
		{
			bool HasBeenEliminated = empireSector.InspectedGuiEmpire.Empire.HasBeenEliminated;
			if (empireSector.IsKnown && !HasBeenEliminated)
			{
				this.ChangeCenterEmpire(empireSector.InspectedGuiEmpire.Empire);
				Gui.PlaySound(863361012u);
			}
		}
		else if (this.CanNegotiateWith(empireSector))
		{
			negotiationModalWindow.Bind(empireSector.WatchingGuiEmpire, empireSector.InspectedGuiEmpire);
			Gui.GuiService.ShowWindow(negotiationModalWindow);
		}
	}

	private void OnHoverEmpireSector(EmpireSector empireSector)
	{
		var lastHoveredGuiEmpire = this.HoveredGuiEmpire;
		this.HoveredGuiEmpire = empireSector.InspectedGuiEmpire;

		// Example: a sector spanning 80 to 120 gives a mid angle of 100.
		float midAngle = (empireSector.StartAngle + empireSector.EndAngle) * 0.5f;
		// When the wedge is fully hidden, it fades in and its tilt snaps to the sector, so it
		// never sweeps across from a stale angle. Otherwise both alpha and tilt animate.
		if (HoverSector.Alpha == 0)
		{
			HoverSectorModifierSet.Animate("AgeTransform", "Alpha", 0f, 1f, false);
			HoverSector.TiltAngle = midAngle;
		}
		else
		{
			HoverSectorModifierSet.AnimateTo("AgeTransform", "Alpha", 1f);
			HoverSectorModifierSet.AnimateTo("AgeTransform", "TiltAngle", midAngle);
		}

		// Animation receivers are notified only when the hovered empire actually changed.
		if (empireSector.InspectedGuiEmpire != null && !object.ReferenceEquals(lastHoveredGuiEmpire, empireSector.InspectedGuiEmpire) && this.OnAnimationDataChanged != null)
		{
			this.OnAnimationDataChanged();
		}
	}

	private void OnLeaveEmpireSector(EmpireSector empireSector)
	{
		// The wedge fades out only if the sector no longer reports being hovered.
		if (!empireSector.Hovered)
		{
			HoverSectorModifierSet.AnimateTo("AgeTransform", "Alpha", 0f);
			this.HoveredGuiEmpire = null;
		}
	}

	private void OnSwitchSwapModeCb(GameObject obj = null)
	{
		// Leaving swap mode first recenters on the player, then copies the toggle state.
		if (InSwapMode)
		{
			this.ChangeCenterEmpire(Gui.PlayerEmpire);
		}
		InSwapMode = SwapModeToggle.State;
		this.Dirty = true;
	}

	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		// The department is cleared first so its handlers detach even if the new player empire is
		// null.
		this.DepartmentOfForeignAffairs = null;
		this.PlayerGuiEmpire = null;
		this.PlayerEmpire = playerEmpire;
		if (this.PlayerEmpire != null)
		{
			this.PlayerGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.PlayerEmpire);
			this.DepartmentOfForeignAffairs = PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>();
			this.ChangeCenterEmpire(PlayerEmpire);
		}
	}

	/// <summary>
	/// Rebuilds the ring population from all major empires except the center, in provider order;
	/// sorting is left to Refresh. A null center leaves CenterGuiEmpire null and the list empty.
	/// </summary>
	private void ChangeCenterEmpire(Empire centerEmpire)
	{
		diplomacyAllianceSidePanel.Unbind();
		diplomacyContextualEffectsSidePanel.Unbind();
		this.CenterGuiEmpire = null;
		this.otherGuiEmpires.Clear();
		if (centerEmpire != null)
		{
			this.CenterGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(centerEmpire);
			for (int i = 0; i < Gui.GuiWrapperProviderService.GuiEmpires.Count; i++)
			{
				var guiEmpire = Gui.GuiWrapperProviderService.GuiEmpires[i];
				if (guiEmpire.IsMajor && !object.ReferenceEquals(guiEmpire, this.CenterGuiEmpire))
				{
					this.otherGuiEmpires.Add(guiEmpire);
				}
			}
			diplomacyAllianceSidePanel.Bind(CenterGuiEmpire);
			diplomacyContextualEffectsSidePanel.Bind(CenterGuiEmpire);
		}
		this.Dirty = true;
	}
	#endregion // callback

	/// <summary>
	/// Walks the sorted list and appends an empire to the last group when that group's first member
	/// has the same non-null alliance; otherwise it starts a new group. Example: [A1,A2,B1,n,n]
	/// becomes [[A1,A2],[B1],[n],[n]].
	/// </summary>
	private void BuildListOfEmpiresGroups()
	{
		guiEmpiresGroups.Clear();
		for (int i = 0; i < otherGuiEmpires.Count; i++)
		{
			if (guiEmpiresGroups.Count > 0 &&
				 guiEmpiresGroups[guiEmpiresGroups.Count - 1] != null &&
				 guiEmpiresGroups[guiEmpiresGroups.Count - 1].Count > 0 &&
				 guiEmpiresGroups[guiEmpiresGroups.Count - 1][0].Alliance != null &&
				 guiEmpiresGroups[guiEmpiresGroups.Count - 1][0].Alliance == otherGuiEmpires[i].Alliance)
			{
				guiEmpiresGroups[guiEmpiresGroups.Count - 1].Add(otherGuiEmpires[i]);
			}
			else
			{
				List<GuiEmpire> newGuiEmpiresGroup = new List<GuiEmpire>();
				newGuiEmpiresGroup.Add(otherGuiEmpires[i]);
				guiEmpiresGroups.Add(newGuiEmpiresGroup);
			}
		}
	}

	/// <summary>
	/// Runs once per frame while shown and does work only when the flag is set. With no hover, or
	/// in swap mode, everything is undimmed and all context menus are hidden.
	/// </summary>
	private IEnumerator UpdateHoverStatus()
	{
		while (Shown)
		{
			if (this.dirtyHoverStatus)
			{
				if (this.HoveredGuiEmpire == null || this.InSwapMode)
				{
					foreach (var otherGuiEmpire in this.otherGuiEmpires)
					{
						var empireSector = this.empireSectorByGuiEmpire[otherGuiEmpire];
						var leaderCard = this.leaderCardsByGuiEmpire[otherGuiEmpire];
						var relationSector = this.relationSectorByGuiEmpire[otherGuiEmpire];
						empireSector.DisableDimming();
						relationSector.DisableDimming();
						leaderCard.DisableDimming();
						leaderCard.HideContextMenu();
					}
				}
				else
				{
					EmpireSector hoveredEmpireSector;
					LeaderCard hoveredLeaderCard;
					if (this.empireSectorByGuiEmpire.TryGetValue(this.HoveredGuiEmpire, out hoveredEmpireSector) && this.leaderCardsByGuiEmpire.TryGetValue(this.HoveredGuiEmpire, out hoveredLeaderCard))
					{
						if (hoveredLeaderCard.InspectedGuiEmpire != null && hoveredLeaderCard.InspectedGuiEmpire.Empire != null)
						{
							foreach (var otherGuiEmpire in this.otherGuiEmpires)
							{
								var empireSector = this.empireSectorByGuiEmpire[otherGuiEmpire];
								var leaderCard = this.leaderCardsByGuiEmpire[otherGuiEmpire];
								var relationSector = this.relationSectorByGuiEmpire[otherGuiEmpire];
								// The hovered empire stays undimmed and shows its context menu
								// only if known and not eliminated. Other empires dim, but their
								// relation arc stays lit when it contains the hovered empire.
								if (otherGuiEmpire.Index == this.HoveredGuiEmpire.Index)
								{
									leaderCard.DisableDimming();
									empireSector.DisableDimming();
									relationSector.DisableDimming();
									if (hoveredEmpireSector.IsKnown && !hoveredLeaderCard.InspectedGuiEmpire.Empire.HasBeenEliminated)
									{
										leaderCard.ShowContextMenu();
									}
									else
									{
										leaderCard.HideContextMenu();
									}
								}
								else
								{
									leaderCard.EnableDimming();
									empireSector.EnableDimming();
									if (!relationSector.InspectedGuiEmpiresGroup.Contains(this.HoveredGuiEmpire))
									{
										relationSector.EnableDimming();
									}
									else
									{
										relationSector.DisableDimming();
									}
									leaderCard.HideContextMenu();
								}
							}
						}
					}
				}
				this.dirtyHoverStatus = false;
			}

			yield return null;
		}
	}

	/// <summary>
	/// Returns the first set whose SetName equals teamName, or the defaults when none matches.
	/// </summary>
	private MaterialSetData RetrieveMetaplotData(string teamName)
	{
		for (int i = 0; i < this.MetaplotHologramMaterials.Length; ++i)
		{
			if (this.MetaplotHologramMaterials[i].SetName == teamName)
			{
				return this.MetaplotHologramMaterials[i];
			}
		}
		return this.DefaultHologramMaterials;
	}

	private void OnApplyHighDefinition(float scale)
	{
		this.Dirty = true;
	}

	#region IAnimationDataProvider

	/// <summary>
	/// One shared instance is yielded to every matching receiver by GetAnimationDatas.
	/// </summary>
	private AnimationData animationData = new AnimationData()
	{
		Name = "Select",
		Type = AnimationEventType.Trigger
	};

	#endregion
}
