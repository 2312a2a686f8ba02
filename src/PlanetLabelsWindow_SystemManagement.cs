// ReSharper disable CheckNamespace
#pragma warning disable 1591

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;

/// <summary>
/// Planet labels window for the system management view. It is the drag-and-drop client for
/// population moves and holds one constructible panel that every bound label shares.
/// </summary>
public class PlanetLabelsWindow_SystemManagement : PlanetLabelsWindow, IDragDropClient
{
	#region IDragDropClient implementation

	/// <summary>
	/// Called when a population drag ends on a target. The drag state is read from
	/// PopulationEnumerator.DragInfo, and the runtime type of the target picks the order: a planet
	/// label gives a planet-to-planet transfer, the spaceport side panel gives a spaceport
	/// transfer, and any other target posts nothing.
	/// </summary>
	void IDragDropClient.ApplyDrop(IDragDropTarget dragDropTarget)
	{
		if (dragDropTarget == null)
			return;

		PlayerController playerController = Gui.GetActivePlayerController();
		PlanetLabel_SystemManagement planetLabel = dragDropTarget as PlanetLabel_SystemManagement;
		if (planetLabel != null)
		{
			// The source owner is cast directly to ColonizedPlanet, so this branch requires the
			// drag to have started from a colonized planet. The destination is the player empire's
			// colony under the hovered label, and the replaced affinity is passed through
			// unchanged.
			Order order = new OrderTransferPopulationFromPlanetToPlanet(playerController.Empire.Index, ((ColonizedPlanet)PopulationEnumerator.DragInfo.SourcePopulationOwner).GUID, planetLabel.Planet.GetColonizedPlanet(Gui.PlayerEmpire).GUID, PopulationEnumerator.DragInfo.GuiPopulation.AffinityName, PopulationEnumerator.DragInfo.Quantity, PopulationEnumerator.DragInfo.ReplacedPopulationAffinity);
			playerController.PostOrder(order);
			Gui.PlaySound(3995056779u);
			return;
		}

		SpaceportSidePanel spaceportSidePanel = dragDropTarget as SpaceportSidePanel;
		if (spaceportSidePanel != null)
		{
			ColonizedPlanet colonizedPlanet = PopulationEnumerator.DragInfo.SourcePopulationOwner as ColonizedPlanet;
			Gui.AssertNotNull(colonizedPlanet);

			// A drop that displaced another population first posts an order for that replaced
			// affinity with quantity -1, then posts the forward transfer of the dragged quantity.
			// A null or empty replaced affinity skips the first order.
			if (!StaticString.IsNullOrEmpty(PopulationEnumerator.DragInfo.ReplacedPopulationAffinity))
			{
				OrderTransferSpaceportPopulation transferBack = new OrderTransferSpaceportPopulation(playerController.Empire.Index, PopulationEnumerator.DragInfo.ReplacedPopulationAffinity, -1, colonizedPlanet.GUID);
				playerController.PostOrder(transferBack);
			}

			OrderTransferSpaceportPopulation transferForward = new OrderTransferSpaceportPopulation(playerController.Empire.Index, PopulationEnumerator.DragInfo.GuiPopulation.AffinityName, PopulationEnumerator.DragInfo.Quantity, colonizedPlanet.GUID);
			playerController.PostOrder(transferForward);
			// The sound is played once both orders have been posted.
			Gui.PlaySound(3995056779u);

		}
	}

	/// <summary>
	/// Hides the mouse-catching background that StartDrag turned on, and marks the window dirty so
	/// the labels redraw.
	/// </summary>
	void IDragDropClient.OnDragDropCancelled()
	{
		this.MouseCatchingBackground.Visible = false;
		this.Dirty = true;
	}
	#endregion

	#region Local DragDrop methods.

	/// <summary>
	/// Checks if any of the planet labels on display have a hovered GuiPopulation item.
	/// </summary>
	public bool HasPopulationHovered()
	{
		// Labels whose focused population enumerator is not shown are skipped, so a hover flag on
		// a hidden enumerator never counts.
		foreach (PlanetLabel_SystemManagement planetLabel in this.PlanetLabelsContainer.GetChildren<PlanetLabel_SystemManagement>(true))
		{
			if (!planetLabel.PlanetPopulationEnumeratorFocused.Shown)
				continue;

			if (planetLabel.PlanetPopulationEnumeratorFocused.HasPopulationHovered)
				return true;
		}
		return false;
	}

	/// <summary>
	/// An iterator that yields each shown system-management label whose planet or ghost enumerator
	/// can accept a drop. The checks run only as the caller enumerates, so StartDrag copies the
	/// results into a list when the drag starts.
	/// </summary>
	public IEnumerable<IDragDropTarget> GetPopulationDragDropTargets()
	{
		for (int i = 0; i < this.planetLabels.Count; i++)
		{
			PlanetLabel_SystemManagement planetLabelSystemManagement = this.planetLabels[i] as PlanetLabel_SystemManagement;
			if (!(planetLabelSystemManagement == null) && planetLabelSystemManagement.Shown)
			{
				if (planetLabelSystemManagement.PlanetPopulationEnumeratorFocused.CanAcceptPopulationDrop() || planetLabelSystemManagement.GhostPopulationEnumeratorFocused.CanAcceptPopulationDrop())
				{
					yield return planetLabelSystemManagement;
				}
			}
		}
	}
	#endregion

	#region  PlanetLabelsWindow (abstract) implementation.
	/// <summary>
	/// After the base load, caches the drag-drop window and registers this window's GameObject as
	/// the panel's client. Unload clears both before calling the base.
	/// </summary>
	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.dragDropWindow = Gui.GuiService.GetWindow<DragDropWindow>(true);
		this.ConstructiblePanel.Client = this.gameObject;
	}

	protected override void Unload()
	{
		this.ConstructiblePanel.Client = null;
		this.dragDropWindow = null;
		base.Unload();
	}


	/// <summary>
	/// The shared panel is handed to each bound label. The `as` cast requires every label to be a
	/// PlanetLabel_SystemManagement; any other type gives null and the assignment throws.
	/// </summary>
	protected override void BindPlanetLabel(PlanetLabel planetLabel, Planet planet)
	{
		base.BindPlanetLabel(planetLabel, planet);
		(planetLabel as PlanetLabel_SystemManagement).ConstructiblePanel = this.ConstructiblePanel;
	}

	/// <summary>
	/// Clears the label's panel reference before the base unbinds it, mirroring BindPlanetLabel.
	/// </summary>
	protected override void UnbindPlanetLabel(PlanetLabel planetLabel)
	{
		(planetLabel as PlanetLabel_SystemManagement).ConstructiblePanel = null;

		base.UnbindPlanetLabel(planetLabel);
	}

	/// <summary>
	/// Showing the window turns the mouse catcher off and closes any panel left open from a
	/// previous showing.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.MouseCatchingBackground.Visible = false;
		this.HideConstructiblePanel(instant);
	}

	protected override void OnBeginHide(bool instant)
	{
		this.HideConstructiblePanel(instant);
		base.OnBeginHide(instant);
	}

	/// <summary>
	/// The panel may still be bound to a planet of the previous empire, so it is closed when the
	/// player empire changes.
	/// </summary>
	protected override void OnPlayerEmpireChanged(Empire empire)
	{
		base.OnPlayerEmpireChanged(empire);
		this.HideConstructiblePanel(false);
	}

	/// <summary>
	/// Each frame after the base update, every shown system-management label refreshes its hover
	/// state; labels of other types fail the cast and are skipped.
	/// </summary>
	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		for (int i = 0; i < this.planetLabels.Count; i++)
		{
			PlanetLabel_SystemManagement planetLabelSystemManagement = this.planetLabels[i] as PlanetLabel_SystemManagement;
			if (!(planetLabelSystemManagement == null) && planetLabelSystemManagement.Shown)
			{
				planetLabelSystemManagement.UpdateHover();
			}
		}
	}
	#endregion

	#region Population related methods.
	/// <summary>
	/// Drop targets are fixed at drag start: valid planet labels plus the spaceport side panel when
	/// it is shown. It then closes the construction panel, turns on the mouse catcher, and starts
	/// the drag with the ghost or the normal dragged item from the cached drag-drop window.
	/// </summary>
	private void StartDrag(bool isGhost = false)
	{
		List<IDragDropTarget> dropTargets = new List<IDragDropTarget>();
		foreach (IDragDropTarget populationTarget in this.GetPopulationDragDropTargets())
		{
			dropTargets.Add(populationTarget);
		}
		SpaceportSidePanel spaceportSidePanel = Gui.GuiService.GetWindow<StarSystemScreen>(true).GetSpaceportSidePanel();
		if (spaceportSidePanel != null && spaceportSidePanel.Shown)
		{
			dropTargets.Add(spaceportSidePanel);
		}
		this.HideConstructiblePanel(false);
		this.MouseCatchingBackground.Visible = true;
		Gui.GuiService.GetWindow<DragDropWindow>(true).StartDragDrop(this, isGhost ? this.dragDropWindow.GhostPopulationDraggedItem : this.dragDropWindow.PopulationDraggedItem, dropTargets, null, false);
		Gui.PlaySound(1470023274u);
	}
	#endregion

	#region ConstructiblePanel methods.
	/// <summary>
	/// Any visible panel is hidden instantly first. Because of this, when the label's planet is not
	/// a colony of the player empire, the call still ends with the panel closed.
	/// </summary>
	private void ShowConstructiblePanel(PlanetLabel_SystemManagement planetLabel, PlanetConstructiblePanel.ConstructionMode mode)
	{
		if (this.ConstructiblePanel.Visible)
		{
			this.HideConstructiblePanel(true);
		}
		if (planetLabel.ColonizedPlanet == null || planetLabel.ColonizedPlanet.Empire != Gui.PlayerEmpire)
		{
			return;
		}
		// Sized to the label's bottom group, then bound and refreshed before its height is read
		// for placement.
		this.ConstructiblePanel.AgeTransform.Width = planetLabel.BottomGroup.Width;
		this.ConstructiblePanel.BindPlanet(planetLabel.Planet, mode);
		this.ConstructiblePanel.RefreshNow();
		Rect globalPosition = planetLabel.BottomGroup.GetGlobalPosition();
		this.ConstructiblePanel.AgeTransform.X = globalPosition.x;
		// Puts the panel's bottom edge on the top of the bottom group. For example, a group at y
		// 400 and a panel height of 150 give Y 250.
		this.ConstructiblePanel.AgeTransform.Y = globalPosition.y - this.ConstructiblePanel.AgeTransform.Height;
		this.ConstructiblePanel.Show();
	}

	private void HideConstructiblePanel(bool instant = false)
	{
		this.ConstructiblePanel.Hide(instant);
	}
	#endregion ConstructiblePanel methods.

	#region PlanetLabel_SystemManagement specific methods.

	/// <summary>
	/// Acts as a toggle: a second click for the same planet in Improvements mode closes the panel,
	/// and any other planet or mode reopens it in Improvements mode. The anomalies and terraform
	/// handlers below follow the same rule for their own modes.
	/// </summary>
	private void OnClickBuildButton(PlanetLabel_SystemManagement planetLabel)
	{
		if (this.ConstructiblePanel.Shown && this.ConstructiblePanel.Planet == planetLabel.Planet && this.ConstructiblePanel.Mode == PlanetConstructiblePanel.ConstructionMode.Improvements)
		{
			this.ConstructiblePanel.Hide();
		}
		else
		{
			this.ShowConstructiblePanel(planetLabel, PlanetConstructiblePanel.ConstructionMode.Improvements);
		}
	}

	/// <summary>
	/// Posts no order; it only plays the construction acknowledgement on the button, using the
	/// small icon of the colonization constructible. A missing button or missing constructible does
	/// nothing.
	/// </summary>
	private void OnClickColonizeButton(PlanetLabel_SystemManagement planetLabel)
	{
		if (!(planetLabel.ColonizeButton != null))
		{
			return;
		}
		if (planetLabel.ColonizationConstructible != null)
		{
			Gui.GuiService.GetWindow<StarSystemScreen>(true).AcknowledgeConstruction(planetLabel.ColonizeButton.AgeTransform, Gui.GetTexture(planetLabel.ColonizationConstructible.Name, Gui.ImageSize.Small, null));
		}
	}

	private void OnClickAnomaliesButton(PlanetLabel_SystemManagement planetLabel)
	{
		if (this.ConstructiblePanel.Shown && this.ConstructiblePanel.Planet == planetLabel.Planet && this.ConstructiblePanel.Mode == PlanetConstructiblePanel.ConstructionMode.Anomalies)
		{
			this.ConstructiblePanel.Hide();
		}
		else
		{
			this.ShowConstructiblePanel(planetLabel, PlanetConstructiblePanel.ConstructionMode.Anomalies);
		}
	}

	private void OnClickTerraformButton(PlanetLabel_SystemManagement planetLabel)
	{
		if (this.ConstructiblePanel.Shown && this.ConstructiblePanel.Planet == planetLabel.Planet && this.ConstructiblePanel.Mode == PlanetConstructiblePanel.ConstructionMode.Terraformation)
		{
			this.ConstructiblePanel.Hide();
		}
		else
		{
			this.ShowConstructiblePanel(planetLabel, PlanetConstructiblePanel.ConstructionMode.Terraformation);
		}
	}

	/// <summary>
	/// Needs the player's colonized system at this window's node and an expedition definition whose
	/// prerequisites the empire meets. When either is missing, it logs an error and returns without
	/// posting.
	/// </summary>
	private void OnExploreCuriosity(PlanetCuriosityItem planetCuriosityItem)
	{
		Curiosity curiosity = planetCuriosityItem.GuiCuriosity.Curiosity;
		Empire empire = Gui.PlayerEmpire;
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		Gui.AssertNotNull(service);
		ColonizedStarSystem colonizedStarSystem = service.GetValue(Gui.PlayerEmpire, this.StarSystemNode.NodePosition);

		if (colonizedStarSystem == null)
		{
			Gui.LogError("The empire has no ColonizedStarSystem on the planet's node.");
			return;
		}

		PlanetCuriosityExpeditionDefinition devastationExpeditionDefinition = curiosity.GetBestPlanetCuriosityExpeditionDefinition(empire);

		if (devastationExpeditionDefinition == null)
		{
			Gui.LogError("There is no PlanetCuriosityExpeditionDefinition that meets the prerequisites for {0}", new object[]
				{
				empire
				});
			return;
		}

		PlayerController activePlayerController = Gui.GetActivePlayerController();
		Order order = new OrderQueuePlanetCuriosityExpedition(empire.Index, colonizedStarSystem, curiosity, devastationExpeditionDefinition);
		// With Alt held, the order is posted with a ticket callback, and OnHeadConstructionQueued
		// then moves the new construction to the front of the queue.
		if (Input.IsAltKeyDown())
		{
			Ticket ticket;
			activePlayerController.PostOrder(order, out ticket, OnHeadConstructionQueued);
		}
		else
		{
			activePlayerController.PostOrder(order);
		}

		Gui.GuiService.GetWindow<StarSystemScreen>(true).AcknowledgeConstruction(planetCuriosityItem.AgeTransform, Gui.GetTexture(devastationExpeditionDefinition.Name, Gui.ImageSize.Small, null));
	}

	/// <summary>
	/// Runs only when the queue order was processed. It looks up the colonized system again, takes
	/// the construction GUID from the processed order, and posts a move of that construction to
	/// index 0.
	/// </summary>
	private void OnHeadConstructionQueued(object sender, TicketRaisedEventArgs args)
	{
		if (args.Result == PostOrderResponse.Processed)
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
			Gui.AssertNotNull(service);
			ColonizedStarSystem colonizedStarSystem = service.GetValue(Gui.PlayerEmpire, this.StarSystemNode.NodePosition);
			OrderQueuePlanetCuriosityExpedition orderQueuePlanetCuriosityExpedition = args.Order as OrderQueuePlanetCuriosityExpedition;
			OrderMoveConstruction order = new OrderMoveConstruction(activePlayerController.Empire.Index, colonizedStarSystem.GUID, orderQueuePlanetCuriosityExpedition.ConstructionGameEntityGUID, 0);
			activePlayerController.PostOrder(order);
		}
	}
	#endregion PlanetLabel_SystemManagement specific methods.

	#region Overall PlanetLabelsWindow_SystemManagement events.
	public static bool IgnoreRefreshVisibility;

	private void OnCloseConstructiblePanel()
	{
		this.HideConstructiblePanel(false);
	}

	/// <summary>
	/// A click on the background closes the panel using the default Hide.
	/// </summary>
	private void OnBackgroundClickedCb(GameObject obj = null)
	{
		this.ConstructiblePanel.Hide();
	}

	/// <summary>
	/// When the high-definition scale is applied, all labels are hidden instantly and one label is
	/// shown again for each planet of the current node. If there is no node, all labels stay
	/// hidden.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		this.HideAllLabels(true);
		if (this.StarSystemNode != null)
		{
			for (int i = 0; i < this.StarSystemNode.Planets.Count; i++)
			{
				this.ShowLabel(this.StarSystemNode.Planets[i]);
			}
		}
	}
	#endregion

	#region Variables.

	/// <summary>
	/// One panel serves every label, so only one planet's construction options can be open at a
	/// time.
	/// </summary>
	public PlanetConstructiblePanel ConstructiblePanel;

	/// <summary>
	/// Turned on by StartDrag and off by OnDragDropCancelled and OnBeginShow.
	/// </summary>
	public AgeTransform MouseCatchingBackground;

	/// <summary>
	/// Set in Load and cleared in Unload; StartDrag reads the dragged item templates from it.
	/// </summary>
	private DragDropWindow dragDropWindow;
	#endregion
}
