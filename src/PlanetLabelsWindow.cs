/*
 * Keeps one pooled label for each planet of the focused star system while the window is shown, and
 * keeps the labels current through events from that node and from the player's treasury. Showing
 * the window attaches the focused node through the StarSystemNode setter, which moves every node
 * subscription. It then looks up, for each action definition in a shared table, a fleet in that
 * system that can start it. Labels appear only when the player sees the node at the Exposed layer
 * or above and its planets are visible. Events either set Dirty, so Refresh updates the labels
 * later, or rebuild every label at once. Labels read the fleet table back through
 * IOngoingFleetActionProvider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

public abstract class PlanetLabelsWindow : GuiWindow, IOngoingFleetActionProvider
{
	/// <summary>
	/// Instantiated under PlanetLabelsContainer only when the pool is empty.
	/// </summary>
	public Transform PlanetLabelPrefab;

	public AgeTransform PlanetLabelsContainer;

	/// <summary>
	/// Passed unchanged to every label in BindPlanet.
	/// </summary>
	public float PlanetRadiusFactor;

	/// <summary>
	/// Assigned asynchronously during Load. SpecificUpdate reads Target.Camera from it without a
	/// null check.
	/// </summary>
	protected Cyrotor.WeakReference<ICameraService> cameraService;

	/// <summary>
	/// Set by OnCancelTerraformPlanet and read when the confirmation box answers. It therefore
	/// covers only the time between showing the box and its reply.
	/// </summary>
	protected Planet selectedPlanet;

	protected StarSystemNode privateStarSystemNode;

	private DepartmentOfTheTreasury privateDepartmentOfTheTreasury;

	/// <summary>
	/// Created once in Awake, so the setters add and remove the same delegate instances.
	/// </summary>
	private SimulationObjectWrapper.PropertiesRefreshedEventHandler starSystemNodeRefreshedHook;

	private StarSystemNode.ColonizationChangedEventHandler starSystemNodeOnColonizationChangedHook;

	private CollectionChangeEventHandler starSystemNodeOnDockedEntitiesCollectionChangedHook;

	private EventHandler starSystemNodeDefinitionAppliedHook;

	private EventHandler<PlanetsVisibilityChangedEventArgs> starSystemNodePlanetsVisibilityChangedHook;

	private EventHandler<ResourcePropertyChangeEventArgs> departmentOfTheTreasuryResourcePropertyChangeHook;

	private EventHandler departmentOfTheTreasuryResourceCollectionPassEndedHook;

	/// <summary>
	/// planetLabels holds the bound, visible labels. planetLabelsPool holds hidden, unbound labels
	/// that ShowLabel reuses before creating new ones.
	/// </summary>
	protected List<PlanetLabel> planetLabels = new List<PlanetLabel>();

	protected Stack<PlanetLabel> planetLabelsPool = new Stack<PlanetLabel>();

	/// <summary>
	/// Keys are fixed in Load. Each value is a fleet that can start that action in the focused
	/// system, or null, and RefreshInitiatorFleets recomputes the values.
	/// </summary>
	protected Dictionary<EntityActionDefinition, Fleet> fleetByActionDefinitionDictionary = new Dictionary<EntityActionDefinition, Fleet>();

	protected StarSystemNode StarSystemNode
	{
		get
		{
			return this.privateStarSystemNode;
		}
		set
		{
			// Unsubscribes the old node before swapping, so a replaced or cleared node stops
			// calling into this window. Assigning the same node again removes the handlers and
			// then adds them, which never doubles them.
			if (this.privateStarSystemNode != null)
			{
				this.privateStarSystemNode.Refreshed -= this.starSystemNodeRefreshedHook;
				this.privateStarSystemNode.OnColonizationChanged -= this.starSystemNodeOnColonizationChangedHook;
				this.privateStarSystemNode.OnDockedEntitiesCollectionChanged -= this.starSystemNodeOnDockedEntitiesCollectionChangedHook;
				this.privateStarSystemNode.DefinitionApplied -= this.starSystemNodeDefinitionAppliedHook;
				this.privateStarSystemNode.OnPlanetsVisibilityChanged -= this.starSystemNodePlanetsVisibilityChangedHook;
				this.privateStarSystemNode.Visibility.OnLayerChanged -= this.StarSystemNodeVisibilityLayerChanged;
			}
			this.privateStarSystemNode = value;
			if (this.privateStarSystemNode != null)
			{
				this.privateStarSystemNode.Refreshed += this.starSystemNodeRefreshedHook;
				this.privateStarSystemNode.OnColonizationChanged += this.starSystemNodeOnColonizationChangedHook;
				this.privateStarSystemNode.OnDockedEntitiesCollectionChanged += this.starSystemNodeOnDockedEntitiesCollectionChangedHook;
				this.privateStarSystemNode.DefinitionApplied += this.starSystemNodeDefinitionAppliedHook;
				this.privateStarSystemNode.OnPlanetsVisibilityChanged += this.starSystemNodePlanetsVisibilityChangedHook;
				this.privateStarSystemNode.Visibility.OnLayerChanged += this.StarSystemNodeVisibilityLayerChanged;
			}
		}
	}

	private DepartmentOfTheTreasury DepartmentOfTheTreasury
	{
		get
		{
			return this.privateDepartmentOfTheTreasury;
		}
		set
		{
			// Same swap pattern as StarSystemNode, for the two treasury events.
			if (this.privateDepartmentOfTheTreasury != null)
			{
				this.privateDepartmentOfTheTreasury.ResourcePropertyChange -= this.departmentOfTheTreasuryResourcePropertyChangeHook;
				this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded -= this.departmentOfTheTreasuryResourceCollectionPassEndedHook;
			}
			this.privateDepartmentOfTheTreasury = value;
			if (this.privateDepartmentOfTheTreasury != null)
			{
				this.privateDepartmentOfTheTreasury.ResourcePropertyChange += this.departmentOfTheTreasuryResourcePropertyChangeHook;
				this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded += this.departmentOfTheTreasuryResourceCollectionPassEndedHook;
			}
		}
	}

	/// <summary>
	/// Returns the first key of type T in dictionary order, whether or not a fleet is stored for
	/// it. Returns null when no key matches.
	/// </summary>
	public T GetFleetActionDefinition<T>() where T : EntityActionDefinition
	{
		T result = (T)((object)null);
		foreach (EntityActionDefinition entityActionDefinition in this.fleetByActionDefinitionDictionary.Keys)
		{
			T t = entityActionDefinition as T;
			if (t != null)
			{
				result = t;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Matches on Name rather than reference, so a separately obtained definition with the same
	/// name still finds its entry. Returns null for a null argument, for an unknown name, or when
	/// no fleet is stored.
	/// </summary>
	public Fleet GetFleetForActionDefinition(EntityActionDefinition entityActionDefinition)
	{
		if (entityActionDefinition == null)
		{
			return null;
		}
		foreach (KeyValuePair<EntityActionDefinition, Fleet> keyValuePair in this.fleetByActionDefinitionDictionary)
		{
			if (keyValuePair.Key.Name == entityActionDefinition.Name)
			{
				return keyValuePair.Value;
			}
		}
		return null;
	}

	/// <summary>
	/// Same search as GetFleetActionDefinition&lt;T&gt;, but returns the stored fleet instead of
	/// the key.
	/// </summary>
	public Fleet GetFleetForActionDefinition<T>() where T : EntityActionDefinition
	{
		Fleet result = null;
		foreach (KeyValuePair<EntityActionDefinition, Fleet> keyValuePair in this.fleetByActionDefinitionDictionary)
		{
			T t = keyValuePair.Key as T;
			if (t != null)
			{
				result = keyValuePair.Value;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// The hooks must exist before OnBeginShow first assigns StarSystemNode. Otherwise the setter
	/// would add null handlers.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.starSystemNodeRefreshedHook = new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.StarSystemNodeRefreshed);
		this.starSystemNodeOnColonizationChangedHook = new StarSystemNode.ColonizationChangedEventHandler(this.StarSystemNodeOnColonizationChanged);
		this.starSystemNodeOnDockedEntitiesCollectionChangedHook = new CollectionChangeEventHandler(this.StarSystemNodeOnDockedEntitiesCollectionChanged);
		this.starSystemNodeDefinitionAppliedHook = new EventHandler(this.StarSystemNodeDefinitionApplied);
		this.starSystemNodePlanetsVisibilityChangedHook = new EventHandler<PlanetsVisibilityChangedEventArgs>(this.StarSystemNodePlanetsVisibilityChanged);
		this.departmentOfTheTreasuryResourcePropertyChangeHook = new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasuryResourcePropertyChange);
		this.departmentOfTheTreasuryResourceCollectionPassEndedHook = new EventHandler(this.DepartmentOfTheTreasury_ResourceCollectionPassEnded);
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		yield return Gui.WaitForServiceThenAssignWeakRef<ICameraService>(delegate(Cyrotor.WeakReference<ICameraService> serviceWeakRef)
		{
			this.cameraService = serviceWeakRef;
		});
		// Cleared first because Dictionary.Add throws on a key that is already present, and Load
		// can run again after Unload. Every value starts as null.
		this.fleetByActionDefinitionDictionary.Clear();
		this.fleetByActionDefinitionDictionary.Add(EntityActionDefinition.GetEntityActionDefinition(ColonizeFleetAction.ActionDefinitionReference), null);
		this.fleetByActionDefinitionDictionary.Add(EntityActionDefinition.GetEntityActionDefinition(SuperColonizeFleetAction.ActionDefinitionReference), null);
		this.fleetByActionDefinitionDictionary.Add(EntityActionDefinition.GetEntityActionDefinition(ExpeditionFleetActionDefinition.ActionDefinitionReference), null);
		this.fleetByActionDefinitionDictionary.Add(EntityActionDefinition.GetEntityActionDefinition(DestroyPlanetFleetActionDefinition.ActionDefinitionReference), null);
		this.fleetByActionDefinitionDictionary.Add(EntityActionDefinition.GetEntityActionDefinition(LaunchMiningProbeFleetAction.ActionDefinitionReference), null);
		this.fleetByActionDefinitionDictionary.Add(EntityActionDefinition.GetEntityActionDefinition(TerraformPlanetEmpireLocalAction.InitiateActionDefinitionReference), null);
		this.fleetByActionDefinitionDictionary.Add(EntityActionDefinition.GetEntityActionDefinition(TerraformPlanetEmpireLocalAction.InitiateRestoreActionDefinitionReference), null);
		this.fleetByActionDefinitionDictionary.Add(EntityActionDefinition.GetEntityActionDefinition(ReduceAnomalyEmpireLocalAction.InitiateActionDefinitionReference), null);
		yield break;
	}

	/// <summary>
	/// Drops the camera reference and the action table, so both are rebuilt on the next Load.
	/// </summary>
	protected override void Unload()
	{
		this.cameraService = null;
		this.fleetByActionDefinitionDictionary.Clear();
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// The setter subscribes to the node's events. Fleets are refreshed before the labels are
		// shown, so labels bind with current fleet data.
		this.StarSystemNode = Gui.GuiGameWindowService.FocusedStarSystemNode;
		this.RefreshInitiatorFleets();
		this.ShowLabelsAccordingToVisibility();
	}

	protected override void OnBeginHide(bool instant)
	{
		// Labels are returned to the pool before the node is detached, which ends the node
		// subscriptions.
		this.HideAllLabels(instant);
		this.StarSystemNode = null;
		base.OnBeginHide(instant);
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		for (int i = 0; i < this.planetLabels.Count; i++)
		{
			// Repositions every active label against the current camera on each update.
			this.planetLabels[i].RefreshPositionAndSize(this.cameraService.Target.Camera);
		}
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.RefreshInitiatorFleets();
		// Reset to 0 before the labels refresh, so each refresh pass starts this shared static
		// index from 0.
		PlanetCuriosityItem.CuriosityIndex = 0;
		for (int i = 0; i < this.planetLabels.Count; i++)
		{
			this.planetLabels[i].RefreshNow();
		}
	}

	/// <summary>
	/// A pooled label is reused as it is. A new label is loaded and hidden instantly first, so the
	/// Show call below runs its normal show from the hidden state. No check stops a second label
	/// being added for the same planet.
	/// </summary>
	protected virtual PlanetLabel ShowLabel(Planet planet)
	{
		PlanetLabel planetLabel;
		if (this.planetLabelsPool.Count > 0)
		{
			planetLabel = this.planetLabelsPool.Pop();
		}
		else
		{
			planetLabel = this.PlanetLabelsContainer.InstantiateChild<PlanetLabel>(this.PlanetLabelPrefab, "PlanetLabel");
			planetLabel.Load();
			planetLabel.Hide(true);
		}
		this.BindPlanetLabel(planetLabel, planet);
		this.planetLabels.Add(planetLabel);
		planetLabel.Show();
		return planetLabel;
	}

	protected void HideLabel(Planet planet, bool instant)
	{
		for (int i = 0; i < this.planetLabels.Count; i++)
		{
			PlanetLabel planetLabel = this.planetLabels[i];
			// Compares GUIDs and stops at the first match. A planet without a label is ignored.
			if (planetLabel.Planet.GUID == planet.GUID)
			{
				planetLabel.Hide(instant);
				this.UnbindPlanetLabel(planetLabel);
				// The loop breaks right after RemoveAt, so the index shift does not matter.
				this.planetLabels.RemoveAt(i);
				this.planetLabelsPool.Push(planetLabel);
				break;
			}
		}
	}

	/// <summary>
	/// Marks this window's game object as the label's client and this window as its fleet provider.
	/// </summary>
	protected virtual void BindPlanetLabel(PlanetLabel planetLabel, Planet planet)
	{
		planetLabel.Client = base.gameObject;
		planetLabel.OngoingFleetActionProvider = this;
		planetLabel.BindPlanet(planet, this.PlanetRadiusFactor);
	}

	protected virtual void UnbindPlanetLabel(PlanetLabel planetLabel)
	{
		planetLabel.UnbindPlanet();
		planetLabel.Client = null;
		planetLabel.OngoingFleetActionProvider = null;
	}

	/// <summary>
	/// Left empty here so derived windows can react to colonization changes.
	/// </summary>
	protected virtual void StarSystemNodeOnColonizationChanged(object sender)
	{
	}

	/// <summary>
	/// Moves the treasury subscription to the new empire's agency, or drops it when the empire is
	/// null.
	/// </summary>
	protected virtual void OnPlayerEmpireChanged(Empire empire)
	{
		if (empire == null)
		{
			this.DepartmentOfTheTreasury = null;
		}
		else
		{
			this.DepartmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		}
		if (!base.Visible || this.StarSystemNode == null)
		{
			return;
		}
		// Rebuilds labels for every planet of the node without the visibility test in
		// ShowLabelsAccordingToVisibility.
		this.HideAllLabels(true);
		for (int i = 0; i < this.StarSystemNode.Planets.Count; i++)
		{
			this.ShowLabel(this.StarSystemNode.Planets[i]);
		}
	}

	protected void HideAllLabels(bool instant)
	{
		// Labels are pooled inside the loop and the list is cleared once afterwards, so indices
		// stay valid while iterating.
		for (int i = 0; i < this.planetLabels.Count; i++)
		{
			this.planetLabels[i].Hide(instant);
			this.UnbindPlanetLabel(this.planetLabels[i]);
			this.planetLabelsPool.Push(this.planetLabels[i]);
		}
		this.planetLabels.Clear();
	}

	protected void OnConfirmCancelTerraform(object sender, MessageBoxResultEventArgs e)
	{
		// Only an Ok answer cancels. Any other result leaves selectedPlanet as it is.
		if (e.Result != MessageBoxResult.Ok)
		{
			return;
		}
		// The cancel order is built from the owning empire's index and the id of the
		// terraformation in progress. The ticket callback only marks the window dirty.
		Order order = new OrderCancelEntityAction(this.selectedPlanet.TerraformationInProgress.Empire.Index, this.selectedPlanet.TerraformationInProgress.Id, false);
		Ticket ticket;
		Gui.GetActivePlayerController().PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OrderEntityAction_TicketRaised));
		this.selectedPlanet = null;
	}

	protected void OrderEntityAction_TicketRaised(object sender, TicketRaisedEventArgs args)
	{
		base.Dirty = true;
	}

	private void ShowLabelsAccordingToVisibility()
	{
		// Requires a focused node, the player's visibility of it at Exposed or above, and the flag
		// for the player's empire index in PlanetsVisibility.
		if (this.StarSystemNode != null && this.StarSystemNode.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Exposed && this.StarSystemNode.PlanetsVisibility[Gui.PlayerEmpire.Index])
		{
			for (int i = 0; i < this.StarSystemNode.Planets.Count; i++)
			{
				this.ShowLabel(this.StarSystemNode.Planets[i]);
			}
		}
	}

	private void RefreshInitiatorFleets()
	{
		// Reads the focused node from the window service rather than from StarSystemNode.
		StarSystemNode focusedStarSystemNode = Gui.GuiGameWindowService.FocusedStarSystemNode;
		if (focusedStarSystemNode == null)
		{
			return;
		}
		// The loop writes values back into the dictionary it iterates, so it walks a copy of the
		// keys.
		List<EntityActionDefinition> list = new List<EntityActionDefinition>(this.fleetByActionDefinitionDictionary.Keys);
		foreach (EntityActionDefinition key in list)
		{
			this.fleetByActionDefinitionDictionary[key] = FleetsScreen.GetAnyInitiatorFleetForAction(key, focusedStarSystemNode);
		}
	}

	private void OnCancelTerraformPlanet(Planet planet)
	{
		// Stores the planet for OnConfirmCancelTerraform. It then asks for confirmation, naming
		// the localized terraformation title in the message.
		Gui.AssertNotNull(planet.TerraformationInProgress);
		this.selectedPlanet = planet;
		Gui.GuiService.ShowMessage(Gui.Localize("%PlanetCancelTerraformConfirmation", Gui.GetLocalizedTitle(this.selectedPlanet.TerraformationInProgress.PlanetTerraformationDefinition.Name, false)), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmCancelTerraform), "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
	}

	private void StarSystemNodeRefreshed(object sender)
	{
		// Refresh events that arrive while the window is hiding are ignored.
		if (!base.Hiding)
		{
			base.Dirty = true;
		}
	}

	private void DepartmentOfTheTreasuryResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		base.Dirty = true;
	}

	private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
	{
		base.Dirty = true;
	}

	private void StarSystemNodeOnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		base.Dirty = true;
	}

	private void StarSystemNodeDefinitionApplied(object sender, EventArgs e)
	{
		// A new node definition can change the planet list, so all labels are rebuilt rather than
		// just refreshed.
		this.HideAllLabels(true);
		this.ShowLabelsAccordingToVisibility();
		base.Dirty = true;
	}

	private void StarSystemNodePlanetsVisibilityChanged(object sender, PlanetsVisibilityChangedEventArgs e)
	{
		this.HideAllLabels(true);
		this.ShowLabelsAccordingToVisibility();
		base.Dirty = true;
	}

	// The labels show once the player's view of the node reaches the layer they need, and hide below it.
	private void StarSystemNodeVisibilityLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		// Reacts only to the player's empire, and only when the layer crosses the Exposed
		// threshold. For example, a change from below Exposed up to Exposed rebuilds the labels,
		// but a change from Exposed to a higher layer does nothing. The null arguments are never
		// read by the handler.
		if (e.MajorEmpire == Gui.PlayerEmpire && (e.Layer >= EntityVisibility.Layer.Exposed) != (e.PreviousLayer >= EntityVisibility.Layer.Exposed))
		{
			this.StarSystemNodePlanetsVisibilityChanged(sender, null);
		}
	}
}
