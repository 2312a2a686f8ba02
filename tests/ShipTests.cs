/*
 * Checks ship designs, fleets, heroes and lane exploration in two styles. Some tests build
 * designs, ships, fleets, heroes and a two-system galaxy directly, over databases that
 * LoadShipData fills from the Data folder's XML files. The others play several turns through
 * EconomyJobTests.Play, posting orders as the player and working the hangar, designer, fleets and
 * system screens by their callbacks. In these, what a turn reads comes from orders or screen
 * actions of an earlier turn. DesignALancer and NameAndValidate hold the designer steps that
 * several turn-driven tests share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Xunit;

// Ship designs from the game's ship data, the design editor's choices, heroes made into fleets, and
// lanes explored as their systems are.
[Collection("Databases")]
public class ShipTests
{
	[Fact]
	public void TheDesignEditorKeepsAHullsModulesInTheSlotsThatAcceptThemAndADesignNeedsAKnownHull()
	{
		// Fills the role, hull, layout, module, design and descriptor databases that the lookups
		// below read.
		ShipTests.LoadShipData();
		ShipDesignEditionPanel panel = new GameObject("ShipTestsEditor").AddComponent<ShipDesignEditionPanel>();
		// Bound with null rather than a design; SelectHull then sets the hull whose slots the
		// module calls fill.
		panel.Bind(null);
		panel.SelectHull(Databases.GetDatabase<HullDefinition>(false).GetValue("HullSmall"));
		ModuleDefinition laser = Databases.GetDatabase<ModuleDefinition>(false).GetValue("ModuleWeaponLaser");
		ModuleDefinition engine = Databases.GetDatabase<ModuleDefinition>(false).GetValue("ModuleSupportEngine");

		// The role follows from the chosen hull: HullSmall gives ShipRoleBattleship.
		Assert.Equal("ShipRoleBattleship", panel.Role.Name.ToString());
		Assert.True(panel.SelectModule(0, laser));
		// SelectModule returns false when the slot does not accept the module: slot 1 refuses the
		// laser but takes the engine.
		Assert.False(panel.SelectModule(1, laser));
		Assert.True(panel.SelectModule(1, engine));
		Assert.Equal(new StaticString[] { "ModuleWeaponLaser", "ModuleSupportEngine" }, panel.GetModuleNames());

		ShipDesign design = new ShipDesign(new GameEntityGUID(1601UL), 1u, 0u);
		// The layout is taken from the panel's hull, role and module names, so the design matches
		// what the editor holds.
		design.SetLayout(panel.Hull, panel.Role, panel.GetModuleNames());
		Assert.True(design.IsValid);
		Assert.Equal(2, design.BuildModuleList().Count);
		Assert.Contains(design.GetDescriptorsToApplyOnShip(), descriptor => descriptor.Name == "ShipRoleBattleship");
		// Exactly one cost, 35 SystemProduction, for the small hull with a laser and an engine.
		ConstructionCost cost = Assert.IsType<ConstructionCost>(Assert.Single(design.Costs));
		Assert.Equal("SystemProduction", cost.ResourceName.ToString());
		Assert.Equal(35f, cost.Value);
		ShipDesign unknownHull = new ShipDesign(new GameEntityGUID(1602UL), 2u, 0u);
		HullDefinition missing;
		// No hull named HullUnknown is loaded, so missing holds what TryGetValue leaves on
		// failure, and a layout built on it must not be valid.
		Databases.GetDatabase<HullDefinition>(false).TryGetValue("HullUnknown", out missing);
		unknownHull.SetLayout(missing, panel.Role, panel.GetModuleNames());
		Assert.False(unknownHull.IsValid);
	}

	[Fact]
	public void TheStartingMothershipDesignIsAMothershipOnItsHullsLayout()
	{
		ShipTests.LoadShipData();
		ShipDesign design = new ShipDesign(new GameEntityGUID(1603UL), 3u, 0u);
		// Built from the ShipDesignMothership definition rather than the editor; the result must
		// be a mothership design with a valid section pattern and two modules.
		design.BuildShipDesignFromDefinition(Databases.GetDatabase<ShipDesignDefinition>(false).GetValue("ShipDesignMothership"));
		Assert.True(design.IsValid);
		Assert.True(design.IsMothershipDesign);
		Assert.True(design.Layout.Definition.SectionPattern.IsPatternValid());
		Assert.Equal(2, design.BuildModuleList().Count);
	}

	[Fact]
	public void ShipsBuiltFromADesignCarryItsRoleAndAFleetMovesAsFarAsItsMostSpentShip()
	{
		ShipTests.LoadShipData();
		Services.AddService<IGameEntityRepositoryService>(new GameEntityRepositoryService());
		ShipDesign design = new ShipDesign(new GameEntityGUID(1611UL), 4u, 0u);
		design.BuildShipDesignFromDefinition(Databases.GetDatabase<ShipDesignDefinition>(false).GetValue("ShipDesignColonizer"));
		Fleet fleet = new Fleet(new GameEntityGUID(1612UL));
		// The fleet gets its class descriptor, named by Fleet.SimulationClass, from the loaded
		// descriptor database.
		fleet.AddDescriptor(Databases.GetDatabase<SimulationDescriptor>(false).GetValue(Fleet.SimulationClass), false);
		Ship rested = new Ship(new GameEntityGUID(1613UL));
		rested.Load();
		// Each ship is loaded and then given the colonizer design, so both carry its
		// ShipRoleColonizer tag.
		DepartmentOfDefense.ApplyShipDesignToShip(rested, design);
		Ship spent = new Ship(new GameEntityGUID(1614UL));
		spent.Load();
		DepartmentOfDefense.ApplyShipDesignToShip(spent, design);
		fleet.AddShip(rested, true);
		fleet.AddShip(spent, true);

		// Worked numbers: each colonizer moves 4, and the spent ship has used 1.5, leaving 2.5.
		// After Refresh the fleet's current points are the lower 2.5 while its maximum stays 4,
		// and the pathfinding data carries both.
		spent.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, 1.5f);
		fleet.Refresh(false);
		Assert.True(rested.SimulationObject.Tags.Contains("ShipRoleColonizer"));
		Assert.Equal(4f, rested.Movement);
		Assert.Equal(2.5f, fleet.CurrentMovementPoints);
		Assert.Equal(4f, fleet.GeneratePathfindingData().MaximumMovementPoints);
		Assert.Equal(2.5f, fleet.GeneratePathfindingData().CurrentMovementPoints);
	}

	[Fact]
	public void AHeroGivenAFleetIsThatFleetsHeroAndTheHeroItHadLeaves()
	{
		Fleet fleet = new Fleet(new GameEntityGUID(1604UL));
		Hero first = new Hero(null, new GameEntityGUID(1605UL), null, 1, 1);
		Hero second = new Hero(null, new GameEntityGUID(1606UL), null, 1, 2);

		// A fleet role makes the hero that fleet's hero. A second hero given the same fleet
		// displaces the first, whose role is cleared, and a null role leaves the fleet with no
		// hero.
		first.SetRole(new HeroRole(fleet), true);
		Assert.Same(first, fleet.AssignedHero);
		second.SetRole(new HeroRole(fleet), true);
		Assert.Same(second, fleet.AssignedHero);
		Assert.Null(first.Role);
		second.SetRole(null, true);
		Assert.Null(fleet.AssignedHero);
	}

	[Fact]
	public void ALaneIsPartiallyRevealedFromOneRevealedSystemAndAsExploredAsItsLessExploredSystemOtherwise()
	{
		// Touches a ClassStarSystem descriptor of class Class into the descriptor database before
		// the star system nodes are built.
		Databases.GetOrCreateDatabase<SimulationDescriptor>().Touch(new SimulationDescriptor("ClassStarSystem", "Class"));
		Services.AddService<IGameEntityRepositoryService>(new GameEntityRepositoryService());
		GameNode[] nodes = new GameNode[]
		{
			new StarSystemNode(new GameEntityGUID(1607UL), new NodePosition(0), Vector3.zero, 1f, "System0", null, null),
			new StarSystemNode(new GameEntityGUID(1608UL), new NodePosition(1), new Vector3(10f, 0f, 0f), 1f, "System1", null, null)
		};
		WarpLink link = new WarpLink(new GameEntityGUID(1609UL), nodes[0], nodes[1]);
		Galaxy galaxy = new Galaxy(0, 1, nodes, new System.Collections.Generic.List<Link> { link }, null);
		// Nodes are initialized with the galaxy before the link is loaded from it.
		foreach (GameNode node in nodes)
		{
			node.Initialize(galaxy);
		}
		link.Load(galaxy);
		Empire empire = new Empire(new GameEntityGUID(1610UL), "ShipTestsEmpire", null, 0);
		empire.Index = 0;

		// Trace: with only system 0 Localized the link stays Unrevealed; once system 1 is Revealed
		// it becomes PartiallyRevealed; with both Revealed it is Revealed.
		nodes[0].Exploration.SetState(empire, EntityExploration.State.Localized);
		Assert.Equal(EntityExploration.State.Unrevealed, link.Exploration.GetState(empire));
		nodes[1].Exploration.SetState(empire, EntityExploration.State.Revealed);
		Assert.Equal(EntityExploration.State.PartiallyRevealed, link.Exploration.GetState(empire));
		nodes[0].Exploration.SetState(empire, EntityExploration.State.Revealed);
		Assert.Equal(EntityExploration.State.Revealed, link.Exploration.GetState(empire));
	}

	[Fact]
	public void ShipsOfAFleetInItsHomeOrbitAreRetrofittedToTheirDesignsNewRevision()
	{
		ShipDesignModalWindow window = null;
		List<Ship> ships = new List<Ship>();
		ShipDesign revision = null;
		EconomyJobTests.Play(5, (turn, empire) =>
		{
			DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 1)
			{
				// The designer window opened here is kept and reused on turn 2 to save the
				// revision. The order asks for two scouts at the first fleet's node.
				window = ShipTests.DesignALancer(empire);
				Dictionary<StaticString, int> designs = new Dictionary<StaticString, int>();
				designs.Add(new StaticString("ShipDesignScout"), 2);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(empire.Index, defense.Fleets[0].NodePosition, designs));
			}
			else if (turn == 2)
			{
				// The new fleet is the only one with two ships. Double-clicking its first ship
				// item in the fleets screen opens the designer on the scouts' design, which is
				// saved as Scout Mk2.
				Fleet scouts = defense.Fleets.Single(fleet => fleet.Ships.Count == 2);
				ships.AddRange(scouts.Ships);
				ShipItem item = FleetsScreenTests.ShipItems(FleetsScreenTests.OpenTheFleetsScreen(scouts))[0];
				item.SendMessage("OnDoubleClickCb", item.gameObject);
				ShipTests.NameAndValidate(window, "Scout Mk2");
			}
			else if (turn == 3)
			{
				// The saved design shares the scouts' Model but is a different object. The
				// retrofit order then moves both ships onto it, which the final assertion checks.
				revision = defense.AvailableShipDesigns.Find(design => design.UserName == "Scout Mk2");
				Assert.Equal(ships[0].ShipDesign.Model, revision.Model);
				Assert.NotSame(revision, ships[0].ShipDesign);
				EconomyJobTests.PostAsThePlayer(new OrderRetrofitShips(empire.Index, ships));
			}
		});

		Assert.All(ships, ship => Assert.Same(revision, ship.ShipDesign));
	}

	[Fact]
	public void AScoutExploringTheDefaultGalaxyGoesThroughAMinorsHomeSystem()
	{
		List<bool> minorNodesVisited = new List<bool>();
		EconomyJobTests.Play(5, (turn, empire) =>
		{
			DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
			// The scout is the fleet of a single explorer-role ship; on turn 1 none exists yet, so
			// it is null.
			Fleet scout = defense.Fleets.FirstOrDefault(fleet => fleet.Ships.Count == 1 && fleet.Ships[0].ShipDesign.Role.Name == "ShipRoleExplorer");
			if (turn == 1)
			{
				Dictionary<StaticString, int> designs = new Dictionary<StaticString, int>();
				designs.Add(new StaticString("ShipDesignScout"), 1);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(empire.Index, defense.Fleets[0].NodePosition, designs));
			}
			else if (turn == 2)
			{
				// On turn 2 the auto-explore action must be executable for the scout before it is
				// posted as an entity action order.
				EntityActionDefinition explore = EntityActionDefinition.GetEntityActionDefinition(new StaticString("AutoExploreFleetAction"));
				EntityActionContext context = explore.BuildEntityActionContext(scout, new object[0]);
				Assert.True(explore.CanBeExecuted(scout, context, new List<FailureInfo>()));
				EconomyJobTests.PostAsThePlayer(new OrderEntityAction(empire.Index, explore, scout, context));
			}
			else if (turn > 2)
			{
				// From turn 3 on, each turn records whether the system influencing the scout
				// belongs to a minor empire; one true is enough.
				minorNodesVisited.Add(scout.SystemWhichInfluences != null && scout.SystemWhichInfluences.Empire is MinorEmpire);
			}
		});

		Assert.Contains(true, minorNodesVisited);
	}

	[Fact]
	public void AHeroMadeIntoAFleetAtTheHomeSystemIsThatFleetsHeroAndExploresWithItsShip()
	{
		Hero hero = null;
		Fleet heroFleet = null;
		NodePosition home = NodePosition.Invalid;
		NodePosition explored = NodePosition.Invalid;
		EconomyJobTests.Play(5, (turn, empire) =>
		{
			DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 1)
			{
				// DesignALancer runs before the recruit order on the same turn. Turn 2 then takes
				// the first active hero and posts a fleet made from it at the home system.
				ShipTests.DesignALancer(empire);
				EconomyJobTests.PostAsThePlayer(new OrderRecruitHero(empire.Index, "HeroPilotAurora", 0));
			}
			else if (turn == 2)
			{
				hero = empire.GetAgency<DepartmentOfEducation>().ActiveHeroes[0];
				home = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem.NodePosition;
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromHero(empire.Index, home, hero));
			}
			else if (turn == 3)
			{
				// On turn 3 the hero's fleet is found by its assigned hero, must sit at home, and
				// is sent to auto-explore; turn 4 records where it went.
				heroFleet = defense.Fleets.SingleOrDefault(fleet => fleet.AssignedHero == hero);
				Assert.Equal(home, heroFleet.NodePosition);
				EntityActionDefinition explore = EntityActionDefinition.GetEntityActionDefinition(new StaticString("AutoExploreFleetAction"));
				EconomyJobTests.PostAsThePlayer(new OrderEntityAction(empire.Index, explore, heroFleet, explore.BuildEntityActionContext(heroFleet, new object[0])));
			}
			else if (turn == 4)
			{
				explored = heroFleet.NodePosition;
			}
		});

		Assert.Same(hero.HeroShip, heroFleet.HeroShip);
		Assert.Equal(0, heroFleet.ShipsCount);
		Assert.NotEqual(home, explored);
	}

	[Fact]
	public void AShipDesignQueuedInTheHomeSystemIsBuiltIntoItsHangar()
	{
		ShipDesign lancer = null;
		List<string> hangarShips = new List<string>();
		EconomyJobTests.Play(9, (turn, empire) =>
		{
			DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 1)
			{
				ShipTests.DesignALancer(empire);
			}
			else if (turn == 2)
			{
				lancer = defense.AvailableShipDesigns.Find(design => design.UserName == "Lancer");
				// Before the order no hangar holds a Lancer, so a Lancer found at the end comes
				// from the construction queued here.
				Assert.DoesNotContain(defense.HangarsByGameEntityGUID.Values.SelectMany(hangar => hangar.Ships), ship => ship.ShipDesign == lancer);
				ColonizedStarSystem home = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				EconomyJobTests.PostAsThePlayer(new OrderQueueConstruction(empire.Index, home.GUID, lancer.Name, home.GUID));
			}
			// Rebuilt every turn from all hangars, so the final list holds the last turn's
			// contents.
			hangarShips.Clear();
			hangarShips.AddRange(defense.HangarsByGameEntityGUID.Values.SelectMany(hangar => hangar.Ships).Select(ship => ship.ShipDesign.UserName));
		});

		Assert.Contains("Lancer", hangarShips);
	}

	[Fact]
	public void AHangarShipItemOpensTheDesignerWhereAModuleGoesInAFreeSlotAndTheNextRevisionIsOfferedAtHome()
	{
		List<string> costs = new List<string>();
		List<string> offered = new List<string>();
		ShipDesign lancer = null;
		EconomyJobTests.Play(3, (turn, empire) =>
		{
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				return;
			}

			// The home system screen is opened on every turn after 0, and its hangar or
			// constructible panel is read from it.
			StarSystemScreen screen = StarSystemScreenTests.OpenTheHomeSystem(empire);
			if (turn == 1)
			{
				ShipItem shipItem = screen.GetComponentsInChildren<StarSystemHangarPanel>(true)[0].ShipTable.GetChildren<ShipItem>(false)[0];
				shipItem.SendMessage("OnDoubleClickCb", shipItem.gameObject);
				ShipDesignModalWindow designer = Gui.GuiService.GetWindow<ShipDesignModalWindow>(false);
				ShipDesignEditionPanel panel = designer.ShipDesignEditionPanel;
				List<ShipDesignOverviewSlotItem> slots = panel.SlotsTable.GetChildren<ShipDesignOverviewSlotItem>(false);
				List<ShipDesignModuleItem> modules = panel.ModulesTable.GetChildren<ShipDesignModuleItem>(false);
				// The super-colonizer holds armor and engine in its two slots, the module list
				// offers laser, armor and engine, and the cost label reads 33.
				Assert.Equal(new[] { "ModuleDefenseArmor", "ModuleSupportEngine" }, slots.Select(slot => slot.GuiSlot.Slot.ModuleDefinition.Name.ToString()));
				Assert.Equal(new[] { "ModuleWeaponLaser", "ModuleDefenseArmor", "ModuleSupportEngine" }, modules.Select(module => module.ModuleDefinition.Name.ToString()));
				costs.Add(panel.CostsTable.GetChildren<ShipDesignResourceItem>(false).Single().StockLabel.Text);
				// Double-clicking every slot empties it, and the laser then goes into the first
				// free slot.
				slots.ForEach(slot => slot.SendMessage("OnDoubleClickCb", null));
				modules[0].SendMessage("OnDoubleClickCb", null);
				// The only free slot left takes support modules alone.
				modules[1].SendMessage("OnDoubleClickCb", null);
				// The panel refreshes at the next frame's update.
				panel.RefreshNow();
				// After the refresh the slots read laser, then empty, because the armor was
				// refused. The cost label drops from 33 to 30.
				Assert.Equal(new[] { "ModuleWeaponLaser", null }, panel.SlotsTable.GetChildren<ShipDesignOverviewSlotItem>(false).Select(slot => (slot.GuiSlot.Slot.ModuleDefinition != null) ? slot.GuiSlot.Slot.ModuleDefinition.Name.ToString() : null));
				costs.Add(panel.CostsTable.GetChildren<ShipDesignResourceItem>(false).Single().StockLabel.Text);
				designer.NameTextField.ReplaceInputText("Lancer");
				// The name is committed through the text field's validate callback before the
				// validate button saves the design.
				designer.NameTextField.OnValidateObject.SendMessage(designer.NameTextField.OnValidateMethod, null);
				designer.ValidateButton.Activate();
			}
			else if (turn == 2)
			{
				// Turn 2 lists the ship designs the home system offers. The saved Lancer comes
				// last, as revision 1 of the super-colonizer with only the laser.
				List<ShipDesign> designs = screen.GetComponentsInChildren<StarSystemConstructiblePanel>(true)[0].ConstructibleTable.GetChildren<StarSystemConstructibleItem>(false).Select(item => item.GuiConstructible.Constructible).OfType<ShipDesign>().ToList();
				offered.AddRange(designs.Select(design => design.LocalizedName));
				lancer = designs.Last();
			}
		});

		Assert.Equal(new[] { "33", "30" }, costs);
		Assert.Equal(new[] { "ShipDesignMothership", "ShipDesignScout", "ShipDesignColonizer", "ShipDesignTroopship", "Lancer" }, offered);
		Assert.Equal(1u, lancer.Revision);
		Assert.Equal("ShipDesignSuperColonizer", lancer.DefaultName);
		Assert.Equal(new[] { "ModuleWeaponLaser" }, lancer.BuildModuleList().Select(module => module.Name.ToString()));
	}

	[Fact]
	public void AModuleDraggedInTheDesignerOntoAFreeSlotThatTakesItIsPlacedWhenReleasedOverIt()
	{
		List<string> slotted = new List<string>();
		// Starts true, so the assertion fails unless the drop ran and the drag window then
		// reported no drag in progress.
		bool dragging = true;
		EconomyJobTests.Play(2, (turn, empire) =>
		{
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				return;
			}

			StarSystemScreen screen = StarSystemScreenTests.OpenTheHomeSystem(empire);
			ShipItem shipItem = screen.GetComponentsInChildren<StarSystemHangarPanel>(true)[0].ShipTable.GetChildren<ShipItem>(false)[0];
			shipItem.SendMessage("OnDoubleClickCb", shipItem.gameObject);
			ShipDesignEditionPanel panel = Gui.GuiService.GetWindow<ShipDesignModalWindow>(false).ShipDesignEditionPanel;
			List<ShipDesignOverviewSlotItem> slots = panel.SlotsTable.GetChildren<ShipDesignOverviewSlotItem>(false);
			// Emptying slot 0 leaves a free slot the laser fits, while slot 1 keeps its engine.
			slots[0].SendMessage("OnDoubleClickCb", null);
			panel.RefreshNow();
			// Where the designer's layout draws the two slots; the laser is released over the first.
			slots[0].AgeTransform.Position = new Rect(0f, 0f, 20f, 20f);
			slots[1].AgeTransform.Position = new Rect(0f, 30f, 20f, 20f);
			ShipDesignModuleItem laser = panel.ModulesTable.GetChildren<ShipDesignModuleItem>(false).Find(module => module.ModuleDefinition.Name == "ModuleWeaponLaser");
			laser.SendMessage("OnDragStartedCb", null);
			// Between drag start and completion the cursor moves to the center of slot 0's global
			// rect, so the release lands over that slot.
			AgeManager.Instance.AgeCursor.ScreenPoint = slots[0].AgeTransform.GetGlobalPosition().center;
			laser.SendMessage("OnDragCompletedCb", null);
			dragging = Gui.GuiService.GetWindow<DragDropWindow>(false).IsDragDropInProgress;
			panel.RefreshNow();
			slotted.AddRange(panel.SlotsTable.GetChildren<ShipDesignOverviewSlotItem>(false).Select(slot => (slot.GuiSlot.Slot.ModuleDefinition != null) ? slot.GuiSlot.Slot.ModuleDefinition.Name.ToString() : null));
		});

		Assert.False(dragging);
		Assert.Equal(new[] { "ModuleWeaponLaser", "ModuleSupportEngine" }, slotted);
	}

	// The user opens the designer from the founded home system's hangar on a super-colonizer (of the small
	// hull), makes it a laser ship named Lancer and closes the system screen.
	private static ShipDesignModalWindow DesignALancer(Empire empire)
	{
		// Opens the home system screen, double-clicks the first hangar ship to open its designer,
		// and checks that the hull is HullSmall.
		StarSystemScreen screen = StarSystemScreenTests.OpenTheHomeSystem(empire);
		ShipItem shipItem = screen.GetComponentsInChildren<StarSystemHangarPanel>(true)[0].ShipTable.GetChildren<ShipItem>(false)[0];
		shipItem.SendMessage("OnDoubleClickCb", shipItem.gameObject);
		ShipDesignModalWindow window = Gui.GuiService.GetWindow<ShipDesignModalWindow>(false);
		ShipDesignEditionPanel panel = window.ShipDesignEditionPanel;
		Assert.Equal("HullSmall", panel.Hull.Name.ToString());
		// Every slot is emptied before the laser is added, so the saved design carries the laser
		// alone.
		panel.SlotsTable.GetChildren<ShipDesignOverviewSlotItem>(false).ForEach(slot => slot.SendMessage("OnDoubleClickCb", null));
		panel.ModulesTable.GetChildren<ShipDesignModuleItem>(false).Find(module => module.ModuleDefinition.Name == "ModuleWeaponLaser").SendMessage("OnDoubleClickCb", null);
		ShipTests.NameAndValidate(window, "Lancer");
		// The system screen is closed so later turns start with it shut. The window is returned
		// for reuse, as the retrofit test does.
		screen.SendMessage("OnTitleCloseCb", null);
		return window;
	}

	// The user types the design's name in the designer's name field and presses its validate button.
	private static void NameAndValidate(ShipDesignModalWindow window, string name)
	{
		window.NameTextField.ReplaceInputText(name);
		window.NameTextField.OnValidateObject.SendMessage(window.NameTextField.OnValidateMethod, null);
		window.ValidateButton.Activate();
	}

	private static void LoadShipData()
	{
		// Data files are read from a Data folder beside the test binaries.
		string data = System.IO.Path.Combine(AppContext.BaseDirectory, "Data");
		ShipTests.Load<ShipRoleDefinition>(System.IO.Path.Combine(data, "ShipRoles.xml"));
		ShipTests.Load<HullDefinition>(System.IO.Path.Combine(data, "Hulls.xml"));
		ShipTests.Load<ShipDesignLayoutDefinition>(System.IO.Path.Combine(data, "ShipDesignLayouts.xml"));
		ShipTests.Load<ModuleDefinition>(System.IO.Path.Combine(data, "Modules.xml"));
		ShipTests.Load<ShipDesignDefinition>(System.IO.Path.Combine(data, "ShipDesigns.xml"));
		ShipTests.Load<SimulationDescriptor>(System.IO.Path.Combine(data, "SimulationDescriptors.xml"));
	}

	private static void Load<T>(string path)
	{
		// GetOrCreateDatabase creates a type's database on first use, so later loads of that type
		// go into the same database.
		Database<T> database = Databases.GetOrCreateDatabase<T>();
		database.LoadXmlFile(path);
	}
}
