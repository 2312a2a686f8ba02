/*
 * Tracks which star system sits under the middle of the screen and shows its details in a scan
 * view overlay. Each Refresh picks the colony nearest the screen centre and binds it to InfoPanel.
 * It binds the star system node there to RemainsPanel and places a name group over the node on
 * screen. The group also shows ghost owner colours, a trade rating for the player's own colony and
 * a traitor button. The bound colony and node are held through weak references whose setters
 * unbind the old target and bind the new one, so setting them to null is how a rebind is forced.
 * Services and the node array arrive in Load and OnGameCreated, both of which Refresh relies on,
 * and SpecificUpdate sets Dirty when the camera moves or no colony is bound.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StarSystemOverviewScanViewWindow : GuiLayeredScanViewWindow
{
	/// <summary>
	/// Filled lazily by SystemOverviewGuiElement from the base ScanViewGuiElement.
	/// </summary>
	private StarSystemOverviewScanViewGuiElement systemOverviewGuiElement;

	public ScanViewSystemOverviewInfoPanel InfoPanel;

	public ScanViewSystemOverviewRemainsPanel RemainsPanel;

	public AgeTransform NodeInfoGroup;

	public AgePrimitiveLabel NodeNameLabel;

	public AgeTransform GhostSwapButton;

	public AgeTransform GhostsTable;

	public Transform GhostItemPrefab;

	public AgeControlToggle SystemInfoToggle;

	[Header("Top Line")]
	public AgeTransform TopLineTable;

	public StarSystemManagementScanViewItemRating TradeRatingGroup;

	public AgeTooltip TradeEfficiencyTooltip;

	public AgeTransform TraitorsGroup;

	public AgePrimitiveLabel TraitorsLabel;

	public AgeTransform TraitorsButton;

	private Vector3 screenCenter = Vector3.zero;

	/// <summary>
	/// Focus radius in screen pixels before scaling; each focus check multiplies it by
	/// AgeUtils.CurrentUpscaleFactor().
	/// </summary>
	public float MaxDistanceToScreenCenter = 350f;

	private Cyrotor.WeakReference<ColonizedStarSystem> lastBoundStarSystem;

	private Cyrotor.WeakReference<StarSystemNode> lastBoundStarSystemNode;

	private StarSystemNode[] starSystemNodes;

	/// <summary>
	/// Camera position last seen by SpecificUpdate; reset to zero on show so the first update after
	/// showing marks the window dirty unless the camera is exactly at the origin.
	/// </summary>
	private Vector3 lastCameraPosition = Vector3.zero;

	private bool showSystemInfos;

	/// <summary>
	/// Owner colours of the visible ghost systems at the focused node, rebuilt every Refresh and
	/// fed to GhostsTable.
	/// </summary>
	private List<Color> colorsCache = new List<Color>();

	private bool hasSecondSystemToDisplay;

	/// <summary>
	/// When true, RetrieveFocusedStarSystem prefers another empire's colony as the main system;
	/// toggled by the swap button and mirrored onto galaxyStarSystem.
	/// </summary>
	private bool showOtherPlayerColoniesFirst;

	private List<FailureInfo> failureInfosCache = new List<FailureInfo>();

	/// <summary>
	/// GalaxyStarSystem component of the bound node's galaxy object, holding the mirrored
	/// showOtherPlayerColoniesFirst flag.
	/// </summary>
	private GalaxyStarSystem galaxyStarSystem;

	/// <summary>
	/// Colony found by position at the focused node, recomputed each Refresh;
	/// GetColonizedPlanetAbleToTraitorize and the traitor order read it.
	/// </summary>
	private ColonizedStarSystem focusedColony;

	public StarSystemOverviewScanViewGuiElement SystemOverviewGuiElement
	{
		get
		{
			if (this.systemOverviewGuiElement == null)
			{
				this.systemOverviewGuiElement = (this.ScanViewGuiElement as StarSystemOverviewScanViewGuiElement);
			}
			return this.systemOverviewGuiElement;
		}
	}

	/// <summary>
	/// The setter unbinds InfoPanel only while the previous target is still alive, then binds to
	/// the new target if it is alive; assigning null therefore just unbinds.
	/// </summary>
	private Cyrotor.WeakReference<ColonizedStarSystem> ColonizedStarSystem
	{
		get
		{
			return this.lastBoundStarSystem;
		}
		set
		{
			if (this.lastBoundStarSystem != null && this.lastBoundStarSystem.IsAlive)
			{
				this.InfoPanel.Unbind();
			}
			this.lastBoundStarSystem = value;
			if (this.lastBoundStarSystem != null && this.lastBoundStarSystem.IsAlive)
			{
				this.InfoPanel.Bind(this.StarSystemRepository, this.lastBoundStarSystem.Target);
			}
		}
	}

	private bool IsColonizedStarSystemValid
	{
		get
		{
			return this.ColonizedStarSystem != null && this.ColonizedStarSystem.IsAlive && this.ColonizedStarSystem.Target != null;
		}
	}

	/// <summary>
	/// The setter unbinds RemainsPanel from the old node and resets the old galaxy object's
	/// ordering flag before switching. It then looks up the new node's galaxy object by GUID and
	/// binds RemainsPanel if the new node is alive.
	/// </summary>
	private Cyrotor.WeakReference<StarSystemNode> StarSystemNode
	{
		get
		{
			return this.lastBoundStarSystemNode;
		}
		set
		{
			if (this.lastBoundStarSystemNode != null && this.lastBoundStarSystemNode.IsAlive)
			{
				this.RemainsPanel.Unbind();
			}
			if (this.galaxyStarSystem != null)
			{
				if (this.galaxyStarSystem.showOtherPlayerColoniesFirst)
				{
					this.galaxyStarSystem.showOtherPlayerColoniesFirst = false;
					this.galaxyStarSystem.NotifyShowOtherPlayerColoniesFirstChanged();
				}
				this.galaxyStarSystem = null;
			}
			this.lastBoundStarSystemNode = value;
			// When the galaxy object is found, the window's own showOtherPlayerColoniesFirst is
			// kept; in every other case it is cleared, since there is no object to mirror it onto.
			if (value != null && this.GalaxyEntityFactoryService != null)
			{
				GameObject gameObject;
				if (this.GalaxyEntityFactoryService.TryGetValue(value.Target.GUID, out gameObject))
				{
					this.galaxyStarSystem = gameObject.GetComponent<GalaxyStarSystem>();
				}
				else
				{
					this.showOtherPlayerColoniesFirst = false;
				}
			}
			else
			{
				this.showOtherPlayerColoniesFirst = false;
			}
			if (this.lastBoundStarSystemNode != null && this.lastBoundStarSystemNode.IsAlive)
			{
				this.RemainsPanel.Bind(this.lastBoundStarSystemNode.Target);
			}
		}
	}

	private bool IsStarSystemNodeValid
	{
		get
		{
			return this.StarSystemNode != null && this.StarSystemNode.IsAlive && this.StarSystemNode.Target != null;
		}
	}

	private ICameraService CameraService { get; set; }

	private IColonizedStarSystemRepositoryService StarSystemRepository { get; set; }

	private IGalaxyEntityFactoryService GalaxyEntityFactoryService { get; set; }

	/// <summary>
	/// Clearing the colony reference unbinds InfoPanel, and the next Refresh binds whatever
	/// RetrieveFocusedStarSystem now returns.
	/// </summary>
	public void RebindAndRefresh()
	{
		this.ColonizedStarSystem = null;
		this.Dirty = true;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		yield return Gui.WaitForServiceThenAssign<ICameraService>(delegate(ICameraService service)
		{
			this.CameraService = service;
		});
		// Screen centre in the same pixel space as WorldToScreenPoint; on a 1920x1080 screen this
		// is (960, 540, 0) before the upscale factor.
		this.screenCenter = new Vector3((float)Screen.width * 0.5f, (float)Screen.height * 0.5f, 0f);
		this.screenCenter *= AgeUtils.CurrentUpscaleFactor();
		this.InfoPanel.Load(this.SystemOverviewGuiElement);
		this.RemainsPanel.Load();
		yield break;
	}

	protected override void Unload()
	{
		base.Unload();
		this.InfoPanel.Unload();
		this.RemainsPanel.Unload();
		this.CameraService = null;
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		yield return Gui.WaitForServiceThenAssign<IColonizedStarSystemRepositoryService>(delegate(IColonizedStarSystemRepositoryService service)
		{
			this.StarSystemRepository = service;
		});
		yield return Gui.WaitForServiceThenAssign<IGalaxyEntityFactoryService>(delegate(IGalaxyEntityFactoryService service)
		{
			this.GalaxyEntityFactoryService = service;
		});
		Game game = Game.GetGame();
		Gui.AssertNotNull(game);
		Galaxy galaxy = game.Galaxy;
		Gui.AssertNotNull(galaxy);
		// Copied into an array that Refresh scans in order when no node is bound.
		List<StarSystemNode> nodes = new List<StarSystemNode>(galaxy.StarSystemNodes);
		this.starSystemNodes = nodes.ToArray();
		yield break;
	}

	protected override void OnGameReleasing()
	{
		base.OnGameReleasing();
		this.starSystemNodes = null;
		this.StarSystemRepository = null;
		this.GalaxyEntityFactoryService = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Clearing both references unbinds the panels so the window rebinds from scratch on its
		// first Refresh.
		this.lastCameraPosition = Vector3.zero;
		this.ColonizedStarSystem = null;
		this.StarSystemNode = null;
		this.showOtherPlayerColoniesFirst = false;
		this.Dirty = true;
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		this.ColonizedStarSystem = null;
		this.StarSystemNode = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		ColonizedStarSystem colonizedStarSystem = this.RetrieveFocusedStarSystem(out this.hasSecondSystemToDisplay);
		// If the colony under focus changed, drop both colony and node so they are rebound
		// together below.
		if (this.IsColonizedStarSystemValid && this.ColonizedStarSystem.Target != colonizedStarSystem)
		{
			this.ColonizedStarSystem = null;
			this.StarSystemNode = null;
		}
		if (!this.IsColonizedStarSystemValid && colonizedStarSystem != null)
		{
			this.ColonizedStarSystem = (Cyrotor.WeakReference<ColonizedStarSystem>)colonizedStarSystem;
			// The node is reassigned only when it differs, so RemainsPanel is not unbound and
			// rebound needlessly.
			if (this.StarSystemNode == null || this.StarSystemNode.Target != colonizedStarSystem.Node)
			{
				this.StarSystemNode = (Cyrotor.WeakReference<StarSystemNode>)colonizedStarSystem.Node;
			}
		}
		bool isColonizedStarSystemValid = this.IsColonizedStarSystemValid;
		if (isColonizedStarSystemValid)
		{
			this.InfoPanel.Refresh(this.ColonizedStarSystem.Target);
		}
		// A bound node survives only while it stays inside the focus radius.
		if (this.IsStarSystemNodeValid && !this.IsFocusedByCamera(this.StarSystemNode.Target))
		{
			this.StarSystemNode = null;
		}
		// Fallback for nodes without a focused colony: the first focused node in array order whose
		// planets the inspected empire can see, not the nearest one.
		if (!this.IsStarSystemNodeValid)
		{
			for (int i = 0; i < this.starSystemNodes.Length; i++)
			{
				StarSystemNode starSystemNode = this.starSystemNodes[i];
				if (this.IsFocusedByCamera(starSystemNode) && starSystemNode.PlanetsVisibility[this.InspectedEmpire.Index])
				{
					this.StarSystemNode = (Cyrotor.WeakReference<StarSystemNode>)starSystemNode;
					break;
				}
			}
		}
		this.focusedColony = null;
		bool isStarSystemNodeValid = this.IsStarSystemNodeValid;
		if (isStarSystemNodeValid)
		{
			this.StarSystemRepository.TryGetColony(this.StarSystemNode.Target.NodePosition, out this.focusedColony);
			this.RemainsPanel.Refresh(this.StarSystemNode.Target);
			this.NodeInfoGroup.Visible = true;
			Camera camera = Gui.GetCamera();
			Vector3 galaxyPosition = this.StarSystemNode.Target.GalaxyPosition;
			Vector3 screenPosition = camera.WorldToScreenPoint(galaxyPosition);
			// x centres the group on the node; y flips Unity's bottom-up screen y to top-down GUI
			// space with the group's bottom at the node. With the node at (500, 300),
			// Screen.height 1080 and a 200x80 group, this gives x = 400 and y = 1080 - 300 - 80 =
			// 700.
			this.NodeInfoGroup.Position = new Rect(screenPosition.x - this.NodeInfoGroup.Width * 0.5f, (float)Screen.height - screenPosition.y - this.NodeInfoGroup.Height, this.NodeInfoGroup.Position.width, this.NodeInfoGroup.Position.height);
			// The toggle is offered only when at least one panel has something to show.
			this.SystemInfoToggle.Visible = (this.InfoPanel.CanShowInfos || this.RemainsPanel.CanShowRemains);
			this.SystemInfoToggle.State = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GameApplication.Registers.ShowScanViewSystemInfos, false);
			this.NodeNameLabel.Text = this.StarSystemNode.Target.LocalizedName;
			// Uncolonized nodes get a white name; otherwise the bound colony's empire colour is
			// used.
			this.NodeNameLabel.TintColor = ((!this.IsColonizedStarSystemValid) ? Color.white : this.ColonizedStarSystem.Target.Empire.Color);
			this.GhostSwapButton.Visible = this.hasSecondSystemToDisplay;
			this.colorsCache.Clear();
			// Only ghost systems the inspected empire can see add a colour. The inspected empire's
			// own ghost is moved to the front, or Add already puts it there when the list is
			// empty.
			foreach (ColonizedStarSystem nodeStarSystem in this.StarSystemRepository.GetValues(this.StarSystemNode.Target.NodePosition))
			{
				if (nodeStarSystem.State == StarSystemState.Ghost)
				{
					byte visibility = (byte)nodeStarSystem.Visibility[this.InspectedEmpire];
					if (visibility >= 1)
					{
						if (this.colorsCache.Count > 0 && nodeStarSystem.Empire == this.InspectedEmpire)
						{
							this.colorsCache.Insert(0, nodeStarSystem.Empire.Color);
						}
						else
						{
							this.colorsCache.Add(nodeStarSystem.Empire.Color);
						}
					}
				}
			}
			// Child count is reserved first so RefreshChildrenIList has one item per colour before
			// the table is arranged and centred.
			this.GhostsTable.ReserveChildren(this.colorsCache.Count, this.GhostItemPrefab, "GhostColorItem");
			this.GhostsTable.RefreshChildrenIList<Color>(this.colorsCache, new AgeTransform.RefreshTableItem<Color>(this.RefreshGhostColorItem));
			this.GhostsTable.ArrangeChildren(false);
			this.GhostsTable.CenterOnParentHorizontally();
			this.TradeRatingGroup.AgeTransform.Visible = false;
			// The trade rating appears only for the player's own colony; it is bound once with the
			// per-category trade and afterwards only refreshed with usage and cap.
			if (this.ColonizedStarSystem != null && this.ColonizedStarSystem.Target != null && this.ColonizedStarSystem.Target.Empire == Gui.PlayerEmpire)
			{
				this.TradeRatingGroup.AgeTransform.Visible = true;
				GuiColonizedStarSystem guiColonizedStarSystem = new GuiColonizedStarSystem(this.ColonizedStarSystem.Target);
				float[] tradePerCategory;
				float usage;
				float capeLimit;
				guiColonizedStarSystem.ComputeTradingScore(guiColonizedStarSystem.Empire, out tradePerCategory, out usage, out capeLimit);
				if (!this.TradeRatingGroup.Bound)
				{
					this.TradeRatingGroup.Bind(tradePerCategory);
				}
				this.TradeRatingGroup.Refresh(usage, capeLimit);
				this.TradeEfficiencyTooltip.Target = guiColonizedStarSystem;
				this.TradeEfficiencyTooltip.Context = Gui.PlayerEmpire;
			}
			this.TraitorsGroup.Visible = false;
			// The traitors group shows when a colony is focused and either the player already has
			// traitors there or the player owns a ghost system at this node.
			if (this.ColonizedStarSystem != null && this.ColonizedStarSystem.Target != null && this.focusedColony != null)
			{
				int traitorsCount = this.focusedColony.GetTraitorsCount(Gui.PlayerEmpire);
				IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
				Gui.AssertNotNull(colonizedStarSystemRepositoryService);
				ColonizedStarSystem playerStarSystem;
				colonizedStarSystemRepositoryService.TryGetValue(Gui.PlayerEmpire, this.StarSystemNode.Target.NodePosition, out playerStarSystem);
				if (traitorsCount > 0 || (playerStarSystem != null && playerStarSystem.State == StarSystemState.Ghost))
				{
					this.TraitorsGroup.Visible = true;
					this.TraitorsLabel.Text = traitorsCount.ToString();
					if (playerStarSystem != null && playerStarSystem.State == StarSystemState.Ghost)
					{
						this.TraitorsButton.Visible = true;
						this.failureInfosCache.Clear();
						// failureInfosCache is cleared first so the tooltip lists only this pass's
						// reasons; the button is disabled when no planet qualifies.
						ColonizedPlanet colonizedPlanetAbleToTraitorize = this.GetColonizedPlanetAbleToTraitorize(playerStarSystem, this.failureInfosCache);
						this.TraitorsButton.Enable = (colonizedPlanetAbleToTraitorize != null);
						string tooltipText = Gui.Localize("%PlanetLabelCreateTraitorFromGhostDescription") + "\n" + Gui.Localize("%ScanViewSystemOverviewRemainingPopulationFormat", new object[]
						{
							playerStarSystem.PopulationCount
						});
						this.TraitorsButton.AgeTooltip.ReleaseData();
						this.TraitorsButton.AgeTooltip.Content = Gui.FormatFailureInfos(tooltipText, this.failureInfosCache, Gui.Rounding.None);
					}
					else
					{
						this.TraitorsButton.Visible = false;
					}
					this.TraitorsGroup.ArrangeChildren(false);
				}
			}
			this.TopLineTable.ArrangeChildren(false);
		}
		else
		{
			this.NodeInfoGroup.Visible = false;
			this.GhostSwapButton.Visible = false;
		}
		// The registry flag is re-read every Refresh; each panel shows only when the flag is on
		// and it has content bound.
		this.showSystemInfos = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GameApplication.Registers.ShowScanViewSystemInfos);
		if (isStarSystemNodeValid && this.showSystemInfos && this.RemainsPanel.CanShowRemains)
		{
			this.RemainsPanel.Show();
		}
		else
		{
			this.RemainsPanel.Hide();
		}
		if (isColonizedStarSystemValid && this.showSystemInfos)
		{
			this.InfoPanel.Show();
		}
		else
		{
			this.InfoPanel.Hide();
		}
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		if (base.Visible)
		{
			Vector3 position = this.CameraService.Camera.transform.position;
			if (this.lastCameraPosition != position)
			{
				this.lastCameraPosition = position;
				this.Dirty = true;
			}
			// While no colony is bound, every frame is marked dirty so Refresh keeps searching
			// even with a still camera.
			if (!this.IsColonizedStarSystemValid)
			{
				this.Dirty = true;
			}
		}
	}

	/// <summary>
	/// Walks every colony that is not Lost and that the inspected empire can see, keeping only
	/// those on the nearest focused node. The inspected empire's colony becomes main, or second
	/// while swapping. Another empire's Colony-state system becomes main while swapping, and
	/// otherwise the first other system becomes second. Example: a node at 100 px holds inspected
	/// colony X and a foreign colony Y. Unswapped returns X with hasSecondSystemToDisplay true;
	/// swapped with Y a Colony returns Y. With only a second system, that one is returned and the
	/// flag stays false.
	/// </summary>
	private ColonizedStarSystem RetrieveFocusedStarSystem(out bool hasSecondSystemToDisplay)
	{
		hasSecondSystemToDisplay = false;
		ColonizedStarSystem mainStarSystem = null;
		ColonizedStarSystem secondStarSystem = null;
		StarSystemNode closestNode = null;
		float closestDistance = float.MaxValue;
		foreach (ColonizedStarSystem starSystem in this.StarSystemRepository.GetValues())
		{
			if (starSystem.State != StarSystemState.Lost && (int)starSystem.Visibility[this.InspectedEmpire] >= 1)
			{
				// Colonies on the current closest node skip the distance check; a different node
				// is measured and, if nearer, discards the choices made so far.
				if (starSystem.Node != closestNode)
				{
					float distance;
					if (!this.IsFocusedByCamera(starSystem.Node, out distance))
					{
						continue;
					}
					// Strict comparison means a node at exactly the same distance replaces the
					// current closest one.
					if (distance > closestDistance)
					{
						continue;
					}
					closestDistance = distance;
					closestNode = starSystem.Node;
					mainStarSystem = null;
					secondStarSystem = null;
				}
				if (starSystem.Empire == this.InspectedEmpire)
				{
					if (this.showOtherPlayerColoniesFirst)
					{
						secondStarSystem = starSystem;
					}
					else
					{
						mainStarSystem = starSystem;
					}
				}
				else if (this.showOtherPlayerColoniesFirst && starSystem.State == StarSystemState.Colony)
				{
					mainStarSystem = starSystem;
				}
				else if (secondStarSystem == null)
				{
					secondStarSystem = starSystem;
				}
			}
		}
		if (secondStarSystem != null)
		{
			if (mainStarSystem == null)
			{
				return secondStarSystem;
			}
			hasSecondSystemToDisplay = true;
		}
		return mainStarSystem;
	}

	private void RefreshGhostColorItem(AgeTransform item, Color color, int index)
	{
		// Items without an AgePrimitiveImage keep their prefab look.
		AgePrimitiveImage ownerColorImage = item.GetComponent<AgePrimitiveImage>();
		if (ownerColorImage != null)
		{
			ownerColorImage.TintColor = color;
		}
	}

	/// <summary>
	/// Needs focusedColony set. Fails when the ghost empire's traitors in the focused colony
	/// already match its population, for example 5 of 5. Otherwise it returns the first ghost
	/// planet with population above zero, clearing failure reasons on success and adding
	/// NoPopulationOnPlanet for each empty planet passed.
	/// </summary>
	private ColonizedPlanet GetColonizedPlanetAbleToTraitorize(ColonizedStarSystem ghostStarSystem, List<FailureInfo> failureInfos = null)
	{
		if (this.focusedColony.GetTraitorsCount(ghostStarSystem.Empire) >= this.focusedColony.PopulationCount)
		{
			FailureInfo.Add(FailureFlags.NoTraitorablePopulation, failureInfos);
			return null;
		}
		for (int i = 0; i < ghostStarSystem.PlanetsColonized.Count; i++)
		{
			ColonizedPlanet colonizedPlanet = ghostStarSystem.PlanetsColonized[i];
			if (colonizedPlanet.PopulationCount <= 0)
			{
				FailureInfo.Add(FailureFlags.NoPopulationOnPlanet, failureInfos);
			}
			else
			{
				FailureInfo.Clear(failureInfos);
				return colonizedPlanet;
			}
		}
		return null;
	}

	/// <summary>
	/// Visibility is checked against Gui.PlayerEmpire; z is dropped so only screen distance counts.
	/// With the centre at (960, 540) and a node at (1200, 540), distance 240 is under 350 at an
	/// upscale factor of 1, so the node is focused.
	/// </summary>
	private bool IsFocusedByCamera(StarSystemNode node)
	{
		if (node == null || node.Visibility == null)
		{
			return false;
		}
		byte visibility = (byte)node.Visibility[Gui.PlayerEmpire];
		if (visibility < 1)
		{
			return false;
		}
		Vector3 screenPosition = this.CameraService.Camera.WorldToScreenPoint(node.GalaxyPosition);
		screenPosition.z = 0f;
		return Vector3.Distance(this.screenCenter, screenPosition) < this.MaxDistanceToScreenCenter * AgeUtils.CurrentUpscaleFactor();
	}

	/// <summary>
	/// Same test as the overload above, also reporting the distance; distance stays 0 when
	/// visibility rejects the node.
	/// </summary>
	private bool IsFocusedByCamera(StarSystemNode node, out float distance)
	{
		distance = 0f;
		if (node == null || node.Visibility == null)
		{
			return false;
		}
		byte visibility = (byte)node.Visibility[Gui.PlayerEmpire];
		if (visibility < 1)
		{
			return false;
		}
		Vector3 screenPosition = this.CameraService.Camera.WorldToScreenPoint(node.GalaxyPosition);
		screenPosition.z = 0f;
		distance = Vector3.Distance(this.screenCenter, screenPosition);
		return distance < this.MaxDistanceToScreenCenter * AgeUtils.CurrentUpscaleFactor();
	}

	/// <summary>
	/// Flips the preference, pushes it to the galaxy object and forces a rebind so
	/// RetrieveFocusedStarSystem applies the new order.
	/// </summary>
	private void OnSwapOwnerClickCb(GameObject obj = null)
	{
		this.showOtherPlayerColoniesFirst = !this.showOtherPlayerColoniesFirst;
		View.AssertNotNull(this.galaxyStarSystem);
		this.galaxyStarSystem.showOtherPlayerColoniesFirst = this.showOtherPlayerColoniesFirst;
		this.galaxyStarSystem.NotifyShowOtherPlayerColoniesFirstChanged();
		this.RebindAndRefresh();
	}

	/// <summary>
	/// Persists the toggle state, then marks dirty so the next Refresh shows or hides both panels.
	/// </summary>
	private void OnSystemInfosCb(GameObject obj)
	{
		Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(GameApplication.Registers.ShowScanViewSystemInfos, this.SystemInfoToggle.State);
		this.Dirty = true;
	}

	/// <summary>
	/// Looks up the player's ghost system at the bound colony's position, then posts an order
	/// turning its population into traitors in the focused colony.
	/// </summary>
	private void OnClickGhostTraitorButtonCb(GameObject obj = null)
	{
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Gui.AssertNotNull(colonizedStarSystemRepositoryService);
		ColonizedStarSystem colonizedStarSystem;
		if (!colonizedStarSystemRepositoryService.TryGetValue(Gui.PlayerEmpire, this.ColonizedStarSystem.Target.NodePosition, out colonizedStarSystem))
		{
			Gui.LogError("Failed to retrieve a Ghost system.");
		}
		else
		{
			ColonizedPlanet colonizedPlanetAbleToTraitorize = this.GetColonizedPlanetAbleToTraitorize(colonizedStarSystem, null);
			if (colonizedPlanetAbleToTraitorize == null)
			{
				Gui.LogError("Failed to retrieve a valid Ghost planet.");
			}
			else
			{
				OrderTurnGhostPopulationIntoTraitor order = new OrderTurnGhostPopulationIntoTraitor(Gui.PlayerEmpire.Index, colonizedPlanetAbleToTraitorize.GUID, this.focusedColony.GUID);
				Gui.GetActivePlayerController().PostOrder(order, new EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed));
			}
		}
	}

	/// <summary>
	/// Rebinds the window fetched from the GUI service once the order ticket is raised, so traitor
	/// counts and the button state are recomputed.
	/// </summary>
	private void OnOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		StarSystemOverviewScanViewWindow window = ((IGuiService)Gui.GuiService).GetWindow<StarSystemOverviewScanViewWindow>(true);
		window.RebindAndRefresh();
	}
}
