/*
 * Turns the galaxy cursor into a debug tool whose clicks post game orders: left-click spawns a
 * fleet, middle-click changes a system's influence, and right-click colonizes, captures, roots or
 * hacks depending on the hovered target and held modifiers. LateUpdate handles input outside
 * clicks: a middle-button reveal around the mouse, and a distance readout while LeftShift is held.
 * Most orders go to the empire picked by a held numpad key through GetTargetEmpire. Each posted
 * order first pushes a label onto lastOrderMessages, and OnOrderProcessed pops one label per
 * callback to report success or failure in chat, so labels and callbacks must stay paired in
 * posting order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;

public class GodGalaxyCursor : GalaxyCursor {

	/// <summary>
	/// When non-null and non-empty, left-click fleets use these designs for
	/// SelectedEmpireForFleetCreation instead of the registry defaults and the numpad-selected
	/// empire.
	/// </summary>
	public static ShipDesign[] ShipDesignsToCreate = null;

	/// <summary>
	/// Empire index used only together with a non-empty ShipDesignsToCreate; the numpad selection
	/// does not apply to that path.
	/// </summary>
	public static int SelectedEmpireForFleetCreation = 0;

	/// <summary>
	/// Design name to ship count, built lazily from the registry on the first default fleet spawn
	/// and then kept for the rest of the process, so later registry changes are not picked up.
	/// </summary>
	private static Dictionary<StaticString, int> defaultShipDesignsToCreate;
	
	private static readonly StaticString DistanceLocalizationKey = "%FailureDebugDistanceDescription";

	private static readonly StaticString DisplacementEntityActionReference = "DisplacementSystemAction";

	/// <summary>
	/// True only when the build's accessibility level is BetaProgram or lower, or modding tools are
	/// enabled, and the current cursor is this type.
	/// </summary>
	public static bool IsGuiInGodMode()
	{
		return (Cyrotor.Unity.Framework.Application.Version.Accessibility <= AccessibilityLevel.BetaProgram ||
									Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools) && Gui.GetCursor() is GodGalaxyCursor;
	}

	/// <summary>
	/// Anchor captured on the frame LeftShift goes down; distances shown while Shift is held are
	/// measured from here.
	/// </summary>
	private GalaxyPosition measuringStartPosition;

	/// <summary>
	/// Per-instance flag, so the hint messages are sent on the first activation of each cursor
	/// instance only.
	/// </summary>
	private bool hintsSent;

	/// <summary>
	/// Labels of posted orders awaiting their callbacks, consumed first in, first out by
	/// OnOrderProcessed.
	/// </summary>
	private Queue<string> lastOrderMessages = new Queue<string>();
	
	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		if (activate)
		{
			Gui.GuiService.SendMessageToChat("God cursor enabled on " + Gui.PlayerEmpire.LocalizedName, ChatMessageOption.TypeSystem | ChatMessageOption.ScopeNetwork);
			// The enable notice goes to the network scope, while the hint list stays local and is
			// sent only once.
			if (!hintsSent)
			{
				hintsSent = true;
				Gui.GuiService.SendMessageToChat("God cursor available cheats:" , ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);
				Gui.GuiService.SendMessageToChat("#E3BDAC#[GALAXY VIEW]#80A0A0#\nHold a number on the NUMPAD to act for another empire\nL-click on a system to spawn a fleet\nR-click on a system to colonize or capture it#608080#\n- May create an Outpost, or turn an Outpost into a Colony\n- As the Vodyani, creates an Ark and attaches it\n- As the Unfallen, roots the system before colonizing it\n- Hold a number on the NUMKEY to spawn for another empire\n- Hold CTRL as Umbral Choir to create a Haunt\n- Hold SHIFT to create a Backdoor\n- Hold ALT to spawn Traitors on an enemy system#80A0A0#\nR-click on a special node to spawn a Beacon as the Umbral Choir\nM-click to reveal an area\nM-click on a colonized system to increase its influence", ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);
				Gui.GuiService.SendMessageToChat("#E3BDAC#[FLEET PANEL]#80A0A0#\nL-click on a fleet's Movement points to refill them#608080#\n- Hold CTRL to empty, SHIFT to greatly increase#80A0A0#\nL-click on a fleet's Action points to refill them#608080#\n- Hold CTRL to empty them#80A0A0#\nL-click on a fleet's Health to heal the fleet#608080#\n- Hold CTRL to damage it#80A0A0#\nM-click on the fleet's line to give it experience", ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);
				Gui.GuiService.SendMessageToChat("#E3BDAC#[RESOURCES]#80A0A0#\nL-click on any resource (Dust, Strategic, Manpower, Essence...) to gain some.#608080#\n- Double-click to gain more\n- Hold CTRL to lose some", ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);
				Gui.GuiService.SendMessageToChat("#E3BDAC#[HEROES]#80A0A0#\nL-click in an empty space in the Heroes scrollview to recruit a random hero\nL-click on a hero's Health, Experience, Assignment cooldown to gain some/reset it\nL-click on the Academy level to increase it\nL-click on the Hero unlock odds to increase them\nL-click on a Hero skill and confirm with the God cursor enabled to unlock free skills", ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);
				Gui.GuiService.SendMessageToChat("#E3BDAC#[TECHNOLOGIES]#80A0A0#\nL-click on a Technology to unlock it\nL-click on a locked Technology tree stage to unlock it", ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);
				Gui.GuiService.SendMessageToChat("#E3BDAC#[HACKING]#80A0A0#\nL-click on the Processing Power gauge to increase max PP#608080#\n- Hold CTRL to decrease max PP#80A0A0#\nL-click on a Hacking Operation to make it move forward one turn#608080#\n- Hold CTRL to advance the traces against this operation", ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);
				Gui.GuiService.SendMessageToChat("#E3BDAC#[LAWS]#80A0A0#\nL-click on \"Pass Laws\" to unlock more laws\nL-click on a party's political experience to increase it", ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);
				Gui.GuiService.SendMessageToChat("#E3BDAC#[SYSTEM MANAGEMENT]#80A0A0#\nL-click on a planet colonization button to unlock/colonize it\nL-click on the Emigration icon (if present) to force it\nL-click on Manpower and Ownership to gain some\nL-click on Upkeep to decrease/increase it\nL-click on the Happiness to gain some#608080#\n- Hold CTRL to lose some", ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);
				Gui.GuiService.SendMessageToChat("#E3BDAC#[MISCELLANEOUS]#80A0A0#\nL-click on the Marketplace tab, Trade companies panel or Recipe panel to unlock them\nL-click on a Diplomatic relation gauge/3D sector to gain pressure or War pressure\nL-click on a Minor relation gauge to improve it\nL-click on the Pirate power level to increase it\nL-click on Singularities to gain some\nL-click on the Essence, Keii and Bandwidth gauges to gain some#608080#\n- Hold CTRL to lose some", ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);
			}
		}
		else
		{
			// Clears any distance readout left by LateUpdate so it does not outlive the cursor.
			Gui.GuiService.ClearFailureInfos();
		}

		base.OnCursorActivate(activate, parameters);
	}

	/// <summary>
	/// Reports every target as not selectable.
	/// </summary>
	public override bool ValidateSelection(CursorTarget cursorTarget)
	{
		return false;
	}

	public override void LateUpdate()
	{
		base.LateUpdate();

		// Middle-click reveals a radius of 5 around the mouse's point on the world plane for the
		// active player's empire; Shift is forwarded to the order.
		if (UnityEngine.Input.GetMouseButtonDown((int)MouseButton.Middle))
		{
			IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
			View.AssertNotNull(empire);

			ICameraService activeCameraService = Services.GetService<ICameraService>();
			View.AssertNotNull(activeCameraService);

			GalaxyViewCameraController galaxyViewCameraController = activeCameraService.CameraController as GalaxyViewCameraController;
			View.AssertNotNull(galaxyViewCameraController);

			Vector3 mousePositionOnWorldPlane = galaxyViewCameraController.InterpolateMousePositionOnWorldPlane(UnityEngine.Input.mousePosition);
			GalaxyPosition localTargetPosition = new GalaxyPosition(mousePositionOnWorldPlane);

			OrderRevealAround order = new OrderRevealAround(empire.Index, localTargetPosition, 5.0f, Input.IsShiftKeyDown());
			Gui.GetActivePlayerController().PostOrder(order);
		}

		// This block runs before the GetKey block below, so on the press frame the anchor is
		// already set and the first readout is 0.
		if (UnityEngine.Input.GetKeyDown(KeyCode.LeftShift))
		{
			ICameraService anchorCameraService = Services.GetService<ICameraService>();
			View.AssertNotNull(anchorCameraService);

			GalaxyViewCameraController anchorCameraController = anchorCameraService.CameraController as GalaxyViewCameraController;
			View.AssertNotNull(anchorCameraController);

			Vector3 anchorMousePosition = anchorCameraController.InterpolateMousePositionOnWorldPlane(UnityEngine.Input.mousePosition);
			measuringStartPosition = new GalaxyPosition(anchorMousePosition);
		}

		// Recomputed every frame Shift is held, e.g. a distance of 7.2 formats as "07.2" because
		// of the "00.0" pattern.
		if (UnityEngine.Input.GetKey(KeyCode.LeftShift))
		{
			ICameraService measureCameraService = Services.GetService<ICameraService>();
			View.AssertNotNull(measureCameraService);

			GalaxyViewCameraController measureCameraController = measureCameraService.CameraController as GalaxyViewCameraController;
			View.AssertNotNull(measureCameraController);

			Vector3 measureMousePosition = measureCameraController.InterpolateMousePositionOnWorldPlane(UnityEngine.Input.mousePosition);
			GalaxyPosition localTargetPosition = new GalaxyPosition(measureMousePosition);

			float distance = GalaxyPosition.Distance(measuringStartPosition, localTargetPosition);
			string message = string.Format("Distance: {0}", distance.ToString("00.0"));
			Gui.GuiService.SetFailureInfos(message, null);
		}

		// Removing the readout on release keeps it from persisting once measuring stops.
		if (UnityEngine.Input.GetKeyUp(KeyCode.LeftShift))
		{
			Gui.GuiService.ClearFailureInfos();
		}
	}

	protected override void OnCursorClick(MouseButton mouseButton, CursorTarget[] cursorTargets)
	{
		// Modifier states are sampled once at click time and decide which action the right-click
		// branch takes.
		bool isControlDown = Input.IsControlKeyDown();
		bool isShiftDown = Input.IsShiftKeyDown();
		bool isAltDown = Input.IsAltKeyDown();

		if (mouseButton == MouseButton.Left)
		{
			// Left-click only acts on a hovered galaxy node; the fleet goes to that node's
			// position.
			GalaxyNode galaxyNode = GetFirstHoveredGalaxyNode(cursorTargets);
			if (galaxyNode != null)
            {
				CreateGarrisonOnNode(galaxyNode.Node.NodePosition);
			}
			return;
		}

		if (mouseButton == MouseButton.Middle)
		{
			// Middle-click only affects a non-Lost system of the local player's empire, not the
			// numpad target.
			ColonizedStarSystem starSystem = GetStarSystem(cursorTargets);
			if (starSystem != null)
			{
				AddInfluenceOnSystem(starSystem);
			}
			return;
		}

		if (mouseButton == MouseButton.Right)
		{
			// Right-click acts for the numpad-selected empire, or the player's empire when no
			// valid key is held.
			Empire targetEmpire = GetTargetEmpire();
			Gui.AssertNotNull(targetEmpire);

			GalaxyNode galaxyNode = GetFirstHoveredGalaxyNode(cursorTargets);
			// Roots only apply on nodes that have roots and for empires able to root systems.
			if (galaxyNode != null && galaxyNode.Node.Roots != null && targetEmpire.CanRootSystems)
			{
				// Ctrl unbinds roots when the rooting value is above zero and then falls through
				// to the later checks; otherwise a differently owned root is captured and the
				// click ends there.
				if (isControlDown)
				{
					if (galaxyNode.Node.Roots.RootingValue > 0)
						UnbindRootsOnNode(galaxyNode.Node.NodePosition);
				}
				else if (galaxyNode.Node.Roots.Owner != targetEmpire)
                {
                    CaptureRootsOnNode(galaxyNode.Node.NodePosition, targetEmpire);
                    return;
				}
			}

			GalaxySpecialNodeCursorTarget galaxySpecialNode = GetFirstHoveredCursorTarget<GalaxySpecialNodeCursorTarget>(cursorTargets);
			// Only planetless special nodes qualify; planting a beacon comes first, and once the
			// empire owns one there a second click displaces its home system onto the node.
			if (galaxySpecialNode != null && galaxySpecialNode.GalaxySpecialNode.SpecialNode.Planets.Count == 0)
			{
				SpecialNode specialNode = galaxySpecialNode.GalaxySpecialNode.SpecialNode;
				bool ownsBeaconOnNode = false;
				for (int k = 0; k < specialNode.HackingBeacons.Count; k++)
				{
					if (specialNode.HackingBeacons[k].Empire == targetEmpire)
					{
						ownsBeaconOnNode = true;
						break;
					}
				}
				if (!ownsBeaconOnNode)
				{
					lastOrderMessages.Enqueue("Beacon creation");
					OrderCreateHackingBeacon order = new OrderCreateHackingBeacon(targetEmpire.Index, specialNode.NodePosition);
					targetEmpire.PlayerControllers.Client.PostOrder(order, OnOrderProcessed);
				}
				else
				{
					DepartmentOfTheInterior agency = targetEmpire.GetAgency<DepartmentOfTheInterior>();
					// Displacement needs a home system as the entity to move, so the click does
					// nothing more here without one.
					if (agency != null && agency.HomeSystem != null)
					{
						lastOrderMessages.Enqueue("System displacement");
						OrderEntityAction order = new OrderEntityAction(targetEmpire.Index, DisplacementEntityActionReference, agency.HomeSystem, new EntityActionContext_GameNode(specialNode));
						targetEmpire.PlayerControllers.Client.PostOrder(order, OnOrderProcessed);
					}
				}
			}

			// The special node branch does not return, so a star system under the cursor is still
			// handled after it.
			GalaxyStarSystemCursorTarget galaxyStarSystem = GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
			if (galaxyStarSystem != null)
			{
				IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
				View.AssertNotNull(service);

				ColonizedStarSystem colonizedStarSystem;
				// Looks up the target empire's own colony on this node; it stays null when that
				// empire has none there.
				service.TryGetValue(targetEmpire, galaxyStarSystem.GalaxyStarSystem.StarSystemNode.NodePosition, out colonizedStarSystem);

				// Modifier precedence for star systems is Shift for a backdoor, then Alt for
				// traitors, then Ctrl for a ghost colony when the empire has ghost systems.
				if (isShiftDown)
                {
					SpawnBackdoorOnNode(targetEmpire, galaxyStarSystem.GalaxyStarSystem.StarSystemNode);
					return;
				}

				if (isAltDown)
                {
					AddTraitorOnNode(targetEmpire, galaxyStarSystem.GalaxyStarSystem.StarSystemNode);
					return;
				}

				if (targetEmpire.HasGhostSystems && isControlDown)
                {
					ColonizePlanet(targetEmpire, galaxyStarSystem.GalaxyStarSystem.StarSystemNode, StarSystemState.Ghost);
					return;
				}

				// An existing non-Lost colony of the target gains population, and an outpost is
				// also promoted to a colony.
				if (colonizedStarSystem != null && colonizedStarSystem.State != StarSystemState.Lost)
				{
					AddPopulationOnSystem(colonizedStarSystem);

					if (colonizedStarSystem.State == StarSystemState.Outpost)
					{
						TurnSystemIntoColony(colonizedStarSystem);
					}
					return;
				}

				// Empires with motherships never settle plain outposts; they fall through to
				// capture plus mothership creation.
				if (!targetEmpire.HasMotherships && service.CanSettleOutpost(targetEmpire, galaxyStarSystem.GalaxyStarSystem.StarSystemNode.NodePosition))
				{
					ColonizePlanet(targetEmpire, galaxyStarSystem.GalaxyStarSystem.StarSystemNode, StarSystemState.Outpost);
					return;
				}

				// Capturing foreign systems runs before the mothership is spawned, so the new ship
				// is attached to a node the empire has just claimed.
				StealSystemsOnNode(targetEmpire, galaxyStarSystem.GalaxyStarSystem.StarSystemNode.NodePosition);
				if (targetEmpire.HasMotherships)
				{
					CreateAndAttachMothership(targetEmpire, galaxyStarSystem.GalaxyStarSystem.StarSystemNode.NodePosition);
				}
			}
		}
    }

    /// <summary>
    /// Counts repeated names into ship counts, e.g. a registry array of A, A, B yields A: 2 and B:
    /// 1.
    /// </summary>
    private static Dictionary<StaticString, int> GetDefaultShipDesignsToCreateFromRegistry()
    {
        Dictionary<StaticString, int> shipDesignCounts = new Dictionary<StaticString, int>();
        string[] designNamesArray = Runtime.Registry.GetArrayValue<string>("Miscellaneous/DebugShipDesigns", "ShipDesignAttack01Sophons");
        for (int i = 0; i < designNamesArray.Length; i++)
        {
            string designName = designNamesArray[i];
            if (shipDesignCounts.ContainsKey(designName))
            {
	            shipDesignCounts[designName]++;
            }
            else
            {
	            shipDesignCounts[designName] = 1;
            }
        }
        return shipDesignCounts;
    }

    private void SpawnBackdoorOnNode(Empire empire, StarSystemNode node)
    {
	    // Leaves without posting when the empire already has a backdoor on the node, so repeated
	    // clicks create no duplicates.
	    for (int i = 0; i < node.HackingOperationBackdoors.Count; i++)
	    {
		    if (node.HackingOperationBackdoors[i].Empire == empire)
		    {
			    return;
		    }
	    }

	    OrderSpawnHackingOperationBackdoor order = new OrderSpawnHackingOperationBackdoor(empire.Index, node.NodePosition);
	    lastOrderMessages.Enqueue("Backdoor spawn (" + empire.ToString() + ")");

	    IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
	    View.AssertNotNull(service);

	    service.ActivePlayerController.PostOrder(order, OnOrderProcessed);
    }

    private void AddTraitorOnNode(Empire empire, StarSystemNode node)
    {
	    IColonizedStarSystemRepositoryService colonyRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
	    View.AssertNotNull(colonyRepositoryService);

	    ColonizedStarSystem target;
	    // Traitors need a colony on the node that belongs to a different empire; otherwise nothing
	    // is posted.
	    if (!colonyRepositoryService.TryGetColony(node.NodePosition, out target))
	    {
		    return;
	    }

	    if (target.Empire == empire)
	    {
		    return;
	    }

	    lastOrderMessages.Enqueue("Traitor spawn (" + empire.ToString() + ")");
	    OrderSpawnTraitorPopulation order = new OrderSpawnTraitorPopulation(empire.Index, target.GUID);

	    IPlayerControllerRepositoryService playerControllerService = Services.GetService<IPlayerControllerRepositoryService>();
	    View.AssertNotNull(playerControllerService);

	    playerControllerService.ActivePlayerController.PostOrder(order, OnOrderProcessed);
    }

    /// <summary>
    /// Picks the first colonizable planet not already taken, falling back to the first untaken one
    /// that failed IsColonizable, and posts a colonization with the requested state.
    /// </summary>
    private void ColonizePlanet(Empire empire, StarSystemNode node, StarSystemState state = StarSystemState.Outpost)
    {
	    Planet planet = null;
	    Planet firstFreePlanet = null;
	    for (int i = 0; i < node.Planets.Count; i++)
	    {
		    Planet candidatePlanet = node.Planets[i];
		    // An empire with ghost systems skips every ghost-colonized planet; others skip only
		    // their own ghost colonies.
		    if (candidatePlanet.GhostColonizedPlanet != null && (empire.HasGhostSystems || candidatePlanet.GhostColonizedPlanet.Empire == empire))
		    {
			    continue;
		    }
		    // Regular colonies are skipped unless the empire has ghost systems and the colony
		    // belongs to someone else, so ghost empires can settle over foreign colonies.
		    if (candidatePlanet.ColonizedPlanet != null && (!empire.HasGhostSystems || candidatePlanet.ColonizedPlanet.Empire == empire))
		    {
			    continue;
		    }
		    if (candidatePlanet.IsColonizable(empire))
		    {
			    planet = candidatePlanet;
			    break;
		    }
		    // Remembers the first untaken planet as a fallback, e.g. planets [taken, free but not
		    // colonizable, colonizable] pick the third, and without the third, the second.
		    if (firstFreePlanet == null)
		    {
			    firstFreePlanet = candidatePlanet;
		    }
	    }
	    if (planet == null)
	    {
		    planet = firstFreePlanet;
	    }

	    if (planet != null)
	    {
		    IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
		    View.AssertNotNull(service);

		    lastOrderMessages.Enqueue("Colonization (" + empire.ToString() + ")");
		    OrderColonize order = new OrderColonize(empire.Index, planet.GUID, state, null);
		    // The Quest context is attached to every colonization posted here, whatever the
		    // requested state.
		    order.Context = ColonizationContext.Quest;
		    service.ActivePlayerController.PostOrder(order, OnOrderProcessed);
	    }
	    else
	    {
		    Gui.LogWarning("Cannot colonize any planet.");
	    }
    }

    private void CreateGarrisonOnNode(NodePosition nodePosition)
    {
	    IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
	    View.AssertNotNull(service);

	    // A null or empty override falls back to the cached registry designs for the
	    // numpad-selected empire.
	    if (ShipDesignsToCreate == null || ShipDesignsToCreate.Length == 0)
	    {
            if (defaultShipDesignsToCreate == null)
            {
	            defaultShipDesignsToCreate = GetDefaultShipDesignsToCreateFromRegistry();
            }

		    lastOrderMessages.Enqueue("Fleet creation (" + GetTargetEmpire().ToString() + ")");
		    Order order = new OrderCreateFleetFromShipDesignName(GetTargetEmpire().Index, nodePosition, defaultShipDesignsToCreate);
		    service.ActivePlayerController.PostOrder(order, OnOrderProcessed);
	    }
	    else
	    {
	        lastOrderMessages.Enqueue("Fleet creation (Empire " + SelectedEmpireForFleetCreation + ")");
	        OrderCreateFleet order = new OrderCreateFleet(SelectedEmpireForFleetCreation, nodePosition, ShipDesignsToCreate);
	        service.ActivePlayerController.PostOrder(order, OnOrderProcessed);
        }
    }

    private void UnbindRootsOnNode(NodePosition nodePosition)
    {
	    IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
	    View.AssertNotNull(service);

	    lastOrderMessages.Enqueue("Roots destruction");
	    // Passes -1 as the owner index rather than an empire index.
	    OrderSetRootsOwner order = new OrderSetRootsOwner(nodePosition, -1);
	    service.ActivePlayerController.PostOrder(order, OnOrderProcessed);
    }

    private void CaptureRootsOnNode(NodePosition nodePosition, Empire empire)
    {
	    IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
	    View.AssertNotNull(service);

	    lastOrderMessages.Enqueue("Roots capture (" + empire.ToString() + ")");
	    OrderSetRootsOwner order = new OrderSetRootsOwner(nodePosition, empire.Index);
	    service.ActivePlayerController.PostOrder(order, OnOrderProcessed);
	}

	private void AddInfluenceOnSystem(ColonizedStarSystem starSystem)
	{
		IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
		View.AssertNotNull(service);

		// Gain adds 50 plus half the base stock, Ctrl removes half, e.g. a stock of 100 gives +100
		// or -50.
		float value = starSystem.SimulationObject.GetPropertyBaseValue(SimulationProperties.StarSystem.SystemInfluenceStock);
		if (!Input.IsControlKeyDown())
		{
			lastOrderMessages.Enqueue("Influence gain");
			value = 50f + value * 0.5f;
		}
		else
		{
			lastOrderMessages.Enqueue("Influence loss");
			value *= -0.5f;
		}
		// The transfer is issued under the system owner's index, which may differ from the
		// player's empire.
		OrderTransferResource order = new OrderTransferResource(starSystem.Empire.Index, starSystem.GUID, DepartmentOfTheTreasury.Resources.SystemInfluence, value);
		service.ActivePlayerController.PostOrder(order, OnOrderProcessed);
	}

	private void AddPopulationOnSystem(ColonizedStarSystem colonizedStarSystem)
	{
		IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
		View.AssertNotNull(service);
		
		// A full system first colonizes another planet on the same node in its current state to
		// make room before the population is added.
		if (colonizedStarSystem.PopulationCount == colonizedStarSystem.MaximumPopulationCount)
		{
			ColonizePlanet(colonizedStarSystem.Empire, colonizedStarSystem.Node, colonizedStarSystem.State);
		}
		
		lastOrderMessages.Enqueue("Population gain");

		// Adds one population of the faction's major affinity, or of the fixed "AffinitySophons"
		// affinity when the faction or its affinity is missing.
		if (colonizedStarSystem.Empire.Faction != null && colonizedStarSystem.Empire.Faction.MajorPopulationAffinity != null)
		{
			Order order = new OrderTransferPopulationOnSystem(colonizedStarSystem.Empire.Index, colonizedStarSystem.GUID,
				colonizedStarSystem.Empire.Faction.MajorPopulationAffinity.Affinity, 1);
			service.ActivePlayerController.PostOrder(order, OnOrderProcessed);
		}
		else
		{
			Order order = new OrderTransferPopulationOnSystem(colonizedStarSystem.Empire.Index, colonizedStarSystem.GUID,
				"AffinitySophons", 1);
			service.ActivePlayerController.PostOrder(order, OnOrderProcessed);
		}
	}

	private void TurnSystemIntoColony(ColonizedStarSystem colonizedStarSystem)
	{
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();

		IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
		View.AssertNotNull(service);
		
		// Other outposts on the same node change hands to this empire before promotion, one swap
		// order per outpost.
		foreach (ColonizedStarSystem capturedOutpost in colonizedStarSystemRepositoryService.GetValues(colonizedStarSystem.NodePosition))
		{
			if (capturedOutpost != colonizedStarSystem && capturedOutpost.State == StarSystemState.Outpost)
			{
				lastOrderMessages.Enqueue("Outpost capture (" + colonizedStarSystem.Empire.ToString() + ")");
				Order swapOwnerOrder = new OrderSwapColonizedStarSystemOwner(capturedOutpost.Empire.Index, capturedOutpost, colonizedStarSystem.Empire, colonizedStarSystem.Empire, false, false, false, false);
				service.ActivePlayerController.PostOrder(swapOwnerOrder, OnOrderProcessed);
			}
		}

		// State change and queue cleanup are posted after the swaps, each with its own label so
		// callbacks stay matched.
		lastOrderMessages.Enqueue("Outpost to colony transition");
		Order changeStateOrder = new OrderChangeStarSystemState(colonizedStarSystem.Empire.Index, colonizedStarSystem.GUID, StarSystemState.Colony);
		service.ActivePlayerController.PostOrder(changeStateOrder, OnOrderProcessed);

		lastOrderMessages.Enqueue("Construction queue cleanup");
		Order clearQueueOrder = new OrderClearConstructionQueue(colonizedStarSystem.Empire.Index, colonizedStarSystem);
		service.ActivePlayerController.PostOrder(clearQueueOrder, OnOrderProcessed);
	}

	private void StealSystemsOnNode(Empire empire, NodePosition nodePosition)
    {
	    IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
	    Gui.AssertNotNull(service);

	    foreach (ColonizedStarSystem colonizedStarSystem in service.GetValues(nodePosition))
	    {
		    // Takes only the first foreign system that is neither Lost nor Ghost, then stops; the
		    // swap is issued under the current owner's index and posted through the target
		    // empire's client.
		    if (colonizedStarSystem.Empire != empire && colonizedStarSystem.State != StarSystemState.Lost && colonizedStarSystem.State != StarSystemState.Ghost)
		    {
			    lastOrderMessages.Enqueue("System capture (" + empire.ToString() + ")");
			    Order order = new OrderSwapColonizedStarSystemOwner(colonizedStarSystem.Empire.Index, colonizedStarSystem, empire, empire, true, false, false, false);
			    empire.PlayerControllers.Client.PostOrder(order, OnOrderProcessed);
			    break;
		    }
	    }
    }

    private void CreateAndAttachMothership(Empire empire, NodePosition nodePosition)
	{
		// Uses the newest mothership design for the empire; the fleet is created here and attached
		// only once its creation order has been processed.
		ShipDesign shipDesign = Mothership.GetLatestMothershipShipDesign(empire);
		Gui.AssertNotNull(shipDesign);

		IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
		View.AssertNotNull(service);

		lastOrderMessages.Enqueue("Mothership creation");
		OrderCreateFleet order = new OrderCreateFleet(empire.Index, nodePosition, new ShipDesign[]
		{
			shipDesign
		});
		service.ActivePlayerController.PostOrder(order, MothershipCreationOrderProcessed);
	}

	/// <summary>
	/// Reports the creation result first, which consumes its label, then on success attaches the
	/// new fleet to the star system at the order's position.
	/// </summary>
	private void MothershipCreationOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		OnOrderProcessed(sender, e);

		if (e.Result != PostOrderResponse.Processed)
        {
	        return;
        }

		OrderCreateFleet orderCreateFleet = e.Order as OrderCreateFleet;
		Gui.AssertNotNull(orderCreateFleet);

		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Gui.AssertNotNull(gameEntityRepositoryService);

		Fleet fleet;
		// The fleet is found by the GUID carried on the processed creation order.
		gameEntityRepositoryService.TryGetValue(orderCreateFleet.FleetGUID, out fleet);
		Gui.AssertNotNull(fleet);

		// The order's node position is cast to an index into the galaxy's game nodes, and that
		// node must be a star system.
		StarSystemNode systemNode = Gui.Game.Galaxy.GameNodes[(int)orderCreateFleet.Position] as StarSystemNode;
		Gui.AssertNotNull(systemNode);

		EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(Cyrotor.Unity.Simulation.Advanced.AttachMothershipFleetAction.ActionDefinitionReference);
		Gui.AssertNotNull(entityActionDefinition);

		EntityActionContext entityActionContext = entityActionDefinition.BuildEntityActionContext(fleet, new object[] { systemNode });
		Gui.AssertNotNull(entityActionContext);

		IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
		View.AssertNotNull(service);

		lastOrderMessages.Enqueue("Mothership attachment");
		OrderEntityAction order = new OrderEntityAction(fleet.Empire.Index, entityActionDefinition, fleet, entityActionContext);
		service.ActivePlayerController.PostOrder(order, OnOrderProcessed);
	}

	private ColonizedStarSystem GetStarSystem(CursorTarget[] cursorTargets)
	{
		// Only the local player's colonies count, and a Lost colony is treated as none.
		GalaxyNode galaxyNode = GetFirstHoveredGalaxyNode(cursorTargets);
		ColonizedStarSystem result;
		if (galaxyNode != null)
		{
			IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
			ColonizedStarSystem colonizedStarSystem;
			if (service.TryGetValue(Gui.PlayerEmpire, galaxyNode.Node.NodePosition, out colonizedStarSystem) && colonizedStarSystem.State != StarSystemState.Lost)
			{
				result = colonizedStarSystem;
				return result;
			}
		}
		result = null;
		return result;
	}

	private Empire GetTargetEmpire()
	{
		// The first held key from Keypad0 to Keypad9 picks the empire, e.g. Keypad3 gives index 3;
		// an index at or beyond EmpiresCount falls back to the player's empire.
		for (int keyCodeNum = (int)KeyCode.Keypad0; keyCodeNum <= (int)KeyCode.Keypad9; keyCodeNum++)
		{
			int empireIndex = keyCodeNum - (int)KeyCode.Keypad0;
			KeyCode key = (KeyCode)keyCodeNum;

			if (UnityEngine.Input.GetKey(key))
			{
				IGameService service = Services.GetService<IGameService>();
				Gui.AssertNotNull(service);

				Game game = service.Game as Game;
				Gui.AssertNotNull(game);

				if (empireIndex < game.EmpiresCount)
				{
					return game.Empires[empireIndex];
				}
				return Gui.PlayerEmpire;
			}
		}
		return Gui.PlayerEmpire;
	}

	/// <summary>
	/// Shared callback that pops the oldest pending label and reports the order's result in local
	/// chat, e.g. "Roots destruction: success.".
	/// </summary>
	private void OnOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		if (e.Result == PostOrderResponse.Processed)
        {
			Gui.GuiService.SendMessageToChat(lastOrderMessages.Dequeue() + ": success.", ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);
        }
        else
        {
			Gui.GuiService.SendMessageToChat(lastOrderMessages.Dequeue() + ": failure (" + e.Result.ToString() + ").", ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);
		}
	}
}
