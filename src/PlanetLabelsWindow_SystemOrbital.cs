/*
 * Planet labels window for the orbital view of a star system. On show it builds the star's tooltip
 * and finds the system's galaxy object; each frame it centres the tooltip on the star's screen
 * position and keeps the constructible panel above the label that opened it. Label callbacks turn
 * player actions into orders, mostly entity actions run by the fleet that the base class maps to
 * each fleet action definition. Cancellations first ask for confirmation and keep the target
 * planet in selectedPlanet until the answer arrives. When the player's empire colonizes this
 * system, the window switches the galaxy view to system management and hides itself.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Holds a single constructible panel and remembers, in labelLinkedToConstructiblePanel, which
/// label it is attached to.
/// </summary>
public class PlanetLabelsWindow_SystemOrbital : PlanetLabelsWindow
{
	#region GuiWindow methods.

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.HideConstructiblePanel(instant);

		// Do not request cache another intances, only get it if it exists.
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		ColonizedStarSystem colonizedStarSystem = null;
		// TryGetValue leaves the colony null for a system the player has not colonized, and that
		// null is passed on to GuiStarSystem.
		service.TryGetValue(Gui.PlayerEmpire, this.StarSystemNode.NodePosition, out colonizedStarSystem);
		GuiStarSystem guiStarSystem = GuiStarSystem.Instantiate(this.StarSystemNode, colonizedStarSystem, false);
		this.StarTooltip.Class = guiStarSystem.TooltipClass;
		this.StarTooltip.Content = guiStarSystem.TooltipContent;
		this.StarTooltip.Target = guiStarSystem;
		this.StarTooltip.Context = guiStarSystem;

		GameObject galaxyEntity;
		IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
		Gui.Assert(!(galaxyEntityFactoryService == null));

		// When the galaxy entity is missing, the method logs and returns with galaxyStarSystem
		// unset, so SpecificUpdate skips all per-frame positioning.
		if (!galaxyEntityFactoryService.TryGetValue(this.StarSystemNode.GUID, out galaxyEntity))
		{
			Gui.LogError("GalaxyEntity(StarSystem) #{0} Not Found.", new object[]
                {
                    this.StarSystemNode.GUID
                });
			return;
		}

		this.galaxyStarSystem = galaxyEntity.GetComponent<GalaxyStarSystem>();
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		this.HideConstructiblePanel(instant);
	}

	/// <summary>
	/// Once hiding finishes, drops the star reference, which stops per-frame positioning, and
	/// releases the tooltip data.
	/// </summary>
	protected override void OnEndHide()
	{
		base.OnEndHide();
		this.galaxyStarSystem = null;
		this.StarTooltip.ReleaseData();
	}
	#endregion

	#region OrbitalLayerLabelsWindow methods.

	/// <summary>
	/// Registers this window's GameObject as the panel's client after the base load.
	/// </summary>
	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.ConstructiblePanel.Client = this.gameObject;
	}

	/// <summary>
	/// After the base refresh, marks every label dirty so its expedition state redraws.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		this.RefreshPlanetExpeditions();
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		if (this.galaxyStarSystem != null)
		{
			// Projects the star's world position to GUI space every frame so the tooltip follows
			// the star as the camera moves.
			Vector2 vector = this.cameraService.Target.Camera.WorldToGuiPoint(this.galaxyStarSystem.transform.position);
			this.StarTooltip.AgeTransform.CenterX = vector.x;
			this.StarTooltip.AgeTransform.CenterY = vector.y;

			// The panel is re-pinned above its label each frame: a buttons table at y 300 and a
			// panel height of 120 give Y 180. This sits inside the star check, so the panel is not
			// moved when no star was found.
			if (this.labelLinkedToConstructiblePanel != null)
			{
				Rect globalPosition = this.labelLinkedToConstructiblePanel.SecondaryButtonsTable.GetGlobalPosition();
				this.ConstructiblePanel.AgeTransform.X = globalPosition.x;
				this.ConstructiblePanel.AgeTransform.Y = globalPosition.y - this.ConstructiblePanel.AgeTransform.Height;
			}


		}
	}

	/// <summary>
	/// Acts only if the active player's empire now has a colony at this node. It then requests the
	/// system management level for this star and hides this window; a missing galaxy entity makes
	/// it return and leave the window open.
	/// </summary>
	protected override void StarSystemNodeOnColonizationChanged(object sender)
	{
		base.StarSystemNodeOnColonizationChanged(sender);
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		Gui.AssertNotNull(service);
		ColonizedStarSystem colonizedStarSystem;

		if (service.TryGetValue(Gui.GetActivePlayerController().Empire as Empire, this.StarSystemNode.NodePosition, out colonizedStarSystem))
		{
			IViewService viewService = Services.GetService<IViewService>();
			GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
			Gui.AssertNotNull(galaxyView);
			Gui.AssertNotNull(viewService);
			Gui.AssertNotNull(viewService.CurrentView);
			IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
			Gui.AssertNotNull(galaxyEntityFactoryService);
			GameObject gameObject = null;
			if (!galaxyEntityFactoryService.TryGetValue(this.StarSystemNode.GUID, out gameObject))
			{
				return;
			}

			GalaxyStarSystem galaxyStarSystemComponent = gameObject.GetComponent<GalaxyStarSystem>();
			Gui.AssertNotNull(galaxyStarSystemComponent);
			galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_SystemManagement), galaxyStarSystemComponent);
			Gui.GuiService.HideWindow(this);
		}
	}

	protected override void OnPlayerEmpireChanged(Empire empire)
	{
		base.OnPlayerEmpireChanged(empire);
		// The panel may target a planet tied to the old empire's fleets, so it is hidden
		// instantly.
		this.HideConstructiblePanel(true);
	}

	/// <summary>
	/// Asserts that every label is a PlanetLabel_SystemOrbital.
	/// </summary>
	private void RefreshPlanetExpeditions()
	{
		for (int i = 0; i < this.planetLabels.Count; i++)
		{
			PlanetLabel_SystemOrbital planetLabelStarSystemOrbit = this.planetLabels[i] as PlanetLabel_SystemOrbital;
			Gui.AssertNotNull(planetLabelStarSystemOrbit);
			planetLabelStarSystemOrbit.Dirty = true;
		}
	}

	/// <summary>
	/// In Terraformation and Anomalies modes the mapped fleet must exist and belong to the player
	/// empire, otherwise the method returns with the panel already hidden. Other modes skip this
	/// check.
	/// </summary>
	private void ShowConstructiblePanel(PlanetLabel_SystemOrbital planetLabel, PlanetConstructiblePanel.ConstructionMode mode)
	{
		if (this.ConstructiblePanel.Visible)
		{
			this.HideConstructiblePanel(true);
		}
		if (mode == PlanetConstructiblePanel.ConstructionMode.Terraformation)
		{
			InitiateTerraformationEmpireActionFleetActionDefinition terraformationDefinition = GetFleetActionDefinition<InitiateTerraformationEmpireActionFleetActionDefinition>();
			Fleet terraformationFleet = fleetByActionDefinitionDictionary[terraformationDefinition];
			if (terraformationFleet == null || terraformationFleet.Empire != Gui.PlayerEmpire)
			{
				return;
			}
		}
		else if (mode == PlanetConstructiblePanel.ConstructionMode.Anomalies)
		{
			InitiateAnomalyReductionEmpireActionFleetActionDefinition anomalyReductionDefinition = GetFleetActionDefinition<InitiateAnomalyReductionEmpireActionFleetActionDefinition>();
			Fleet anomalyReductionFleet = fleetByActionDefinitionDictionary[anomalyReductionDefinition];
			if (anomalyReductionFleet == null || anomalyReductionFleet.Empire != Gui.PlayerEmpire)
			{
				return;
			}
		}
		
		// Binds with this window and places the panel above the label's secondary buttons table.
		// The label is recorded before Show so SpecificUpdate keeps the panel attached from the
		// first frame.
		this.ConstructiblePanel.AgeTransform.Width = planetLabel.SecondaryButtonsTable.Width;
		this.ConstructiblePanel.BindPlanet(this, planetLabel.Planet, mode);
		this.ConstructiblePanel.RefreshNow();
		Rect globalPosition = planetLabel.SecondaryButtonsTable.GetGlobalPosition();
		this.ConstructiblePanel.AgeTransform.X = globalPosition.x;
		this.ConstructiblePanel.AgeTransform.Y = globalPosition.y - this.ConstructiblePanel.AgeTransform.Height;
		this.labelLinkedToConstructiblePanel = planetLabel;
		this.ConstructiblePanel.Show();
	}

	private void HideConstructiblePanel(bool instant = false)
	{
		// Clears the link before hiding, so SpecificUpdate stops moving the panel.
		this.labelLinkedToConstructiblePanel = null;
		this.ConstructiblePanel.Hide(instant);
	}
	#endregion OrbitalLayerLabelsWindow methods.

	#region PlanetLabel_SystemOrbital events and delegates.

	/// <summary>
	/// Tries colonization in priority order: roots colonization when the planet allows it, then the
	/// super colonizer fleet when its empire has one, then the ordinary colonize fleet. A null
	/// context or a failed CanBeExecuted posts nothing, and the super colonizer branch never falls
	/// back to the ordinary fleet.
	/// </summary>
	private void OnColonizePlanet(Planet planet)
	{
		ColonizeFleetActionDefinition colonizeDefinition = GetFleetActionDefinition<ColonizeFleetActionDefinition>();
		Fleet colonizeFleet = fleetByActionDefinitionDictionary[colonizeDefinition];
		SuperColonizeFleetActionDefinition superColonizeDefinition = GetFleetActionDefinition<SuperColonizeFleetActionDefinition>();
		Fleet superColonizeFleet = fleetByActionDefinitionDictionary[superColonizeDefinition];
		if (planet.CanBeRootColonized(Gui.PlayerEmpire))
		{
			OrderColonizeWithRoots rootsColonizeOrder = new OrderColonizeWithRoots(Gui.PlayerEmpire.Index, planet.GUID);
			Gui.GetActivePlayerController().PostOrder(rootsColonizeOrder);
		}
		else if (superColonizeFleet != null && superColonizeFleet.Empire.HasSuperColonizer)
		{
			EntityActionContext superColonizeContext = superColonizeDefinition.BuildEntityActionContext(superColonizeFleet, planet);
			if (superColonizeContext == null)
				return;

			if (superColonizeDefinition.CanBeExecuted(superColonizeFleet, superColonizeContext))
			{
				Order superColonizeOrder = new OrderEntityAction(superColonizeFleet.Empire.Index, superColonizeDefinition, superColonizeFleet, superColonizeContext);
				Gui.GetActivePlayerController().PostOrder(superColonizeOrder);
			}
		}
		else
		{
			if (colonizeFleet == null)
			{
				return;
			}
			EntityActionContext colonizeContext = colonizeDefinition.BuildEntityActionContext(colonizeFleet, planet);
			if (colonizeContext == null)
			{
				return;
			}
			if (colonizeDefinition.CanBeExecuted(colonizeFleet, colonizeContext))
			{
				Order colonizeOrder = new OrderEntityAction(colonizeFleet.Empire.Index, colonizeDefinition, colonizeFleet, colonizeContext);
				Gui.GetActivePlayerController().PostOrder(colonizeOrder);
			}
		}
	}


	private void OnBuyOutpost(Planet planet)
	{
		// Posts dust colonization with no local check.
		Order order = new OrderColonizeWithDust(Gui.PlayerEmpire.Index, planet.GUID);
		Gui.GetActivePlayerController().PostOrder(order);
	}


	/// <summary>
	/// Requires a mapped fleet for the destroy action. It builds the context from the planet alone
	/// and posts with the shared ticket callback.
	/// </summary>
	private void OnDestroyPlanet(Planet planet)
	{
		DestroyPlanetFleetActionDefinition fleetActionDefinition = GetFleetActionDefinition<DestroyPlanetFleetActionDefinition>();
		Fleet fleet = this.fleetByActionDefinitionDictionary[fleetActionDefinition];

		Gui.AssertNotNull(fleet);

		EntityActionContext entityActionContext = fleetActionDefinition.BuildEntityActionContext(fleet, new object[] { planet });
		Game.AssertNotNull(entityActionContext);

		Order order = new OrderEntityAction(fleet.Empire.Index, fleetActionDefinition, fleet, entityActionContext);
		Ticket ticket;
		Gui.GetActivePlayerController().PostOrder(order, out ticket, OrderEntityAction_TicketRaised);
	}

	/// <summary>
	/// Follows the same pattern as OnDestroyPlanet, using the mining probe action definition.
	/// </summary>
	private void OnLaunchMiningProbe(Planet planet)
	{
		LaunchMiningProbeFleetActionDefinition fleetActionDefinition = GetFleetActionDefinition<LaunchMiningProbeFleetActionDefinition>();
		Fleet fleet = this.fleetByActionDefinitionDictionary[fleetActionDefinition];

		Gui.AssertNotNull(fleet);

		EntityActionContext entityActionContext = fleetActionDefinition.BuildEntityActionContext(fleet, new object[] { planet });
		Game.AssertNotNull(entityActionContext);

		Order order = new OrderEntityAction(fleet.Empire.Index, fleetActionDefinition, fleet, entityActionContext);
		Ticket ticket;
		Gui.GetActivePlayerController().PostOrder(order, out ticket, OrderEntityAction_TicketRaised);
	}

	/// <summary>
	/// Acts as a toggle for the terraformation panel, with the same rule as OnReduceAnomaly.
	/// </summary>
	private void OnTerraformPlanet(PlanetLabel_SystemOrbital planetLabel)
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
	/// Finds the fleet through GetFleetForActionDefinition rather than the dictionary, and takes an
	/// already available context instead of building one. Both the context and its executability
	/// are asserted before posting.
	/// </summary>
	private void OnRestorePlanet(Planet planet)
	{
		InitiateTerraformationEmpireActionFleetActionDefinition restorationDefinition = GetFleetActionDefinition<InitiateRestorationEmpireActionFleetActionDefinition>();
		Fleet targetFleet = GetFleetForActionDefinition(restorationDefinition);
		EntityActionContext universalRestorationContext = restorationDefinition.GetAvailableContext(targetFleet, planet);
		Gui.AssertNotNull(universalRestorationContext);
		Gui.Assert(restorationDefinition.CanBeExecuted(targetFleet, universalRestorationContext), "InitiateTerraformationEmpireActionFleetActionDefinition context is invalid.");
		Order universalRestorationOrder = new OrderEntityAction(targetFleet.Empire.Index, restorationDefinition, targetFleet, universalRestorationContext);
		Ticket universalTerraTicket;
		Gui.GetActivePlayerController().PostOrder(universalRestorationOrder, out universalTerraTicket, OrderEntityAction_TicketRaised);
	}

	/// <summary>
	/// The planet must already be terraforming. It is stored in selectedPlanet so the confirmation
	/// callback knows its target.
	/// </summary>
	private void OnCancelRestorePlanet(Planet planet)
	{
		Gui.AssertNotNull(planet.TerraformationInProgress);
		this.selectedPlanet = planet;
		Gui.GuiService.ShowMessage(Gui.Localize("%PlanetCancelRestoreConfirmation"), MessageBoxType.IMPORTANT, this.OnConfirmCancelTerraform, "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
	}

	private void OnReduceAnomaly(PlanetLabel_SystemOrbital planetLabel)
	{
		if (ConstructiblePanel.Shown && this.ConstructiblePanel.Planet == planetLabel.Planet && this.ConstructiblePanel.Mode == PlanetConstructiblePanel.ConstructionMode.Anomalies)
		{
			this.ConstructiblePanel.Hide();
		}
		else
		{
			this.ShowConstructiblePanel(planetLabel, PlanetConstructiblePanel.ConstructionMode.Anomalies);
		}
	}

	private void OnCancelReduceAnomaly(Planet planet)
	{
		Gui.AssertNotNull(planet.AnomalyReductionInProgress);
		this.selectedPlanet = planet;
		// The prompt includes the localized title of the running reduction's definition.
		Gui.GuiService.ShowMessage(Gui.Localize("%PlanetCancelReduceAnomalyConfirmation", new object[] { Gui.GetLocalizedTitle(this.selectedPlanet.AnomalyReductionInProgress.AnomalyReductionDefinition.Name) }), MessageBoxType.IMPORTANT, this.OnConfirmCancelReduceAnomaly, "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
	}

	/// <summary>
	/// On Ok, cancels the running reduction using its owning empire's index and its id, then clears
	/// selectedPlanet. Any other answer leaves selectedPlanet set.
	/// </summary>
	private void OnConfirmCancelReduceAnomaly(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			Order order = new OrderCancelEntityAction(this.selectedPlanet.AnomalyReductionInProgress.Empire.Index, this.selectedPlanet.AnomalyReductionInProgress.Id, false);
			Ticket ticket;
			Gui.GetActivePlayerController().PostOrder(order, out ticket, OrderEntityAction_TicketRaised);
			this.selectedPlanet = null;
		}
	}

	private void OnCloseConstructiblePanel()
	{
		this.HideConstructiblePanel(false);
		// Marks the window dirty so the labels redraw after the panel closes.
		this.Dirty = true;
	}

	private void OnExploreCuriosity(PlanetCuriosityItem planetCuriosityItem)
	{
		Curiosity curiosity = planetCuriosityItem.GuiCuriosity.Curiosity;
		Gui.AssertNotNull(curiosity);
		ExpeditionFleetActionDefinition fleetActionDefinition = GetFleetActionDefinition<ExpeditionFleetActionDefinition>();
		Fleet fleet = fleetByActionDefinitionDictionary[fleetActionDefinition];
		// The expedition fleet must exist and must not be destroyed; the context is built from the
		// curiosity.
		Gui.Assert(fleet != null && !fleet.IsDestroyed, "Invalid fleet");
		EntityActionContext entityActionContext = fleetActionDefinition.BuildEntityActionContext(fleet, new object[]
        {
            curiosity
        });
		Gui.AssertNotNull(entityActionContext);
		Order order = new OrderEntityAction(fleet.Empire.Index, fleetActionDefinition, fleet, entityActionContext);
		Ticket ticket;
		Gui.GetActivePlayerController().PostOrder(order, out ticket, OrderEntityAction_TicketRaised);
	}

	/// <summary>
	/// Binds the diplomacy modal to the colony owner, cast to MinorEmpire, and to the node of the
	/// colony's planet before showing it.
	/// </summary>
	private void OnMinorFaction(ColonizedPlanet colonizedPlanet)
	{
		MinorFactionDiplomacyModalWindow minorFactionDiplomacyModalWindow = Gui.GuiService.GetWindow<MinorFactionDiplomacyModalWindow>(true);
		minorFactionDiplomacyModalWindow.Bind(colonizedPlanet.Empire as MinorEmpire, colonizedPlanet.Planet.GetNode());
		Gui.GuiService.ShowWindow(minorFactionDiplomacyModalWindow);
	}
	#endregion PlanetLabelStarSystemOrbit events.

	#region Variables

	public AgeTooltip StarTooltip;
	public PlanetConstructiblePanel ConstructiblePanel;
	/// <summary>
	/// Set only by ShowConstructiblePanel and cleared by HideConstructiblePanel. While it is set,
	/// SpecificUpdate moves the panel every frame.
	/// </summary>
	private PlanetLabel_SystemOrbital labelLinkedToConstructiblePanel;
	/// <summary>
	/// Found on show and cleared when hiding ends. While it is null, no per-frame positioning
	/// happens.
	/// </summary>
	private GalaxyStarSystem galaxyStarSystem;
	#endregion
}
