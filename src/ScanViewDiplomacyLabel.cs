/*
 * Drives one on-screen label in the diplomacy scan view for a single galaxy node, showing the
 * owning empire's name and relation for major home systems and the two sides of any battle fought
 * there. BindGameNode hooks the node's exploration, visibility and encounter events, and collects
 * the colonized star systems at the node's position, picking one as the main system. Those events,
 * when they concern the player empire, call RefreshVisibility to show or hide the label, then
 * RefreshPositionAndSize and set Dirty. Refresh then rebuilds the empire-name and battle lines.
 * UnbindGameNode removes every handler that binding added.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ScanViewDiplomacyLabel : GuiPanel
{
	public AgeTransform StarPole;

	public AgeTransform MainLinesContainer;

	public AgeTransform EmpireNameLine;

	public AgeTransform RelationGroup;

	public AgePrimitiveImage RelationIcon;

	public AgePrimitiveLabel EmpireNameLabel;

	public AgeTransform BattleLine;

	public AgePrimitiveImage BattleOpponentLeftIcon;

	public AgePrimitiveImage BattleOpponentRightIcon;

	public AgeControlToggle SwapToggle;

	private LabelMetaModifier[] metaModifiers;

	private GameNode privateGameNode;

	private ColonizedStarSystem privateMainColonizedStarSystem;

	private List<Empire> fightingEmpires = new List<Empire>();

	private List<ColonizedStarSystem> colonizedStarSystems = new List<ColonizedStarSystem>();

	/// <summary>
	/// Moves the three node event handlers from the old node to the new one, so a recycled label
	/// never reacts to a node it no longer shows.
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
				this.privateGameNode.EncounterFinalized -= this.GameNode_EncounterFinalized;
			}
			this.privateGameNode = value;
			if (this.privateGameNode != null)
			{
				this.privateGameNode.Exploration.OnStateChanged += this.Exploration_OnStateChanged;
				this.privateGameNode.Visibility.OnLayerChanged += this.Visibility_OnLayerChanged;
				this.privateGameNode.EncounterFinalized += this.GameNode_EncounterFinalized;
			}
		}
	}

	public StarSystemNode StarSystemNode
	{
		get
		{
			if (this.GameNode != null && this.GameNode is StarSystemNode)
			{
				return this.GameNode as StarSystemNode;
			}
			return null;
		}
	}

	/// <summary>
	/// Only an ExploitedStarSystem has a MothershipAttached event, so the setter subscribes only
	/// when the value is of that type and unsubscribes from the previous value first.
	/// </summary>
	public ColonizedStarSystem MainColonizedStarSystem
	{
		get
		{
			return this.privateMainColonizedStarSystem;
		}
		private set
		{
			if (this.privateMainColonizedStarSystem != null && this.privateMainColonizedStarSystem is ExploitedStarSystem)
			{
				(this.privateMainColonizedStarSystem as ExploitedStarSystem).MothershipAttached -= new EventHandler<EventArgs>(this.ExploitedStarSystemNode_MothershipAttached);
			}
			this.privateMainColonizedStarSystem = value;
			if (this.privateMainColonizedStarSystem != null && this.privateMainColonizedStarSystem is ExploitedStarSystem)
			{
				(this.privateMainColonizedStarSystem as ExploitedStarSystem).MothershipAttached += new EventHandler<EventArgs>(this.ExploitedStarSystemNode_MothershipAttached);
			}
		}
	}

	public bool CulledIn
	{
		get;
		set;
	}

	public DiplomacyScanViewWindow Parent
	{
		get;
		set;
	}

	/// <summary>
	/// True for a major home system or while any docked fleet is in an encounter; RefreshVisibility
	/// hides the label when this is false.
	/// </summary>
	public bool HasSomethingToShow
	{
		get
		{
			return (this.StarSystemNode != null && this.StarSystemNode.IsMajorHomeSystem) || this.fightingEmpires.Count > 0;
		}
	}

	private EntityVisibility.Layer VisibilityLayer
	{
		get;
		set;
	}

	private EntityExploration.State ExplorationState
	{
		get;
		set;
	}

	private bool PlanetsVisibility
	{
		get;
		set;
	}

	/// <summary>
	/// The list rebuild needs GameNode set first, because it queries colonized systems by the
	/// node's position; the meta modifiers restart at their first layer for the new node.
	/// </summary>
	public void BindGameNode(GameNode gameNode)
	{
		this.GameNode = gameNode;
		Gui.AssertNotNull(this.GameNode);
		this.RebuildColonizedStarSystemsList();
		for (int i = 0; i < this.metaModifiers.Length; i++)
		{
			this.metaModifiers[i].ResetToFirstLayer();
		}
	}

	/// <summary>
	/// Unsubscribes from every colonized system before clearing the list, then drops the node
	/// handlers through the GameNode setter. Dirty is cleared after Hide so the unbound label keeps
	/// no refresh request.
	/// </summary>
	public void UnbindGameNode()
	{
		this.fightingEmpires.Clear();
		this.MainColonizedStarSystem = null;
		for (int i = 0; i < this.colonizedStarSystems.Count; i++)
		{
			this.colonizedStarSystems[i].OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
		}
		this.colonizedStarSystems.Clear();
		this.GameNode = null;
		base.Hide();
		this.Dirty = false;
	}

	public void BindStarSystemTooltip(AgeTooltip tooltip, GuiStarSystem guiStarSystem)
	{
		tooltip.Content = guiStarSystem.Name;
		tooltip.Target = guiStarSystem;
		tooltip.Context = guiStarSystem;
	}

	/// <summary>
	/// TargetAlphas and LayerDescriptorNames are read as parallel lists, so their counts must
	/// match. The label counts as visible when the parent's current layer is among those whose
	/// alpha is above zero; for alphas {0, 1} and names {A, B}, only layer B qualifies.
	/// </summary>
	public bool IsVisibleAtCurrentLayer(LabelMetaModifier metaModifier)
	{
		if (metaModifier.TargetAlphas.Count != metaModifier.LayerDescriptorNames.Count)
		{
			Gui.LogWarning("This LabelMetaModifier doesn't target Alpha.");
			return false;
		}
		List<StaticString> layerDescriptorNames = new List<StaticString>();
		for (int i = 0; i < metaModifier.LayerDescriptorNames.Count; i++)
		{
			if (metaModifier.TargetAlphas[i] > 0f)
			{
				layerDescriptorNames.Add(metaModifier.LayerDescriptorNames[i]);
			}
		}
		return layerDescriptorNames.Contains(this.Parent.CurrentLayerDescriptor);
	}

	public void OnLayerDescriptorChanged(StaticString targetLayerDescriptor)
	{
		for (int i = 0; i < this.metaModifiers.Length; i++)
		{
			this.metaModifiers[i].AnimateToLayer(targetLayerDescriptor);
		}
	}

	/// <summary>
	/// Depth is the distance from the camera along its forward axis, so the height shrinks as the
	/// node gets farther: a height factor of 200 at depth 50 gives 4. The pole offset takes the
	/// larger of factor/depth and RealMaximumPoleHeight, so it never drops below that value.
	/// </summary>
	public void RefreshPositionAndSize(Camera camera)
	{
		Vector3 galaxyPosition = this.GameNode.GalaxyPosition;
		float cameraDepth = Vector3.Dot(camera.transform.forward, galaxyPosition - camera.transform.position);
		base.AgeTransform.Height = this.Parent.RealLabelHeightFactor / cameraDepth;
		this.StarPole.PixelOffsetBottom = Mathf.Max(this.Parent.RealStarPoleBottomOffsetFactor / cameraDepth, this.Parent.RealMaximumPoleHeight);
		// Unity screen points start at the bottom left while the GUI rect starts at the top left,
		// so y is flipped with Screen.height and the label's height is subtracted to put its
		// bottom on the node; x is shifted by half the width to centre it.
		Vector3 screenPoint = camera.WorldToScreenPoint(galaxyPosition);
		base.AgeTransform.Position = new Rect(screenPoint.x - base.AgeTransform.Width * 0.5f, (float)Screen.height - screenPoint.y - base.AgeTransform.Position.height, base.AgeTransform.Position.width, base.AgeTransform.Position.height);
	}

	/// <summary>
	/// Does nothing when there is no node or no empire. Fighting empires are collected first,
	/// because HasSomethingToShow depends on them.
	/// </summary>
	public void RefreshVisibility(Empire lookingEmpire)
	{
		if (this.GameNode != null && lookingEmpire != null)
		{
			this.CollectFightingEmpires();
			if (!this.HasSomethingToShow)
			{
				base.Hide();
				return;
			}
			this.VisibilityLayer = this.GameNode.Visibility[lookingEmpire];
			this.ExplorationState = this.GameNode.Exploration[lookingEmpire];
			this.PlanetsVisibility = false;
			if (this.StarSystemNode != null)
			{
				this.PlanetsVisibility = this.StarSystemNode.PlanetsVisibility[lookingEmpire.Index];
			}
			// Showing needs all three: the node identified or better, its planets visible to this
			// empire, and the visibility layer Known, Visible or Exposed. Any other combination
			// hides a shown label.
			bool isIdentified = this.ExplorationState >= EntityExploration.State.Identified;
			bool arePlanetsVisible = isIdentified && this.PlanetsVisibility;
			if (arePlanetsVisible)
			{
				if (this.VisibilityLayer == EntityVisibility.Layer.Known || this.VisibilityLayer == EntityVisibility.Layer.Visible || this.VisibilityLayer == EntityVisibility.Layer.Exposed)
				{
					if (!base.Visible)
					{
						base.Show();
						// A freshly shown label syncs its meta modifiers to the parent's current
						// layer, because OnBeginHide reset them to the first layer.
						this.OnLayerDescriptorChanged(this.Parent.CurrentLayerDescriptor);
					}
				}
				else if (base.Visible)
				{
					base.Hide();
				}
			}
			else if (base.Visible)
			{
				base.Hide();
			}
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Showing always marks the panel dirty so Refresh rebuilds the lines with current data.
		this.Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		for (int i = 0; i < this.metaModifiers.Length; i++)
		{
			this.metaModifiers[i].ResetToFirstLayer();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.metaModifiers = base.GetComponentsInChildren<LabelMetaModifier>();
	}

	/// <summary>
	/// The lines are rebuilt only while shown. The container is switched to table mode just for
	/// this one ArrangeChildren call and switched back afterwards.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		if (!base.Shown)
		{
			return;
		}
		this.CollectFightingEmpires();
		this.RefreshEmpireNameLine();
		this.RefreshBattles();
		this.MainLinesContainer.IsTable = true;
		this.MainLinesContainer.StrictVisibility = true;
		this.MainLinesContainer.ArrangeChildren(false);
		this.MainLinesContainer.IsTable = false;
	}

	/// <summary>
	/// The main system is picked by state: any Colony replaces the current pick, so the last colony
	/// wins, while a Ghost is taken only when nothing is picked yet. For the order Ghost A, Colony
	/// B, Ghost C the result is B; for Ghost A, Ghost C it is A. Old handlers are removed before
	/// the list is cleared so rebuilding never subscribes twice.
	/// </summary>
	private void RebuildColonizedStarSystemsList()
	{
		this.MainColonizedStarSystem = null;
		for (int i = 0; i < this.colonizedStarSystems.Count; i++)
		{
			this.colonizedStarSystems[i].OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
		}
		this.colonizedStarSystems.Clear();
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		IEnumerable<ColonizedStarSystem> values = service.GetValues(this.GameNode.NodePosition);
		if (values != null)
		{
			this.colonizedStarSystems.AddRange(values);
		}
		for (int j = 0; j < this.colonizedStarSystems.Count; j++)
		{
			this.colonizedStarSystems[j].OnStarSystemStateChanged += this.ColonizedStarSystem_OnStarSystemStateChanged;
			if (this.colonizedStarSystems[j].State == StarSystemState.Colony)
			{
				this.MainColonizedStarSystem = this.colonizedStarSystems[j];
			}
			else if (this.colonizedStarSystems[j].State == StarSystemState.Ghost && this.MainColonizedStarSystem == null)
			{
				this.MainColonizedStarSystem = this.colonizedStarSystems[j];
			}
		}
	}

	/// <summary>
	/// Adds one entry per living fleet in an encounter, so an empire with two fighting fleets
	/// appears twice; callers only test whether the count is above zero.
	/// </summary>
	private void CollectFightingEmpires()
	{
		this.fightingEmpires.Clear();
		for (int i = 0; i < this.GameNode.DockedEntities.Count; i++)
		{
			Fleet fleet = this.GameNode.DockedEntities[i];
			if (!fleet.IsDestroyed)
			{
				if (fleet.IsInEncounter)
				{
					this.fightingEmpires.Add(fleet.DisplayedEmpire);
				}
			}
		}
	}

	/// <summary>
	/// Shown only for an identified major home system whose main system has an owner.
	/// </summary>
	private void RefreshEmpireNameLine()
	{
		if (this.ExplorationState >= EntityExploration.State.Identified && this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire != null && this.StarSystemNode.IsMajorHomeSystem)
		{
			this.EmpireNameLine.Visible = true;
			GuiEmpire ownerGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.MainColonizedStarSystem.Empire);
			GuiEmpire watchingGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Parent.WatchingEmpire);
			this.EmpireNameLabel.Text = ownerGuiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
			// The toggle is on while the parent watches the owner and the owner is not the player.
			// It is enabled for an owner that is neither watched nor the player, or while already
			// on so it can be switched back; a disabled toggle gets an empty tooltip.
			this.SwapToggle.State = (this.MainColonizedStarSystem.Empire == this.Parent.WatchingEmpire && this.MainColonizedStarSystem.Empire != Gui.PlayerEmpire);
			this.SwapToggle.Enable = (this.MainColonizedStarSystem.Empire != this.Parent.WatchingEmpire && this.MainColonizedStarSystem.Empire != Gui.PlayerEmpire) || this.SwapToggle.State;
			this.SwapToggle.AgeTransform.AgeTooltip.Content = ((!this.SwapToggle.Enable) ? string.Empty : Gui.Localize("%DiplomacyScreenSwapModeDescription"));
			// A relation icon only makes sense between two different empires, so it is hidden when
			// the owner is the watching empire.
			if (ownerGuiEmpire.Empire.Index != watchingGuiEmpire.Index)
			{
				DiplomaticRelationState relationStateWith = watchingGuiEmpire.GetRelationStateWith(ownerGuiEmpire);
				this.RelationGroup.Visible = true;
				this.RelationIcon.Image = Gui.GetTexture(relationStateWith.Name, Gui.ImageSize.Small, null);
				this.RelationIcon.TintColor = Gui.GetColor(relationStateWith.Name, false);
			}
			else
			{
				this.RelationGroup.Visible = false;
			}
		}
		else
		{
			this.EmpireNameLine.Visible = false;
		}
	}

	/// <summary>
	/// Uses the first encounter at this node whose group leaders have joined and which is in
	/// progress or ongoing, then returns with the battle line shown; if no encounter matches, the
	/// line is hidden.
	/// </summary>
	private void RefreshBattles()
	{
		if (this.ExplorationState >= EntityExploration.State.Identified && this.fightingEmpires.Count > 0)
		{
			foreach (Encounter encounter in this.Parent.EncounterRepositoryService.Target.Encounters)
			{
				if (encounter != null)
				{
					if (encounter.HaveGroupLeadersJoined())
					{
						if (encounter.Orbit.GUID == this.GameNode.GUID)
						{
							if (encounter.State == EncounterState.InProgress || encounter.State == EncounterState.Ongoing)
							{
								this.BattleLine.Visible = true;
								// The player's own leader is shown by its real empire, any other
								// leader by its displayed empire. Groups 0 and 1 fill the left and
								// right icons.
								Empire leftEmpire = (!(encounter.Groups[0].Leader.Empire == Gui.PlayerEmpire)) ? encounter.Groups[0].Leader.DisplayedEmpire : encounter.Groups[0].Leader.Empire;
								GuiEmpire leftGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(leftEmpire);
								Gui.AssertNotNull(leftGuiEmpire);
								Empire rightEmpire = (!(encounter.Groups[1].Leader.Empire == Gui.PlayerEmpire)) ? encounter.Groups[1].Leader.DisplayedEmpire : encounter.Groups[1].Leader.Empire;
								GuiEmpire rightGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(rightEmpire);
								Gui.AssertNotNull(rightGuiEmpire);
								this.BattleOpponentLeftIcon.Image = leftGuiEmpire.GetImage(Gui.ImageSize.Small);
								this.BattleOpponentLeftIcon.TintColor = leftGuiEmpire.Color;
								this.BattleOpponentRightIcon.Image = rightGuiEmpire.GetImage(Gui.ImageSize.Small);
								this.BattleOpponentRightIcon.TintColor = rightGuiEmpire.Color;
								return;
							}
						}
					}
				}
			}
		}
		this.BattleLine.Visible = false;
	}

	/// <summary>
	/// A state change can change which system is the main one, so the whole list is rebuilt; Dirty
	/// is set only while shown, since OnBeginShow sets it on the next show anyway.
	/// </summary>
	private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
	{
		this.RebuildColonizedStarSystemsList();
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	private void ExploitedStarSystemNode_MothershipAttached(object sender, EventArgs e)
	{
		this.RebuildColonizedStarSystemsList();
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Reacts only to the player empire's exploration changes; these can show or hide the label,
	/// and if it ends up shown it is placed again and refreshed.
	/// </summary>
	private void Exploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
	{
		if (e.Empire != null)
		{
			if (e.Empire == Gui.PlayerEmpire)
			{
				this.RefreshVisibility(e.Empire);
				if (base.Shown)
				{
					this.RefreshPositionAndSize(Gui.GetCamera());
					this.Dirty = true;
				}
			}
		}
	}

	private void GameNode_EncounterFinalized(object sender, EventArgs e)
	{
		if (base.Shown)
		{
			this.RefreshPositionAndSize(Gui.GetCamera());
			this.Dirty = true;
		}
	}

	private void Visibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		if (e.MajorEmpire != null)
		{
			if (e.MajorEmpire == Gui.PlayerEmpire)
			{
				this.RefreshVisibility(e.MajorEmpire);
				if (base.Shown)
				{
					this.RefreshPositionAndSize(Gui.GetCamera());
					this.Dirty = true;
				}
			}
		}
	}

	/// <summary>
	/// Toggle on makes the parent watch the main system's owner; off returns to the player empire.
	/// Nothing happens when the main system has no owner.
	/// </summary>
	private void OnSwapCb(GameObject obj = null)
	{
		if (this.MainColonizedStarSystem == null || this.MainColonizedStarSystem.Empire == null)
		{
			return;
		}
		this.Parent.WatchingEmpire = ((!this.SwapToggle.State) ? Gui.PlayerEmpire : this.MainColonizedStarSystem.Empire);
	}

	/// <summary>
	/// A scale change alters the upscaled factors used for sizing, so a shown label is placed
	/// again.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		if (base.Shown)
		{
			this.RefreshPositionAndSize(Gui.GetCamera());
			this.Dirty = true;
		}
	}
}
