/*
 * Keeps one ScanNodeLabel for each galaxy game node in the scan view and keeps the labels placed,
 * culled and up to date. OnGameCreated binds label i to GameNodes[i], and most loops index both
 * collections with the same index, so the two must keep the same length. Visibility follows the
 * culling of the galaxy objects. MarkLabelsCullingSafe copies it into CulledIn,
 * RefreshLabelsVisibilityAndPosition shows and places the labels, and RefreshLabelsContent
 * refreshes the content of visible labels. SpecificUpdate repeats the first two steps when the
 * camera moves. Encounter, cursor, commerce and diplomacy events refresh content, and the window
 * gives the labels their colours and widths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using UnityEngine;

public class ScanNodeLabelsWindow : GuiLayeredScanViewWindow, IStarLabelInfoProvider
{
	/// <summary>
	/// Scales the configured width by the current upscale factor; for example 42 with a factor of 2
	/// gives 84.
	/// </summary>
	public float RealMinimumLabelWidth
	{
		get
		{
			return this.MinimumLabelWidth * AgeUtils.CurrentUpscaleFactor();
		}
	}

	public float RealMaximumLabelWidth
	{
		get
		{
			return this.MaximumLabelWidth * AgeUtils.CurrentUpscaleFactor();
		}
	}

	public Color OwnedSystemColorProperty
	{
		get
		{
			return this.OwnedSystemColor;
		}
	}

	public Color AlliedSystemColorProperty
	{
		get
		{
			return this.AlliedSystemColor;
		}
	}

	public Color NeutralSystemColorProperty
	{
		get
		{
			return this.NeutralSystemColor;
		}
	}

	public Color EnemySystemColorProperty
	{
		get
		{
			return this.EnemySystemColor;
		}
	}

	/// <summary>
	/// Like the other service setters, this moves its event subscription from the old target to the
	/// new one, so assigning null unsubscribes; OnGameReleasing relies on this.
	/// </summary>
	public Cyrotor.WeakReference<IEncounterRepositoryService> EncounterRepositoryService
	{
		get
		{
			return this.privateEncounterRepositoryService;
		}
		set
		{
			if (this.privateEncounterRepositoryService != null && this.privateEncounterRepositoryService != null)
			{
				this.privateEncounterRepositoryService.Target.EncounterRepositoryChange -= this.EncounterRepository_EncounterRepositoryChange;
			}
			this.privateEncounterRepositoryService = value;
			if (this.privateEncounterRepositoryService != null && this.privateEncounterRepositoryService != null)
			{
				this.privateEncounterRepositoryService.Target.EncounterRepositoryChange += this.EncounterRepository_EncounterRepositoryChange;
			}
		}
	}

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

	public DepartmentOfCommerce PlayerDepartmentOfCommerce
	{
		get
		{
			return this.privatePlayerDepartmentOfCommerce;
		}
		set
		{
			if (this.privatePlayerDepartmentOfCommerce != null)
			{
				this.privatePlayerDepartmentOfCommerce.TradingCompanyCollectionChange -= this.DepartmentOfCommerce_TradingCompanyCollectionChange;
				this.privatePlayerDepartmentOfCommerce.TradingCompanyStructureCollectionChanged -= this.DepartmentOfCommerce_TradingCompanyStructureCreated;
			}
			this.privatePlayerDepartmentOfCommerce = value;
			if (this.privatePlayerDepartmentOfCommerce != null)
			{
				this.privatePlayerDepartmentOfCommerce.TradingCompanyCollectionChange += this.DepartmentOfCommerce_TradingCompanyCollectionChange;
				this.privatePlayerDepartmentOfCommerce.TradingCompanyStructureCollectionChanged += this.DepartmentOfCommerce_TradingCompanyStructureCreated;
			}
		}
	}

	public DepartmentOfForeignAffairs PlayerDepartmentOfForeignAffairs
	{
		get
		{
			return this.privatePlayerDepartmentOfForeignAffairs;
		}
		set
		{
			if (this.privatePlayerDepartmentOfForeignAffairs != null)
			{
				this.privatePlayerDepartmentOfForeignAffairs.DiplomaticRelationStateChange -= this.PlayerDepartmentOfForeignAffairs_DiplomaticRelationStateChange;
			}
			this.privatePlayerDepartmentOfForeignAffairs = value;
			if (this.privatePlayerDepartmentOfForeignAffairs != null)
			{
				this.privatePlayerDepartmentOfForeignAffairs.DiplomaticRelationStateChange += this.PlayerDepartmentOfForeignAffairs_DiplomaticRelationStateChange;
			}
		}
	}

	/// <summary>
	/// Read from the galaxy on first use once a game and galaxy exist, and returns null before
	/// that. It is cleared in Unload and OnGameReleasing so that the next game reads its own nodes.
	/// </summary>
	private GameNode[] GameNodes
	{
		get
		{
			if (this.privateGameNodes == null && Gui.Game != null && Gui.Game.Galaxy != null)
			{
				this.privateGameNodes = Gui.Game.Galaxy.GameNodes;
			}
			return this.privateGameNodes;
		}
	}

	/// <summary>
	/// Linear search over every label and every program on its node, matching by program GUID;
	/// returns null for null input or no match.
	/// </summary>
	public ScanNodeLabel GetNodeLabel(HackingProgram hackingProgram)
	{
		if (hackingProgram == null)
		{
			return null;
		}
		for (int i = 0; i < this.scanNodeLabels.Count; i++)
		{
			ScanNodeLabel scanNodeLabel = this.scanNodeLabels[i];
			for (int j = 0; j < scanNodeLabel.GameNode.HackingPrograms.Count; j++)
			{
				HackingProgram nodeProgram = scanNodeLabel.GameNode.HackingPrograms[j];
				if (nodeProgram.GUID == hackingProgram.GUID)
				{
					return scanNodeLabel;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the label bound to the node with this GUID, or null if none.
	/// </summary>
	public ScanNodeLabel GetNodeLabel(GameEntityGUID nodeGUID)
	{
		for (int i = 0; i < this.scanNodeLabels.Count; i++)
		{
			ScanNodeLabel scanNodeLabel = this.scanNodeLabels[i];
			if (scanNodeLabel.GameNode.GUID == nodeGUID)
			{
				return scanNodeLabel;
			}
		}
		return null;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		// The camera is held as a weak reference and dereferenced on each SpecificUpdate and
		// during position refresh.
		yield return Gui.WaitForServiceThenAssignWeakRef<ICameraService>(delegate(Cyrotor.WeakReference<ICameraService> serviceWeakRef)
		{
			this.cameraService = serviceWeakRef;
		});
		yield break;
	}

	protected override void Unload()
	{
		this.cameraService = null;
		this.privateGameNodes = null;
		base.Unload();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		yield return Gui.WaitForService<IColonizedStarSystemRepositoryService>();
		for (int i = 0; i < this.GameNodes.Length; i++)
		{
			GameNode gameNode = this.GameNodes[i];
			// Creates a label only when the list is shorter than the node index, so label i always
			// ends up bound to node i.
			if (i >= this.scanNodeLabels.Count)
			{
				this.InstantiateLabel();
			}
			this.scanNodeLabels[i].BindStarSystemNode(gameNode);
			// Labels start hidden; the next visibility refresh decides which ones to show.
			this.scanNodeLabels[i].AgeTransform.Visible = false;
		}
		for (int j = 0; j < this.GameNodes.Length; j++)
		{
			ScanNodeLabel scanNodeLabel = this.scanNodeLabels[j];
			// Applies the layer that is current at creation, so labels match it before any change
			// event arrives.
			scanNodeLabel.OnLayerDescriptorChanged(this.LayerService.Target.LayerDescriptorCurrent);
		}
		yield return Gui.WaitForServiceThenAssignWeakRef<IEncounterRepositoryService>(delegate(Cyrotor.WeakReference<IEncounterRepositoryService> serviceWeakRef)
		{
			this.EncounterRepositoryService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssign<ICursorService>(delegate(ICursorService service)
		{
			this.CursorService = service;
		});
		yield break;
	}

	protected override void OnGameReleasing()
	{
		for (int i = 0; i < this.scanNodeLabels.Count; i++)
		{
			// Labels are unbound before they are destroyed; the null assignments below remove the
			// event subscriptions.
			this.scanNodeLabels[i].UnbindStarSystemNode();
		}
		this.DestroyAllNodeLabels();
		this.privateGameNodes = null;
		this.EncounterRepositoryService = null;
		this.CursorService = null;
		base.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Stores the current layer and marks the window dirty when it is shown.
		this.CurrentLayerDescriptor = this.LayerService.Target.LayerDescriptorCurrent;
		this.Dirty = true;
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		// Clearing every CulledIn flag makes the next pass hide all labels.
		this.MarkLabelsCulledOut();
		this.RefreshLabelsVisibilityAndPosition();
	}

	protected override void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		base.OnPlayerEmpireChanged(playerEmpire);
		// The departments come from InspectedEmpire and are skipped when it is null; the setters
		// move the event subscriptions over.
		if (this.InspectedEmpire != null)
		{
			this.PlayerDepartmentOfCommerce = this.InspectedEmpire.GetAgency<DepartmentOfCommerce>();
			this.PlayerDepartmentOfForeignAffairs = this.InspectedEmpire.GetAgency<DepartmentOfForeignAffairs>();
			this.Dirty = true;
		}
		for (int i = 0; i < this.scanNodeLabels.Count; i++)
		{
			this.scanNodeLabels[i].RebuildColonizedStarSystemsList();
		}
	}

	/// <summary>
	/// Order matters: culling flags first, then visibility and position, then content, which only
	/// visible labels receive.
	/// </summary>
	protected override void Refresh()
	{
		this.MarkLabelsCullingSafe();
		this.RefreshLabelsVisibilityAndPosition();
		this.RefreshLabelsContent();
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		Vector3 position = this.cameraService.Target.Camera.transform.position;
		// Nothing is recomputed while the camera is still; a camera move updates placement but not
		// content.
		if (this.previousCameraPosition == position)
		{
			return;
		}
		this.previousCameraPosition = position;
		this.MarkLabelsCullingSafe();
		this.RefreshLabelsVisibilityAndPosition();
	}

	protected override void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
	{
		base.LayerService_LayerDescriptorChanged(sender, e);
		if (this.scanNodeLabels.Count == 0)
		{
			return;
		}
		// On a count mismatch the error is logged and the change is ignored, because the loop
		// indexes both collections with the node index.
		if (this.scanNodeLabels.Count != this.GameNodes.Length)
		{
			Gui.LogError("There is an inconsistency between the count of GameNodes ({0}) and ScanNodeLabels ({1})", new object[]
			{
				this.GameNodes.Length,
				this.scanNodeLabels.Count
			});
			return;
		}
		for (int i = 0; i < this.GameNodes.Length; i++)
		{
			ScanNodeLabel scanNodeLabel = this.scanNodeLabels[i];
			scanNodeLabel.OnLayerDescriptorChanged(e.TargetLayerDescriptor);
		}
	}

	private void RefreshLabelsVisibilityAndPosition()
	{
		for (int i = 0; i < this.GameNodes.Length; i++)
		{
			ScanNodeLabel scanNodeLabel = this.scanNodeLabels[i];
			// A culled-out label is hidden; a culled-in one is shown or hidden by the empire
			// visibility check and placed only if it ends up visible.
			if (!scanNodeLabel.CulledIn)
			{
				scanNodeLabel.AgeTransform.Visible = false;
			}
			else
			{
				scanNodeLabel.ShowOrHideIfVisibleByEmpire(this.InspectedEmpire);
				if (scanNodeLabel.AgeTransform.Visible)
				{
					scanNodeLabel.RefreshPositionAndSize(this.cameraService.Target.Camera);
				}
			}
		}
	}

	private void RefreshLabelsContent()
	{
		for (int i = 0; i < this.GameNodes.Length; i++)
		{
			if (this.scanNodeLabels[i].AgeTransform.Visible)
			{
				this.scanNodeLabels[i].Refresh();
			}
		}
	}

	private void MarkLabelsCullingSafe()
	{
		IGalaxyEntityFactoryService service = Services.GetService<IGalaxyEntityFactoryService>();
		int gameNodeCount = this.GameNodes.Length;
		for (int i = 0; i < gameNodeCount; i++)
		{
			ScanNodeLabel scanNodeLabel = this.scanNodeLabels[i];
			bool culledIn = false;
			GameObject gameObject;
			// A node with no spawned object, or an object without a GalaxyNode component, counts
			// as culled out.
			service.TryGetValue(scanNodeLabel.GameNode.GUID, out gameObject);
			GalaxyNode galaxyNode = (gameObject != null) ? gameObject.GetComponent<GalaxyNode>() : null;
			if (galaxyNode != null)
			{
				culledIn = ((IGalaxyEntityWithCulling)galaxyNode).Visible;
			}
			scanNodeLabel.CulledIn = culledIn;
		}
	}

	private void MarkLabelsCulledOut()
	{
		for (int i = 0; i < this.GameNodes.Length; i++)
		{
			this.scanNodeLabels[i].CulledIn = false;
		}
	}

	private ScanNodeLabel InstantiateLabel()
	{
		ScanNodeLabel scanNodeLabel = this.LabelsContainer.InstantiateChild<ScanNodeLabel>(this.ScanNodeLabelPrefab, "Child");
		scanNodeLabel.StarLabelInfoProvider = this;
		this.scanNodeLabels.Add(scanNodeLabel);
		return scanNodeLabel;
	}

	private void DestroyAllNodeLabels()
	{
		if (this.LabelsContainer != null)
		{
			this.LabelsContainer.DestroyAllChildren();
		}
		this.scanNodeLabels.Clear();
	}

	private void EncounterRepository_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs e)
	{
		Encounter encounter;
		// Acts only while the window is visible; the label of the encounter's orbit node is
		// refreshed if visible, and the search stops at the first match.
		if (base.Visible && this.EncounterRepositoryService.Target.TryGetValue((GameEntityGUID)e.EncounterGUID, out encounter))
		{
			for (int i = 0; i < this.GameNodes.Length; i++)
			{
				if (this.scanNodeLabels[i].GameNode.GUID == encounter.Orbit.GUID && this.scanNodeLabels[i].AgeTransform.Visible)
				{
					this.scanNodeLabels[i].Refresh();
					return;
				}
			}
		}
	}

	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
	{
		// The new cursor is checked first. A hacking cursor subscribes to path changes; otherwise
		// a previous hacking cursor is unsubscribed. Content is refreshed in both cases.
		HackingOperationCursor hackingOperationCursor = e.CurrentCursor as HackingOperationCursor;
		if (hackingOperationCursor != null)
		{
			hackingOperationCursor.SelectedPathChanged += this.HackingOperationCursor_SelectedPathChanged;
			this.RefreshLabelsContent();
			return;
		}
		hackingOperationCursor = (e.LastCursor as HackingOperationCursor);
		if (hackingOperationCursor != null)
		{
			hackingOperationCursor.SelectedPathChanged -= this.HackingOperationCursor_SelectedPathChanged;
			this.RefreshLabelsContent();
			return;
		}
	}

	private void HackingOperationCursor_SelectedPathChanged(object sender, EventArgs e)
	{
		this.RefreshLabelsContent();
	}

	private void DepartmentOfCommerce_TradingCompanyCollectionChange(object sender, TradingCompanyCollectionChangeEventArgs e)
	{
		// Skipped while hidden; OnBeginShow marks the window dirty on the next show.
		if (this.Visible)
		{
			this.RefreshLabelsContent();
		}
	}

	private void DepartmentOfCommerce_TradingCompanyStructureCreated(object sender, TradingCompanyStructureCollectionChangedEventArgs e)
	{
		if (this.Visible)
		{
			this.RefreshLabelsContent();
		}
	}

	private void PlayerDepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
	{
		if (this.Visible)
		{
			this.RefreshLabelsContent();
		}
	}

	/// <summary>
	/// A high-definition scale change only marks the window dirty.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		this.Dirty = true;
	}

	public Transform ScanNodeLabelPrefab;

	public AgeTransform LabelsContainer;

	public Color OwnedSystemColor;

	public Color AlliedSystemColor;

	public Color NeutralSystemColor;

	public Color EnemySystemColor;

	/// <summary>
	/// Base widths in unscaled units; use the Real properties for the upscaled values.
	/// </summary>
	public float MinimumLabelWidth = 42f;

	public float MaximumLabelWidth = 84f;

	private Cyrotor.WeakReference<ICameraService> cameraService;

	/// <summary>
	/// Entry i is bound to GameNodes[i].
	/// </summary>
	private List<ScanNodeLabel> scanNodeLabels = new List<ScanNodeLabel>();

	/// <summary>
	/// The camera position from the last processed frame, compared in SpecificUpdate.
	/// </summary>
	private Vector3 previousCameraPosition = Vector3.zero;

	private Cyrotor.WeakReference<IEncounterRepositoryService> privateEncounterRepositoryService;

	private ICursorService privateCursorService;

	private DepartmentOfCommerce privatePlayerDepartmentOfCommerce;

	private DepartmentOfForeignAffairs privatePlayerDepartmentOfForeignAffairs;

	private GameNode[] privateGameNodes;
}
