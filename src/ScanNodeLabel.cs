/*
 * Draws and keeps current the on-map label for one galaxy node: its name and relation color,
 * planet circles, owner arcs, trade and traitor info, hacking markers and layer-dependent fading.
 * BindStarSystemNode attaches the label to a node, subscribes to node, star-system, cursor and
 * hacking events, and builds the list of colonized systems at that node; UnbindStarSystemNode
 * undoes all of it. Most events either rebuild that list, call Refresh directly, or set a dirty
 * flag that Update turns into one Refresh per frame. Refresh works out an ownership category from
 * the visible systems and then runs the per-section refresh helpers in a set order, because later
 * steps read visibility flags that earlier steps set.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using UnityEngine;

public class ScanNodeLabel : GuiBehaviour
{
	/// <summary>
	/// Base vertical offset of ContentTable; Refresh adds planetsLineOffsetY and scales the sum by
	/// the current upscale factor.
	/// </summary>
	private static readonly float baseContentTablePositionY = -44f;

	private static readonly float planetsLineOffsetY = -14f;

	public AgePrimitive StarCircle;

	public AgeTransform OwnerCircleTable;

	public Transform OwnerCirclePrefab;

	public AgeTransform ContentTable;

	public LabelMetaModifier MainMetaModifier;

	[Header("Name & Relation")]
	public AgeTransform NameGroup;

	public AgePrimitiveImage NameBackground;

	public AgePrimitiveLabel NameLabel;

	public AgePrimitiveImage RelationBar;

	[Header("Planets")]
	public AgeTransform PlanetsLine;

	public AgeTransform PlanetCirclesTable;

	public Transform PlanetCircleItemPrefab;

	[Header("Traitors And Trade Line")]
	public AgeTransform TraitorAndTradeLine;

	public AgeTransform TraitorAndTradeTable;

	public AgePrimitiveImage TradeInfrastructureSymbol;

	public Transform TradeIncomeDupletPrefab;

	public AgeTransform TradeCompanyGroup;

	public AgePrimitiveImage TradeCompanyIcon;

	public AgePrimitiveLabel TradeCompanyName;

	public AgeTransform CompanyIncomeGroup;

	public StarSystemManagementScanViewItemRating TradeRatingGroup;

	public AgeTooltip TradeEfficiencyTooltip;

	public AgeTransform TraitorCountGroup;

	public AgePrimitiveLabel TraitorCountLabel;

	public AgeTransform BlackoutIcon;

	[Header("Contextual & Hacking Icons")]
	public AgeTransform BestSystemIcon;

	public AgeTransform HackingSpeedBonusIcon;

	public AgeTransform HackingIconsTable;

	public AgeTransform HackingWaypointIcon;

	public AgeTransform HackingStartingPointIcon;

	public AgeTransform HackingOperationBackdoorsTable;

	public Transform HackingOperationBackdoorItem;

	public ScanNodeLabelHackingProgramPanel DefensiveProgramsPanel;

	public ScanNodeLabelHackingProgramPanel OffensiveProgramsPanel;

	[Header("Hacking Programs")]
	public AgeTransform DefenseHackingProgramEncountersAttackerGroup;

	public AgeTransform DefenseHackingProgramEncountersDefenderGroup;

	/// <summary>
	/// Every LabelMetaModifier found under this object in Awake, plus the modifiers of owner arcs
	/// added later by RefreshOwnerCircle; layer changes animate each entry.
	/// </summary>
	private List<LabelMetaModifier> metaModifiers;

	/// <summary>
	/// Layer the label last animated to; Refresh and the mouse callbacks re-animate
	/// MainMetaModifier to it after changing alphas.
	/// </summary>
	private StaticString currentLayerDescriptor;

	/// <summary>
	/// Alpha that Refresh gives to entries 2 and 3 of MainMetaModifier.TargetAlphas: 1 when
	/// IsImportant holds, else 0. OnMouseLeaveCb restores the alphas to this value.
	/// </summary>
	private float defaultTradeLayersAlpha;

	private GameNode privateGameNode;

	private CursorTarget galaxyNodeCursorTarget;

	private ColonizedStarSystem privateMainColonizedStarSystem;

	/// <summary>
	/// Systems at this node that the player empire can see, with the player's own systems sorted
	/// first; Refresh and the relation logic read only this list.
	/// </summary>
	private List<ColonizedStarSystem> filteredColonizedStarSystems = new List<ColonizedStarSystem>();

	/// <summary>
	/// Every colonized system at the node, visible or not; kept so the four per-system event
	/// handlers can be removed again.
	/// </summary>
	private List<ColonizedStarSystem> colonizedStarSystems = new List<ColonizedStarSystem>();

	private List<ColonizedStarSystem> visibleGhostStarSystems = new List<ColonizedStarSystem>();

	private GuiColonizedStarSystem guiColonizedStarSystem;

	private ResourceIncome resourceIncomes = new ResourceIncome();

	/// <summary>
	/// One color per owner arc; RefreshOwnerCircle divides the circle by this count, so it must be
	/// filled before the owner table is refreshed.
	/// </summary>
	private List<Color> colorsCache = new List<Color>();

	/// <summary>
	/// Tint colors read in Awake so RefreshHackingIcons and RefreshNameGroup can restore them after
	/// overriding them.
	/// </summary>
	private Color baseStarCircleColor;

	private Color nameBackgroundColor;

	private Color nameLabelColor;

	private ICursorService privateCursorService;

	private IGalaxyPositioningService galaxyPositioningService;

	private InterpreterContext interpreterContext = new InterpreterContext();

	private IHackingService hackingService;

	private List<PlanetCircleItem> planetCircleItems = new List<PlanetCircleItem>();

	private object[] tradingLocalCurrentScoreFormula;

	private object[] tradingLocalPotentialScoreFormula;

	private object[] tradingQualityScoreFormula;

	private float[] tradingQualityScoreRatings;

	private List<AgePrimitiveArc> ownerCircleItems = new List<AgePrimitiveArc>();

	/// <summary>
	/// Set by the traitor-collection handler; Update turns it into at most one Refresh per frame.
	/// </summary>
	private bool dirty;

	public IStarLabelInfoProvider StarLabelInfoProvider { get; set; }

	/// <summary>
	/// Assigning moves the CursorChanged subscription from the old service to the new one;
	/// assigning null only unsubscribes.
	/// </summary>
	public ICursorService CursorService
	{
		get
		{
			return this.privateCursorService;
		}
		set
		{
			if (this.privateCursorService != null)
			{
				this.privateCursorService.CursorChanged -= this.CursorService_CursorChanged;
			}
			this.privateCursorService = value;
			if (this.privateCursorService != null)
			{
				this.privateCursorService.CursorChanged += this.CursorService_CursorChanged;
			}
		}
	}

	/// <summary>
	/// Assigning removes every handler from the previous node and adds them to the new one. The six
	/// star-system events are only wired when the node is a StarSystemNode, and the removal mirrors
	/// that cast so the two sets stay matched.
	/// </summary>
	public GameNode GameNode
	{
		get
		{
			return this.privateGameNode;
		}
		set
		{
			if (this.privateGameNode != null)
			{
				this.privateGameNode.Exploration.OnStateChanged -= this.Exploration_OnStateChanged;
				this.privateGameNode.Visibility.OnLayerChanged -= this.Visibility_OnLayerChanged;
				this.privateGameNode.OnDockedEntitiesCollectionChanged -= this.GameNode_OnDockedEntitiesCollectionChanged;
				this.privateGameNode.EncounterFinalized -= this.GameNode_EncounterFinalized;
				this.privateGameNode.SystemWhichInfluencesChanged -= this.GameNode_SystemWhichInfluencesChanged;
				this.privateGameNode.HackingChanged -= this.GameNode_HackingChanged;
				StarSystemNode previousStarSystemNode = this.privateGameNode as StarSystemNode;
				if (previousStarSystemNode != null)
				{
					previousStarSystemNode.OnColonizationChanged -= this.StarSystemNode_OnColonizationChanged;
					previousStarSystemNode.OnPlanetsVisibilityChanged -= this.StarSystemNode_OnPlanetsVisibilityChanged;
					previousStarSystemNode.OnNameChanged -= this.StarSystemNode_OnNameChanged;
					previousStarSystemNode.Refreshed -= this.StarSystemNode_Refreshed;
					previousStarSystemNode.PlanetsChanged -= this.StarSystemNode_PlanetsChanged;
					previousStarSystemNode.OnPlanetConstructonStatusChanged -= this.StarSystemNode_OnPlanetConstructionStatusChanged;
				}
			}
			this.privateGameNode = value;
			if (this.privateGameNode != null)
			{
				this.privateGameNode.Exploration.OnStateChanged += this.Exploration_OnStateChanged;
				this.privateGameNode.Visibility.OnLayerChanged += this.Visibility_OnLayerChanged;
				this.privateGameNode.OnDockedEntitiesCollectionChanged += this.GameNode_OnDockedEntitiesCollectionChanged;
				this.privateGameNode.EncounterFinalized += this.GameNode_EncounterFinalized;
				this.privateGameNode.SystemWhichInfluencesChanged += this.GameNode_SystemWhichInfluencesChanged;
				this.privateGameNode.HackingChanged += this.GameNode_HackingChanged;
				StarSystemNode newStarSystemNode = this.privateGameNode as StarSystemNode;
				if (newStarSystemNode != null)
				{
					newStarSystemNode.OnColonizationChanged += this.StarSystemNode_OnColonizationChanged;
					newStarSystemNode.OnPlanetsVisibilityChanged += this.StarSystemNode_OnPlanetsVisibilityChanged;
					newStarSystemNode.OnNameChanged += this.StarSystemNode_OnNameChanged;
					newStarSystemNode.Refreshed += this.StarSystemNode_Refreshed;
					newStarSystemNode.PlanetsChanged += this.StarSystemNode_PlanetsChanged;
					newStarSystemNode.OnPlanetConstructonStatusChanged += this.StarSystemNode_OnPlanetConstructionStatusChanged;
				}
			}
		}
	}

	public StarSystemNode StarSystemNode
	{
		get
		{
			return this.GameNode as StarSystemNode;
		}
	}

	private bool PlanetsVisibility { get; set; }

	public ColonizedStarSystem MainColonizedStarSystem
	{
		get
		{
			return this.privateMainColonizedStarSystem;
		}
		// Moves the MothershipAttached subscription so that only the current main system, and only
		// when it is an ExploitedStarSystem, can trigger a rebuild.
		private set
		{
			if (this.privateMainColonizedStarSystem != null && this.privateMainColonizedStarSystem is ExploitedStarSystem)
			{
				(this.privateMainColonizedStarSystem as ExploitedStarSystem).MothershipAttached -= this.ExploitedStarSystemNode_MothershipAttached;
			}
			this.privateMainColonizedStarSystem = value;
			if (this.privateMainColonizedStarSystem != null && this.privateMainColonizedStarSystem is ExploitedStarSystem)
			{
				(this.privateMainColonizedStarSystem as ExploitedStarSystem).MothershipAttached += this.ExploitedStarSystemNode_MothershipAttached;
			}
		}
	}

	public ColonizedStarSystem GhostColonizedStarSystem { get; private set; }

	public bool CulledIn { get; set; }

	private EntityVisibility.Layer VisibilityLayer { get; set; }

	private EntityExploration.State ExplorationState { get; set; }

	/// <summary>
	/// True when the label carries something the player should see even without hovering: a system
	/// the player owns or holds as a ghost, visible program or encounter groups, a player beacon, a
	/// player operation targeting or currently stepping through this node, a waypoint or
	/// best-system icon, or a player backdoor. It reads icon visibility, so it only gives current
	/// results after Refresh has refreshed those icons.
	/// </summary>
	private bool IsImportant
	{
		get
		{
			if (this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire == Gui.PlayerEmpire)
			{
				return true;
			}
			if (this.GhostColonizedStarSystem != null && this.GhostColonizedStarSystem.Empire == Gui.PlayerEmpire)
			{
				return true;
			}
			if (this.OffensiveProgramsPanel.AgeTransform.Visible || this.DefensiveProgramsPanel.AgeTransform.Visible)
			{
				return true;
			}
			if (this.DefenseHackingProgramEncountersAttackerGroup.Visible || this.DefenseHackingProgramEncountersDefenderGroup.Visible)
			{
				return true;
			}
			for (int i = 0; i < this.GameNode.HackingBeacons.Count; i++)
			{
				if (this.GameNode.HackingBeacons[i].EmpireIndex == Gui.PlayerEmpire.Index)
				{
					return true;
				}
			}
			foreach (HackingOperation playerHackingOperation in this.hackingService.GetEmpireHackingOperations(Gui.PlayerEmpire))
			{
				if (playerHackingOperation.Target.GUID == this.GameNode.GUID)
				{
					return true;
				}
			}
			for (int j = 0; j < this.GameNode.HackingOperationsPassingThrough.Count; j++)
			{
				// An operation counts only when its current step is a node step at this very node
				// and the operation belongs to the player; operations merely routed through do
				// not.
				HackingOperation hackingOperation = this.GameNode.HackingOperationsPassingThrough[j];
				NodeHackingOperationStep nodeHackingOperationStep = hackingOperation.CurrentStep as NodeHackingOperationStep;
				if (nodeHackingOperationStep != null && nodeHackingOperationStep.GameNode.GUID == this.GameNode.GUID && hackingOperation.EmpireIndex == Gui.PlayerEmpire.Index)
				{
					return true;
				}
			}
			if (this.HackingWaypointIcon.Visible)
			{
				return true;
			}
			if (this.BestSystemIcon.Visible)
			{
				return true;
			}
			// The outer count check only skips the loop; the loop alone decides whether any
			// backdoor belongs to the player.
			if (this.GameNode.HackingOperationBackdoors.Count > 0)
			{
				for (int k = 0; k < this.GameNode.HackingOperationBackdoors.Count; k++)
				{
					if (this.GameNode.HackingOperationBackdoors[k].Empire == Gui.PlayerEmpire)
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Order matters: GameNode must be set before the cursor target and colonized-system lookups,
	/// which use its NodePosition. The hacking service is obtained last, so nothing here may call
	/// Refresh or IsImportant before it. Every meta modifier is reset to its first layer and the
	/// label starts on MainMetaModifier's first layer name.
	/// </summary>
	public void BindStarSystemNode(GameNode gameNode)
	{
		this.CursorService = Services.GetService<ICursorService>();
		this.galaxyPositioningService = Services.GetService<IGalaxyPositioningService>();
		this.GameNode = gameNode;
		Gui.AssertNotNull(this.GameNode);
		GalaxyNode galaxyEntity = this.galaxyPositioningService.GetGalaxyEntity<GalaxyNode>(this.GameNode.NodePosition);
		Gui.AssertNotNull(galaxyEntity);
		this.galaxyNodeCursorTarget = galaxyEntity.GetComponent<CursorTarget>();
		Gui.AssertNotNull(this.galaxyNodeCursorTarget);
		this.RebuildColonizedStarSystemsList();
		this.BindPlanetItems();
		// Starts on the first layer name of MainMetaModifier; ShowOrHideIfVisibleByEmpire later
		// moves to the provider's current layer when the label becomes visible.
		this.currentLayerDescriptor = this.MainMetaModifier.LayerDescriptorNames[0];
		for (int i = 0; i < this.metaModifiers.Count; i++)
		{
			this.metaModifiers[i].ResetToFirstLayer();
		}
		this.RebuildLabelSize();
		this.DefensiveProgramsPanel.Bind(this.GameNode, typeof(DefenseHackingProgramDefinition));
		this.OffensiveProgramsPanel.Bind(this.GameNode, typeof(OffenseHackingProgramDefinition));
		this.hackingService = Services.GetService<IHackingService>();
		Gui.AssertNotNull(this.hackingService);
		this.hackingService.DefenseHackingProgramEncountersCollectionChanged += this.HackingService_DefenseHackingProgramEncountersCollectionChanged;
	}

	/// <summary>
	/// Reverses BindStarSystemNode: unbinds planet items, drops the system subscriptions, clears
	/// the main system (which drops its mothership handler), detaches services and node, and hides
	/// the label.
	/// </summary>
	public void UnbindStarSystemNode()
	{
		for (int i = 0; i < this.planetCircleItems.Count; i++)
		{
			this.planetCircleItems[i].Unbind();
		}
		this.planetCircleItems.Clear();
		this.filteredColonizedStarSystems.Clear();
		for (int i = 0; i < this.colonizedStarSystems.Count; i++)
		{
			this.colonizedStarSystems[i].OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
			this.colonizedStarSystems[i].DescriptorCollectionChanged -= this.ColonizedStarSystem_DescriptorCollectionChanged;
			this.colonizedStarSystems[i].OnVisibilityLayerChanged -= this.ColonizedStarSystem_OnVisibilityLayerChanged;
			this.colonizedStarSystems[i].TraitorCollectionChange -= this.ColonizedStarSystem_TraitorCollectionChange;
		}
		this.colonizedStarSystems.Clear();
		this.MainColonizedStarSystem = null;
		this.galaxyPositioningService = null;
		this.CursorService = null;
		this.GameNode = null;
		base.AgeTransform.Visible = false;
		this.DefensiveProgramsPanel.Unbind();
		this.OffensiveProgramsPanel.Unbind();
		if (this.hackingService != null)
		{
			this.hackingService.DefenseHackingProgramEncountersCollectionChanged -= this.HackingService_DefenseHackingProgramEncountersCollectionChanged;
			this.hackingService = null;
		}
	}

	/// <summary>
	/// Returns whether the modifier gives the provider's current layer a positive alpha. Example:
	/// names [A, B, C] with alphas [1, 0, 0.5] make A and C visible, so the result is true only if
	/// the current layer is A or C. A modifier whose alpha list length differs from its name list
	/// length is reported and treated as not visible.
	/// </summary>
	public bool IsVisibleAtCurrentLayer(LabelMetaModifier metaModifier)
	{
		if (metaModifier.TargetAlphas.Count != metaModifier.LayerDescriptorNames.Count)
		{
			Gui.LogWarning("This LabelMetaModifier doesn't target Alpha.");
			return false;
		}
		List<StaticString> visibleLayerNames = new List<StaticString>();
		for (int i = 0; i < metaModifier.LayerDescriptorNames.Count; i++)
		{
			if (metaModifier.TargetAlphas[i] > 0f)
			{
				visibleLayerNames.Add(metaModifier.LayerDescriptorNames[i]);
			}
		}
		// Compares against the provider's current layer, not this label's stored
		// currentLayerDescriptor.
		return visibleLayerNames.Contains(this.StarLabelInfoProvider.CurrentLayerDescriptor);
	}

	public void OnLayerDescriptorChanged(StaticString targetLayerDescriptor)
	{
		this.currentLayerDescriptor = targetLayerDescriptor;
		for (int i = 0; i < this.metaModifiers.Count; i++)
		{
			this.metaModifiers[i].AnimateToLayer(targetLayerDescriptor);
		}
	}

	/// <summary>
	/// Places the label so its centre sits on the node's screen point. WorldToScreenPoint measures
	/// y from the bottom, so it is flipped with Screen.height. Example: screen height 1080, point
	/// (500, 300), width 100, height 40 gives x 450 and y 1080 - 300 - 20 = 760.
	/// </summary>
	public void RefreshPositionAndSize(Camera camera)
	{
		if (this.GameNode != null)
		{
			Vector3 position = (Vector3)this.GameNode.GalaxyPosition;
			Vector3 vector = camera.WorldToScreenPoint(position);
			base.AgeTransform.Position = new Rect(vector.x - base.AgeTransform.Width * 0.5f, (float)Screen.height - vector.y - 0.5f * base.AgeTransform.Position.height, base.AgeTransform.Position.width, base.AgeTransform.Position.height);
		}
	}

	/// <summary>
	/// Rebuilds every per-node list from the repository and re-subscribes to each system found. The
	/// main system is the last Colony in the sorted visible list, so with several colonies the last
	/// one after sorting wins. The ghost is the last player-owned Ghost. A null result from the
	/// repository leaves all lists empty and both systems null.
	/// </summary>
	public void RebuildColonizedStarSystemsList()
	{
		this.guiColonizedStarSystem = null;
		this.MainColonizedStarSystem = null;
		this.GhostColonizedStarSystem = null;
		for (int i = 0; i < this.colonizedStarSystems.Count; i++)
		{
			this.colonizedStarSystems[i].OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
			this.colonizedStarSystems[i].DescriptorCollectionChanged -= this.ColonizedStarSystem_DescriptorCollectionChanged;
			this.colonizedStarSystems[i].OnVisibilityLayerChanged -= this.ColonizedStarSystem_OnVisibilityLayerChanged;
			this.colonizedStarSystems[i].TraitorCollectionChange -= this.ColonizedStarSystem_TraitorCollectionChange;
		}
		this.colonizedStarSystems.Clear();
		this.filteredColonizedStarSystems.Clear();
		this.visibleGhostStarSystems.Clear();
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Gui.AssertNotNull(colonizedStarSystemRepositoryService);
		IEnumerable<ColonizedStarSystem> values = colonizedStarSystemRepositoryService.GetValues(this.GameNode.NodePosition);
		if (values != null)
		{
			foreach (ColonizedStarSystem systemAtNode in values)
			{
				this.colonizedStarSystems.Add(systemAtNode);
				systemAtNode.OnStarSystemStateChanged += this.ColonizedStarSystem_OnStarSystemStateChanged;
				systemAtNode.DescriptorCollectionChanged += this.ColonizedStarSystem_DescriptorCollectionChanged;
				systemAtNode.OnVisibilityLayerChanged += this.ColonizedStarSystem_OnVisibilityLayerChanged;
				systemAtNode.TraitorCollectionChange += this.ColonizedStarSystem_TraitorCollectionChange;
				// Only systems whose visibility value for the player is at least 1 go into the
				// filtered list; hidden ones are still tracked for events.
				if ((byte)systemAtNode.Visibility[Gui.PlayerEmpire] >= 1)
				{
					this.filteredColonizedStarSystems.Add(systemAtNode);
				}
			}
			// The comparer gives -1 when only a is the player's and +1 when only b is, so player
			// systems move to the front. List.Sort is not stable, so the order among other systems
			// can change.
			this.filteredColonizedStarSystems.Sort((ColonizedStarSystem a, ColonizedStarSystem b) => ((a.Empire == Gui.PlayerEmpire) ? -1 : 0) + ((b.Empire == Gui.PlayerEmpire) ? 1 : 0));
		}
		for (int i = 0; i < this.filteredColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = this.filteredColonizedStarSystems[i];
			if (colonizedStarSystem.State == StarSystemState.Colony)
			{
				this.MainColonizedStarSystem = colonizedStarSystem;
				this.guiColonizedStarSystem = new GuiColonizedStarSystem(this.MainColonizedStarSystem);
			}
			if (colonizedStarSystem.State == StarSystemState.Ghost)
			{
				this.visibleGhostStarSystems.Add(colonizedStarSystem);
				if (colonizedStarSystem.Empire == Gui.PlayerEmpire)
				{
					this.GhostColonizedStarSystem = colonizedStarSystem;
				}
			}
		}
	}

	/// <summary>
	/// Recomputes everything shown. The step order matters: hacking icons must be refreshed before
	/// the star-circle choice and highlight, and IsImportant must come after all icon refreshes
	/// because it reads their visibility. Does nothing while no node is bound.
	/// </summary>
	public void Refresh()
	{
		if (this.GameNode != null)
		{
			this.RefreshPositionAndSize(Gui.GetCamera());
			ScanNodeLabel.ScanNodeOwnership scanNodeOwnership = ScanNodeLabel.ScanNodeOwnership.Neutral;
			this.colorsCache.Clear();
			// First pass: every non-Lost system owned by the player or in Colony state adds one
			// arc color, and any non-Lost player system makes the node Own.
			if (this.filteredColonizedStarSystems.Count > 0)
			{
				using (List<ColonizedStarSystem>.Enumerator enumerator = this.filteredColonizedStarSystems.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						ColonizedStarSystem filteredSystem = enumerator.Current;
						if (filteredSystem.State != StarSystemState.Lost)
						{
							if (filteredSystem.Empire == Gui.PlayerEmpire || filteredSystem.State == StarSystemState.Colony)
							{
								this.colorsCache.Add(filteredSystem.Empire.Color);
							}
							if (filteredSystem.Empire == Gui.PlayerEmpire)
							{
								scanNodeOwnership = ScanNodeLabel.ScanNodeOwnership.Own;
							}
						}
					}
				}
				// Second pass, only when not Own: the first pirate or minor system decides the
				// category. The first other non-player system stops the scan, marking Enemy if its
				// relation value is at most ColdWar's and leaving Neutral otherwise. Player
				// systems reaching here are Lost ones and are passed over.
				if (scanNodeOwnership != ScanNodeLabel.ScanNodeOwnership.Own)
				{
					using (List<ColonizedStarSystem>.Enumerator enumerator = this.filteredColonizedStarSystems.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							ColonizedStarSystem hostileCandidateSystem = enumerator.Current;
							if (hostileCandidateSystem.Empire is PirateEmpire)
							{
								scanNodeOwnership = ScanNodeLabel.ScanNodeOwnership.Pirate;
								break;
							}
							if (hostileCandidateSystem.Empire is MinorEmpire)
							{
								scanNodeOwnership = ScanNodeLabel.ScanNodeOwnership.Minor;
								break;
							}
							if (hostileCandidateSystem.Empire != Gui.PlayerEmpire)
							{
								DiplomaticRelationState hostileRelationState = this.StarLabelInfoProvider.PlayerDepartmentOfForeignAffairs.GetDiplomaticRelation(hostileCandidateSystem.Empire).State;
								if (DiplomaticRelationState.GetDiplomaticRelationStateValue(hostileRelationState.Name) <= DiplomaticRelationState.GetDiplomaticRelationStateValue(DiplomaticRelationState.Names.Major.ColdWar))
								{
									scanNodeOwnership = ScanNodeLabel.ScanNodeOwnership.Enemy;
								}
								break;
							}
						}
					}
				}
				// Third pass, only when still Neutral: the first non-player system whose relation
				// value is at least Peace's makes the node Ally. Example: one visible system of an
				// empire whose relation lies between ColdWar and Peace leaves the node Neutral.
				if (scanNodeOwnership == ScanNodeLabel.ScanNodeOwnership.Neutral)
				{
					using (List<ColonizedStarSystem>.Enumerator enumerator = this.filteredColonizedStarSystems.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							ColonizedStarSystem allyCandidateSystem = enumerator.Current;
							if (allyCandidateSystem.Empire != Gui.PlayerEmpire)
							{
								DiplomaticRelationState allyRelationState = this.StarLabelInfoProvider.PlayerDepartmentOfForeignAffairs.GetDiplomaticRelation(allyCandidateSystem.Empire).State;
								if (DiplomaticRelationState.GetDiplomaticRelationStateValue(allyRelationState.Name) >= DiplomaticRelationState.GetDiplomaticRelationStateValue(DiplomaticRelationState.Names.Major.Peace))
								{
									scanNodeOwnership = ScanNodeLabel.ScanNodeOwnership.Ally;
									break;
								}
							}
						}
					}
				}
			}
			this.RefreshNameGroup(scanNodeOwnership);
			this.RefreshPlanetsLine();
			int traitorCount = (this.MainColonizedStarSystem != null) ? this.MainColonizedStarSystem.GetTraitorsCount(Gui.PlayerEmpire) : 0;
			this.TraitorCountGroup.Visible = (traitorCount > 0);
			if (this.TraitorCountGroup.Visible)
			{
				this.TraitorCountLabel.Text = traitorCount.ToString();
				// Centres the count in its group, shifted right by 6 scaled pixels. Example:
				// upscale 1, group width 40, label width 10 gives X = 6 + 20 - 5 = 21.
				this.TraitorCountLabel.AgeTransform.X = 6f * AgeUtils.CurrentUpscaleFactor() + this.TraitorCountGroup.Width * 0.5f - this.TraitorCountLabel.AgeTransform.Width * 0.5f;
				this.TraitorCountLabel.AgeTransform.Y = this.TraitorCountGroup.Height * 0.5f - this.TraitorCountLabel.AgeTransform.Height * 0.5f;
			}
			this.RefreshTradingScore();
			this.RefreshContextualIcons(scanNodeOwnership);
			this.RefreshHackingIcons();
			this.RefreshBlackoutIcon();
			// The trade line is shown when any of its three parts is visible, so it must follow
			// the traitor, trade-score and contextual-icon refreshes.
			this.TraitorAndTradeLine.Visible = (this.TraitorCountGroup.Visible || this.TradeRatingGroup.AgeTransform.Visible || this.TradeInfrastructureSymbol.Visible);
			if (this.TraitorAndTradeLine.Visible)
			{
				this.TraitorAndTradeTable.ArrangeChildren(false);
			}
			this.HackingIconsTable.ArrangeChildren(false);
			this.ContentTable.ArrangeChildren(false);
			// Example: upscale 1 gives (-44 - 14) = -58; upscale 2 gives -116.
			this.ContentTable.Y = (ScanNodeLabel.baseContentTablePositionY + ScanNodeLabel.planetsLineOffsetY) * AgeUtils.CurrentUpscaleFactor();
			// The plain star circle replaces owner arcs when no owner colors were collected or
			// when the node is a hacking waypoint or starting point.
			this.StarCircle.AgeTransform.Visible = (this.colorsCache.Count == 0 || this.HackingWaypointIcon.Visible || this.HackingStartingPointIcon.Visible);
			this.OwnerCircleTable.Visible = !this.StarCircle.AgeTransform.Visible;
			// Cleared before the table refresh because RefreshOwnerCircle appends each arc again;
			// RefreshCircleHighlight reads the list.
			this.ownerCircleItems.Clear();
			if (this.OwnerCircleTable.Visible)
			{
				this.OwnerCircleTable.ReserveChildren(this.colorsCache.Count, this.OwnerCirclePrefab, "OwnerCircle");
				this.OwnerCircleTable.RefreshChildrenIList<Color>(this.colorsCache, new AgeTransform.RefreshTableItem<Color>(this.RefreshOwnerCircle));
			}
			this.RefreshCircleHighlight();
			bool isImportant = this.IsImportant;
			// Important labels keep MainMetaModifier entries 2 and 3 at full alpha; others keep
			// them at 0 until hovered.
			this.defaultTradeLayersAlpha = (isImportant ? 1f : 0f);
			this.MainMetaModifier.TargetAlphas[2] = this.defaultTradeLayersAlpha;
			this.MainMetaModifier.TargetAlphas[3] = this.defaultTradeLayersAlpha;
			this.MainMetaModifier.AnimateToLayer(this.currentLayerDescriptor);
		}
	}

	/// <summary>
	/// Stores the looking empire's visibility layer, exploration state and planet visibility for
	/// later refreshes. The label is shown only when the exploration state's byte value is at least
	/// 2 and the layer is Known, Visible or Exposed. Becoming visible syncs the layer and refreshes
	/// once; a label already visible is not refreshed here, and in every other case it is hidden.
	/// </summary>
	public void ShowOrHideIfVisibleByEmpire(Empire lookingEmpire)
	{
		Gui.AssertNotNull(this.GameNode);
		this.VisibilityLayer = this.GameNode.Visibility[lookingEmpire];
		this.ExplorationState = this.GameNode.Exploration[lookingEmpire];
		this.PlanetsVisibility = this.StarSystemNode.PlanetsVisibility[lookingEmpire.Index];
		if ((byte)this.ExplorationState >= 2)
		{
			if (this.VisibilityLayer == EntityVisibility.Layer.Known || this.VisibilityLayer == EntityVisibility.Layer.Visible || this.VisibilityLayer == EntityVisibility.Layer.Exposed)
			{
				if (!base.AgeTransform.Visible)
				{
					base.AgeTransform.Visible = true;
					this.OnLayerDescriptorChanged(this.StarLabelInfoProvider.CurrentLayerDescriptor);
					this.Refresh();
				}
				return;
			}
			if (base.AgeTransform.Visible)
			{
				base.AgeTransform.Visible = false;
			}
		}
		else if (base.AgeTransform.Visible)
		{
			base.AgeTransform.Visible = false;
		}
	}

	/// <summary>
	/// Collects the child meta modifiers and records the initial tints of the star circle, name
	/// background and name label before any refresh changes them.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.metaModifiers = new List<LabelMetaModifier>();
		LabelMetaModifier[] componentsInChildren = base.GetComponentsInChildren<LabelMetaModifier>();
		foreach (LabelMetaModifier item in componentsInChildren)
		{
			this.metaModifiers.Add(item);
		}
		this.baseStarCircleColor = this.StarCircle.TintColor;
		this.nameBackgroundColor = this.NameBackground.TintColor;
		this.nameLabelColor = this.NameLabel.TintColor;
	}

	/// <summary>
	/// The flag is cleared even while hidden, so a hidden label drops the pending refresh; it
	/// refreshes again when ShowOrHideIfVisibleByEmpire shows it.
	/// </summary>
	private void Update()
	{
		if (this.dirty)
		{
			if (base.AgeTransform.Visible)
			{
				this.Refresh();
			}
			this.dirty = false;
		}
	}

	/// <summary>
	/// Width is the rendered name width plus both pixel margins and offsets, clamped to the
	/// provider's minimum and maximum. Example: text 80 plus margins and offsets 20 gives 100; with
	/// limits 120 to 300 the label becomes 120 wide.
	/// </summary>
	private void RebuildLabelSize()
	{
		float labelWidth = this.NameLabel.Font.ComputeTextWidth(this.GameNode.LocalizedName, this.NameLabel.UsedSize, this.NameLabel.ForceCaps, false) + this.NameLabel.AgeTransform.PixelMarginLeft + this.NameLabel.AgeTransform.PixelMarginRight + this.NameLabel.AgeTransform.PixelOffsetLeft + this.NameLabel.AgeTransform.PixelOffsetRight;
		labelWidth = Mathf.Clamp(labelWidth, this.StarLabelInfoProvider.RealMinimumLabelWidth, this.StarLabelInfoProvider.RealMaximumLabelWidth);
		this.NameLabel.AgeTransform.Width = labelWidth;
	}

	private void RefreshNameGroup(ScanNodeLabel.ScanNodeOwnership ownerShip)
	{
		if ((byte)this.ExplorationState >= 2)
		{
			this.NameLabel.Text = this.GameNode.LocalizedName;
		}
		else
		{
			// Nodes not explored enough by the stored exploration state show a placeholder instead
			// of the real name.
			this.NameLabel.Text = "???";
		}
		this.NameLabel.AgeTransform.CenterOnParentHorizontally();
		this.NameLabel.AgeTransform.CenterOnParentVertically();
		switch (ownerShip)
		{
		case ScanNodeLabel.ScanNodeOwnership.Own:
			this.RelationBar.TintColor = this.StarLabelInfoProvider.OwnedSystemColorProperty;
			break;
		case ScanNodeLabel.ScanNodeOwnership.Ally:
			this.RelationBar.TintColor = this.StarLabelInfoProvider.AlliedSystemColorProperty;
			break;
		case ScanNodeLabel.ScanNodeOwnership.Enemy:
			this.RelationBar.TintColor = this.StarLabelInfoProvider.EnemySystemColorProperty;
			break;
		case ScanNodeLabel.ScanNodeOwnership.Pirate:
			this.RelationBar.TintColor = Gui.GetPaletteColor("CustomPirateEmpire");
			break;
		case ScanNodeLabel.ScanNodeOwnership.Minor:
			this.RelationBar.TintColor = Gui.GetPaletteColor("CustomMinorEmpire");
			break;
		default:
			this.RelationBar.TintColor = this.StarLabelInfoProvider.NeutralSystemColorProperty;
			break;
		}
		// The name background takes an empire color for the player's ghost system, or for the
		// player's own colony when that empire has ghost systems. The original background alpha is
		// kept and the text turns white; otherwise both tints go back to the colors saved in
		// Awake.
		ColonizedStarSystem colonizedStarSystem = this.GhostColonizedStarSystem;
		if (colonizedStarSystem == null && this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire == Gui.PlayerEmpire && this.MainColonizedStarSystem.Empire.HasGhostSystems)
		{
			colonizedStarSystem = this.MainColonizedStarSystem;
		}
		if (colonizedStarSystem != null)
		{
			Color color = colonizedStarSystem.Empire.Color;
			color.a = this.nameBackgroundColor.a;
			this.NameBackground.TintColor = color;
			this.NameLabel.TintColor = Color.white;
		}
		else
		{
			this.NameBackground.TintColor = this.nameBackgroundColor;
			this.NameLabel.TintColor = this.nameLabelColor;
		}
	}

	/// <summary>
	/// Trade symbols appear only on nodes the player owns. A headquarters at this node shows the
	/// company group and its income items; a subsidiary at the same node, checked afterwards,
	/// replaces the symbol image. The best-system icon covers any major empire's best system, with
	/// a different tooltip for the player's own.
	/// </summary>
	private void RefreshContextualIcons(ScanNodeLabel.ScanNodeOwnership ownerShip)
	{
		this.TradeInfrastructureSymbol.Visible = false;
		this.TradeCompanyGroup.Visible = false;
		if (ownerShip == ScanNodeLabel.ScanNodeOwnership.Own)
		{
			foreach (TradingCompanyStructure headquartersStructure in this.StarLabelInfoProvider.PlayerDepartmentOfCommerce.EnumerableTradingCompanyHeadQuarters)
			{
				if (headquartersStructure.NodePosition == this.GameNode.NodePosition)
				{
					this.TradeInfrastructureSymbol.Visible = true;
					this.TradeInfrastructureSymbol.Image = Gui.GetTexture("TradingCompanyHeadquarter", Gui.ImageSize.Small, null);
					this.TradeCompanyGroup.Visible = true;
					this.CompanyIncomeGroup.Visible = false;
					// The company is found by matching its Headquarters to the structure; if none
					// matches, the group stays visible with its previous icon and name and no
					// income.
					TradingCompany tradingCompany = null;
					foreach (TradingCompany playerTradingCompany in this.StarLabelInfoProvider.PlayerDepartmentOfCommerce.TradingCompanies)
					{
						if (playerTradingCompany.Headquarters == headquartersStructure)
						{
							tradingCompany = playerTradingCompany;
							break;
						}
					}
					if (tradingCompany != null)
					{
						this.TradeCompanyIcon.Image = Gui.GetTexture(tradingCompany.TradingCompanyDefinition.GuiElementReference, Gui.ImageSize.Small, null);
						this.TradeCompanyName.Text = tradingCompany.LocalizedName;
						if (tradingCompany.ResourceIncome.Count > 0)
						{
							this.CompanyIncomeGroup.Visible = true;
							this.CompanyIncomeGroup.ReserveChildren(tradingCompany.ResourceIncome.Count, this.TradeIncomeDupletPrefab, "Income");
							this.CompanyIncomeGroup.RefreshChildrenIList<ResourceIncomeItem>(tradingCompany.ResourceIncome.Items, new AgeTransform.RefreshTableItem<ResourceIncomeItem>(this.RefreshIncomeDuplet));
						}
					}
					break;
				}
			}
			foreach (TradingCompanyStructure subsidiaryStructure in this.StarLabelInfoProvider.PlayerDepartmentOfCommerce.EnumerableTradingCompanySubsidiaries)
			{
				if (subsidiaryStructure.NodePosition == this.GameNode.NodePosition)
				{
					this.TradeInfrastructureSymbol.Visible = true;
					this.TradeInfrastructureSymbol.Image = Gui.GetTexture("TradingCompanySubsidiary", Gui.ImageSize.Small, null);
					break;
				}
			}
		}
		this.BestSystemIcon.Visible = false;
		if (this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire is MajorEmpire)
		{
			DepartmentOfTheInterior departmentOfTheInterior = this.MainColonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
			Gui.AssertNotNull(departmentOfTheInterior);
			this.BestSystemIcon.Visible = (departmentOfTheInterior.BestSystem != null && departmentOfTheInterior.BestSystem.GUID == this.MainColonizedStarSystem.GUID);
			if (this.BestSystemIcon.Visible)
			{
				this.BestSystemIcon.AgeTooltip.Content = ((this.MainColonizedStarSystem.Empire == Gui.PlayerEmpire) ? "%ScanNodeLabelBestSystemDescriptionMine" : "%ScanNodeLabelBestSystemDescription");
			}
		}
		this.RefreshHackingSpeedBonusIcon();
	}

	private void RefreshIncomeDuplet(AgeTransform item, ResourceIncomeItem resourceIncomeItem, int index)
	{
		GuiTradingCompany.CommonRefreshResourceIncome(item, resourceIncomeItem);
	}

	/// <summary>
	/// Waypoint and start markers come from the current cursor only when it is a hacking-operation
	/// cursor; either marker turns the star circle white.
	/// </summary>
	private void RefreshHackingIcons()
	{
		HackingOperationCursor hackingOperationCursor = Gui.GetCursor() as HackingOperationCursor;
		this.HackingWaypointIcon.Visible = (hackingOperationCursor != null && hackingOperationCursor.CheckIfNodeIsWaypoint(this.GameNode));
		this.HackingStartingPointIcon.Visible = (hackingOperationCursor != null && hackingOperationCursor.CheckIfNodeIsStartingPoint(this.GameNode));
		if (this.HackingWaypointIcon.Visible || this.HackingStartingPointIcon.Visible)
		{
			this.StarCircle.TintColor = Color.white;
		}
		else
		{
			this.StarCircle.TintColor = this.baseStarCircleColor;
		}
		if (this.GameNode.HackingOperationBackdoors.Count > 0)
		{
			this.HackingOperationBackdoorsTable.Visible = true;
			this.HackingOperationBackdoorsTable.ReserveChildren(this.GameNode.HackingOperationBackdoors.Count, this.HackingOperationBackdoorItem, "BackdoorItem");
			this.HackingOperationBackdoorsTable.RefreshChildrenIList<HackingOperationBackdoor>(this.GameNode.HackingOperationBackdoors, new AgeTransform.RefreshTableItem<HackingOperationBackdoor>(this.RefreshBackdoorItem));
			this.HackingOperationBackdoorsTable.ArrangeChildren(false);
		}
		else
		{
			this.HackingOperationBackdoorsTable.Visible = false;
		}
		this.DefensiveProgramsPanel.Refresh();
		this.OffensiveProgramsPanel.Refresh();
		// Both encounter groups start hidden and their tooltips are reset to the localized base
		// text below, so appended lines from earlier refreshes do not pile up.
		this.DefenseHackingProgramEncountersAttackerGroup.Visible = false;
		this.DefenseHackingProgramEncountersDefenderGroup.Visible = false;
		Game game = Gui.Game;
		Gui.AssertNotNull(game);
		int turn = game.Turn;
		ReadOnlyCollection<DefenseHackingProgramEncounter> defenseHackingProgramEncounters = this.hackingService.GetDefenseHackingProgramEncounters(this.GameNode.NodePosition);
		if (defenseHackingProgramEncounters != null)
		{
			this.DefenseHackingProgramEncountersAttackerGroup.AgeTooltip.Content = Gui.Localize("%ScanNodeLabelDefenseHackingProgramEncountersAttackerDescription");
			this.DefenseHackingProgramEncountersDefenderGroup.AgeTooltip.Content = Gui.Localize("%ScanNodeLabelDefenseHackingProgramEncountersDefenderDescription");
			if (this.GameNode.IsLocked)
			{
				this.DefenseHackingProgramEncountersAttackerGroup.AgeTooltip.Content = Gui.FormatFailure(this.DefenseHackingProgramEncountersAttackerGroup.AgeTooltip.Content, FailureFlags.TracesDontStartWhenFrozen);
				this.DefenseHackingProgramEncountersDefenderGroup.AgeTooltip.Content = Gui.FormatFailure(this.DefenseHackingProgramEncountersDefenderGroup.AgeTooltip.Content, FailureFlags.TracesDontStartWhenFrozen);
			}
			// Only the player's encounters whose operation still resolves by GUID are listed. Each
			// adds one tooltip line with the turns since the encounter; example: current turn 12,
			// encounter turn 9 gives 3.
			for (int i = 0; i < defenseHackingProgramEncounters.Count; i++)
			{
				DefenseHackingProgramEncounter defenseHackingProgramEncounter = defenseHackingProgramEncounters[i];
				if (defenseHackingProgramEncounter.EmpireIndex == Gui.PlayerEmpire.Index)
				{
					HackingOperation hackingOperationByGUID = this.hackingService.GetHackingOperationByGUID(defenseHackingProgramEncounter.OperationGUID);
					if (hackingOperationByGUID != null)
					{
						int turnsSinceEncounter = turn - defenseHackingProgramEncounter.Turn;
						if (defenseHackingProgramEncounter.IsDefender)
						{
							this.DefenseHackingProgramEncountersDefenderGroup.Visible = true;
							AgeTooltip defenderTooltip = this.DefenseHackingProgramEncountersDefenderGroup.AgeTooltip;
							defenderTooltip.Content += "\n";
							defenderTooltip.Content += Gui.Localize("%ScanNodeLabelDefenseHackingProgramEncountersDefenderFormat", new object[]
							{
								turnsSinceEncounter,
								hackingOperationByGUID.Start.LocalizedName
							});
						}
						else
						{
							this.DefenseHackingProgramEncountersAttackerGroup.Visible = true;
							AgeTooltip attackerTooltip = this.DefenseHackingProgramEncountersAttackerGroup.AgeTooltip;
							attackerTooltip.Content += "\n";
							attackerTooltip.Content += Gui.Localize("%ScanNodeLabelDefenseHackingProgramEncountersAttackerFormat", new object[]
							{
								turnsSinceEncounter,
								hackingOperationByGUID.Start.LocalizedName,
								hackingOperationByGUID.Target.LocalizedName
							});
						}
					}
				}
			}
		}
	}

	private void RefreshBackdoorItem(AgeTransform tableItem, HackingOperationBackdoor backdoor, int index)
	{
		HackingOperationBackdoorItem hackingOperationBackdoorItem = tableItem.GetComponent<HackingOperationBackdoorItem>();
		if (hackingOperationBackdoorItem != null)
		{
			hackingOperationBackdoorItem.Bind(new GuiHackingOperationBackdoor(backdoor));
		}
	}

	/// <summary>
	/// Splits the full circle evenly among the owner colors. Example: three colors give index 1 the
	/// range 120 to 240, narrowed to 121 to 239 so neighbours have a gap; one color keeps the full
	/// 0 to 360.
	/// </summary>
	private void RefreshOwnerCircle(AgeTransform item, Color color, int index)
	{
		AgePrimitiveArc ownerArc = item.GetComponent<AgePrimitiveArc>();
		if (ownerArc != null)
		{
			ownerArc.MinAngle = 360f * (float)index / (float)this.colorsCache.Count;
			ownerArc.MaxAngle = 360f * ((float)index + 1f) / (float)this.colorsCache.Count;
			ownerArc.TintColor = color;
			if (this.colorsCache.Count >= 2)
			{
				ownerArc.MinAngle += 1f;
				ownerArc.MaxAngle -= 1f;
			}
			this.ownerCircleItems.Add(ownerArc);
		}
		// Registers the arc's modifier in metaModifiers through AddOnce so later layer changes
		// animate it along with the rest of the label.
		LabelMetaModifier ownerArcModifier = ownerArc.GetComponent<LabelMetaModifier>();
		if (ownerArcModifier != null)
		{
			this.metaModifiers.AddOnce(ownerArcModifier);
		}
	}

	/// <summary>
	/// Dims the visible circle to 0.25 alpha when the active hacking cursor rejects this node. With
	/// an operation cursor the start or target check applies depending on whether a start is
	/// chosen; a program cursor overrides that, and waypoint or start markers always keep it lit.
	/// Without either cursor the node stays lit.
	/// </summary>
	private void RefreshCircleHighlight()
	{
		HackingOperationCursor hackingOperationCursor = this.CursorService.CurrentCursor as HackingOperationCursor;
		bool isHighlighted = true;
		if (hackingOperationCursor != null)
		{
			if (!hackingOperationCursor.StartingPointSelected)
			{
				isHighlighted = hackingOperationCursor.CheckIfCursorTargetIsValidStart(this.galaxyNodeCursorTarget);
			}
			else
			{
				isHighlighted = hackingOperationCursor.CheckIfCursorTargetIsValidTarget(this.galaxyNodeCursorTarget);
			}
		}
		HackingProgramCursor hackingProgramCursor = this.CursorService.CurrentCursor as HackingProgramCursor;
		if (hackingProgramCursor != null)
		{
			isHighlighted = hackingProgramCursor.ValidateHighlight(this.galaxyNodeCursorTarget);
		}
		if (this.HackingWaypointIcon.Visible || this.HackingStartingPointIcon.Visible)
		{
			isHighlighted = true;
		}
		AgeTransform ageTransform = this.StarCircle.AgeTransform.Visible ? this.StarCircle.AgeTransform : this.OwnerCircleTable;
		ageTransform.AgeFirstModifierSet.AnimateTo("AgeTransform", "Alpha", isHighlighted ? 1f : 0.25f);
		// The second modifier set runs only while an operation cursor highlights the node; it is
		// started once and reset when the condition ends, swapping the first owner arc's texture
		// in and back.
		if (ageTransform.AgeModifierSets.Length > 1)
		{
			AgeModifierSet ageModifierSet = ageTransform.AgeModifierSets[1];
			if (isHighlighted && hackingOperationCursor != null)
			{
				if (!ageModifierSet.ModifiersRunning)
				{
					if (this.ownerCircleItems.Count == 1)
					{
						this.ownerCircleItems[0].Image = AgeManager.Instance.FindDynamicTexture("GradientAlpha50To100BillinearHorizontal", false);
					}
					ageModifierSet.StartModifiers(true);
				}
			}
			else if (ageModifierSet.ModifiersRunning)
			{
				if (this.ownerCircleItems.Count >= 1)
				{
					this.ownerCircleItems[0].Image = AgeManager.Instance.FindDynamicTexture("SolidColorWhite", false);
				}
				ageModifierSet.ResetModifiers(true, true);
			}
		}
	}

	/// <summary>
	/// Shown only for a colony the player owns. The ratings are bound just the first time; later
	/// refreshes pass only the new quality and efficiency values.
	/// </summary>
	private void RefreshTradingScore()
	{
		if (this.guiColonizedStarSystem == null || this.guiColonizedStarSystem.Empire != Gui.PlayerEmpire)
		{
			this.TradeRatingGroup.AgeTransform.Visible = false;
			return;
		}
		this.TradeRatingGroup.AgeTransform.Visible = true;
		float[] ratings;
		float quality;
		float eff;
		this.guiColonizedStarSystem.ComputeTradingScore(this.guiColonizedStarSystem.Empire, out ratings, out quality, out eff);
		if (!this.TradeRatingGroup.Bound)
		{
			this.TradeRatingGroup.Bind(ratings);
		}
		this.TradeRatingGroup.Refresh(quality, eff);
		this.TradeEfficiencyTooltip.Target = this.guiColonizedStarSystem;
		this.TradeEfficiencyTooltip.Context = Gui.PlayerEmpire;
	}

	/// <summary>
	/// Shows the icon when the main system's owner holds, in its diplomatic simulation object
	/// toward the player, a descriptor with the given name. Its parsed effects become tooltip lines
	/// joined by newlines, with "$Target" replaced by the owner's leader name as seen by the
	/// player, followed by the literal tag string. Missing owner, object or descriptor leaves the
	/// icon hidden.
	/// </summary>
	private void RefreshHackingSpeedBonusIcon()
	{
		this.HackingSpeedBonusIcon.Visible = false;
		ColonizedStarSystem mainColonizedStarSystem = this.MainColonizedStarSystem;
		Empire empire = (mainColonizedStarSystem != null) ? mainColonizedStarSystem.Empire : null;
		if (empire == null)
		{
			return;
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		SimulationObjectWrapper diplomaticEmpireSimulationObject = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(Gui.PlayerEmpire.Index);
		if (diplomaticEmpireSimulationObject == null)
		{
			return;
		}
		SimulationDescriptor hauntDestructionDescriptor = null;
		SimulationDescriptor[] simulationDescriptors = diplomaticEmpireSimulationObject.GetSimulationDescriptors();
		for (int i = 0; i < simulationDescriptors.Length; i++)
		{
			SimulationDescriptor candidateDescriptor = simulationDescriptors[i];
			if (candidateDescriptor.Name == "HackingSpeedIncreaseFromHauntDestruction")
			{
				hauntDestructionDescriptor = candidateDescriptor;
				break;
			}
		}
		if (hauntDestructionDescriptor == null)
		{
			return;
		}
		string text = string.Empty;
		List<EffectDescription> effectDescriptions = new List<EffectDescription>();
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		simulationEffectParser.ParseSimulationDescriptor(hauntDestructionDescriptor, ref effectDescriptions, "ClassEmpire", null, false, empire.SimulationObject, true, false, 0, 1f);
		foreach (EffectDescription effectDescription in effectDescriptions)
		{
			if (!string.IsNullOrEmpty(text))
			{
				text += "\n";
			}
			text += Gui.HighlightText(effectDescription.ToString()).Replace("$Target", Gui.GuiWrapperProviderService.GetGuiEmpire(empire).GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle") + "#E3BDAC#");
		}
		this.HackingSpeedBonusIcon.Visible = true;
		this.HackingSpeedBonusIcon.AgeTooltip.Content = text;
	}

	/// <summary>
	/// Needs a visibility layer byte value of at least 1, visible planets and a blacked-out main
	/// system. The player's own system always shows the icon with its modifiers running; another
	/// empire's system shows it, with modifiers reset, only when the player holds a ghost there or
	/// has traitors in it.
	/// </summary>
	private void RefreshBlackoutIcon()
	{
		this.BlackoutIcon.Visible = false;
		if ((byte)this.VisibilityLayer >= 1 && this.PlanetsVisibility && this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.IsBlackedOut)
		{
			if (this.MainColonizedStarSystem.Empire == Gui.PlayerEmpire)
			{
				this.BlackoutIcon.Visible = true;
				this.BlackoutIcon.StartAllModifiers(true, false);
			}
			else
			{
				bool hasGhostSystem = this.GhostColonizedStarSystem != null;
				bool hasTraitors = this.MainColonizedStarSystem.HasTraitors(Gui.PlayerEmpire);
				if (hasGhostSystem || hasTraitors)
				{
					this.BlackoutIcon.Visible = true;
					this.BlackoutIcon.ResetAllModifiers(false, false, true);
				}
			}
			if (this.BlackoutIcon.Visible)
			{
				string text = Gui.Localize("%StarSystemLabelBlackoutDescription");
				// Adds a second line with the remaining blackout turns after the localized title.
				text += string.Format("\n{0} {1} [turn]", Gui.Localize("%PanelFeatureRemainingTurnsTitle"), Gui.HighlightText(this.MainColonizedStarSystem.GetBlackoutRemainingTurns().ToString()));
				this.BlackoutIcon.AgeTooltip.Content = text;
			}
		}
	}

	/// <summary>
	/// Unbinds the old items and re-creates one table child per planet. BindPlanetCircleItem
	/// appends each bound item, so planetCircleItems follows the planet order, skipping children
	/// without a PlanetCircleItem.
	/// </summary>
	private void BindPlanetItems()
	{
		if (this.StarSystemNode != null)
		{
			for (int i = 0; i < this.planetCircleItems.Count; i++)
			{
				this.planetCircleItems[i].Unbind();
			}
			this.planetCircleItems.Clear();
			this.PlanetCirclesTable.ReserveChildren(this.StarSystemNode.Planets.Count, this.PlanetCircleItemPrefab, "PlanetCirleItem");
			this.PlanetCirclesTable.RefreshChildrenIList<Planet>(this.StarSystemNode.Planets, new AgeTransform.RefreshTableItem<Planet>(this.BindPlanetCircleItem));
			this.PlanetCirclesTable.ArrangeChildren(false);
		}
	}

	/// <summary>
	/// The line needs the stored exploration byte value of at least 2, visible planets and at least
	/// one bound item; each item is refreshed with the exploration state.
	/// </summary>
	private void RefreshPlanetsLine()
	{
		if ((byte)this.ExplorationState >= 2 && this.PlanetsVisibility && this.planetCircleItems.Count > 0)
		{
			this.PlanetsLine.Visible = true;
			for (int i = 0; i < this.planetCircleItems.Count; i++)
			{
				this.planetCircleItems[i].Refresh(this.ExplorationState);
			}
		}
		else
		{
			this.PlanetsLine.Visible = false;
		}
	}

	private void BindPlanetCircleItem(AgeTransform tableItem, Planet planet, int index)
	{
		PlanetCircleItem planetCircleItem = tableItem.GetComponent<PlanetCircleItem>();
		if (planetCircleItem != null)
		{
			planetCircleItem.Bind(planet.StarSystemNode, index);
			this.planetCircleItems.Add(planetCircleItem);
		}
	}

	/// <summary>
	/// Hovering raises MainMetaModifier entries 2 and 3 to full alpha and re-animates only when the
	/// value changes.
	/// </summary>
	private void OnMouseEnterCb(GameObject obj = null)
	{
		float currentAlpha = this.MainMetaModifier.TargetAlphas[2];
		float targetAlpha = 1f;
		if (currentAlpha != targetAlpha)
		{
			this.MainMetaModifier.TargetAlphas[2] = targetAlpha;
			this.MainMetaModifier.TargetAlphas[3] = targetAlpha;
			this.MainMetaModifier.AnimateToLayer(this.currentLayerDescriptor);
		}
	}

	/// <summary>
	/// Restores entries 2 and 3 to the value Refresh derived from IsImportant.
	/// </summary>
	private void OnMouseLeaveCb(GameObject obj = null)
	{
		float currentAlpha = this.MainMetaModifier.TargetAlphas[2];
		float targetAlpha = this.defaultTradeLayersAlpha;
		if (currentAlpha != targetAlpha)
		{
			this.MainMetaModifier.TargetAlphas[2] = targetAlpha;
			this.MainMetaModifier.TargetAlphas[3] = targetAlpha;
			this.MainMetaModifier.AnimateToLayer(this.currentLayerDescriptor);
		}
	}

	/// <summary>
	/// State changes can move a system between Colony and Ghost, so the lists are rebuilt even
	/// while hidden.
	/// </summary>
	private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
	{
		this.RebuildColonizedStarSystemsList();
		if (base.AgeTransform.Visible)
		{
			this.Refresh();
		}
	}

	private void ColonizedStarSystem_DescriptorCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (base.AgeTransform.Visible)
		{
			this.Refresh();
		}
	}

	private void ColonizedStarSystem_OnVisibilityLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		if (base.AgeTransform.Visible)
		{
			this.RebuildColonizedStarSystemsList();
			this.Refresh();
		}
	}

	/// <summary>
	/// Traitor changes are coalesced through the dirty flag instead of refreshing at once.
	/// </summary>
	private void ColonizedStarSystem_TraitorCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		if (base.AgeTransform.Visible)
		{
			this.dirty = true;
		}
	}

	private void ConstructionQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (base.AgeTransform.Visible)
		{
			this.Refresh();
		}
	}

	private void ExploitedStarSystemNode_MothershipAttached(object sender, EventArgs e)
	{
		this.RebuildColonizedStarSystemsList();
		if (base.AgeTransform.Visible)
		{
			this.Refresh();
		}
	}

	/// <summary>
	/// Only the player's exploration matters. ShowOrHideIfVisibleByEmpire may already refresh when
	/// the label first appears; the list is then rebuilt and refreshed again.
	/// </summary>
	private void Exploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
	{
		if (e.Empire == Gui.PlayerEmpire)
		{
			this.ShowOrHideIfVisibleByEmpire(e.Empire);
			if (base.AgeTransform.Visible)
			{
				this.RebuildColonizedStarSystemsList();
				this.Refresh();
			}
		}
	}

	private void GameNode_EncounterFinalized(object sender, EventArgs e)
	{
		if (base.AgeTransform.Visible)
		{
			this.Refresh();
		}
	}

	private void GameNode_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (base.AgeTransform.Visible)
		{
			this.Refresh();
		}
	}

	private void GameNode_SystemWhichInfluencesChanged(object sender, SystemWhichInfluencesChangeEventArgs e)
	{
		if (base.AgeTransform.Visible)
		{
			this.Refresh();
		}
	}

	private void GameNode_HackingChanged(object sender, EventArgs e)
	{
		if (base.AgeTransform.Visible)
		{
			this.Refresh();
		}
	}

	private void StarSystemNode_OnColonizationChanged(object sender)
	{
		this.RebuildColonizedStarSystemsList();
		if (base.AgeTransform.Visible)
		{
			this.Refresh();
		}
	}

	/// <summary>
	/// Planet visibility feeds the blackout and planet line checks, so the list is rebuilt before
	/// any refresh.
	/// </summary>
	private void StarSystemNode_OnPlanetsVisibilityChanged(object sender, PlanetsVisibilityChangedEventArgs e)
	{
		this.RebuildColonizedStarSystemsList();
		if (base.AgeTransform.Visible)
		{
			this.Refresh();
		}
	}

	/// <summary>
	/// A new name can change the label width, so the size is recomputed before refreshing.
	/// </summary>
	private void StarSystemNode_OnNameChanged(object sender)
	{
		this.RebuildLabelSize();
		if (base.AgeTransform.Visible)
		{
			this.Refresh();
		}
	}

	private void StarSystemNode_Refreshed(object sender)
	{
		if (base.AgeTransform.Visible)
		{
			this.Refresh();
		}
	}

	/// <summary>
	/// A changed planet set needs new circle items before the refresh reads them.
	/// </summary>
	private void StarSystemNode_PlanetsChanged(object sender, EventArgs e)
	{
		this.BindPlanetItems();
		if (base.AgeTransform.Visible)
		{
			this.Refresh();
		}
	}

	private void StarSystemNode_OnPlanetConstructionStatusChanged(object sender, EventArgs e)
	{
		this.BindPlanetItems();
		if (base.AgeTransform.Visible)
		{
			this.Refresh();
		}
	}

	/// <summary>
	/// The list is rebuilt before ShowOrHideIfVisibleByEmpire so a label that becomes visible
	/// refreshes with the current systems.
	/// </summary>
	private void Visibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		if (e.MajorEmpire == Gui.PlayerEmpire)
		{
			this.RebuildColonizedStarSystemsList();
			this.ShowOrHideIfVisibleByEmpire(e.MajorEmpire);
			if (base.AgeTransform.Visible)
			{
				this.Refresh();
			}
		}
	}

	/// <summary>
	/// A cursor change only affects the highlight, so the full refresh is skipped.
	/// </summary>
	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
	{
		this.RefreshCircleHighlight();
	}

	private void HackingService_DefenseHackingProgramEncountersCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (base.AgeTransform.Visible)
		{
			this.Refresh();
		}
	}

	private void OnRequestManagementView(GameObject obj = null)
	{
		Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(this.GameNode.GUID);
	}

	/// <summary>
	/// Refresh reads the upscale factor for offsets, so a scale change needs a full refresh.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		this.Refresh();
	}

	/// <summary>
	/// Relation category chosen by Refresh from the visible systems; it selects the relation bar
	/// color, and Own also enables the trade symbols. Neutral is the starting value when nothing
	/// else matches.
	/// </summary>
	public enum ScanNodeOwnership
	{
		Neutral,
		Own,
		Ally,
		Enemy,
		Minor,
		Pirate
	}
}
