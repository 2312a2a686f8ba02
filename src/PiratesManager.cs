/*
 * Keeps the pirate state of a game and registers itself as IPiratesManagementService. LoadGame
 * finds the pirate empire, its power levels and its lairs. On the server, ServerEndTurn adds power
 * points and posts orders to end marks, spawn fleets for marks, spawn lair fleets and spawn lairs.
 * The outputs of ServerGenerateFleetSpawnData line up with the parameters of ClientSpawnFleets,
 * which builds the fleets from them. SelectedPowerLevelDefinition and nextFleetSpawnIndex choose
 * what TryGetEstimatedSpawn predicts. Only fleetDatas is saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The pirates of the game: their empire, lairs and the marks bought against the empires' systems.
/// A game without a pirate empire has no lairs, no marks and spawns no fleet.
/// </summary>
public class PiratesManager : GameAncillary, IPiratesManagementService
{
	/// <summary>
	/// The descriptor name that LoadGame applies when the pirate empire lacks
	/// BaseTurnsBeforeFleetSpawn.
	/// </summary>
	private static readonly StaticString ClassPirateEmpire = "ClassPirateEmpire";

	/// <summary>
	/// The property read from the pirate empire each end of turn and added to its power point
	/// stock.
	/// </summary>
	private static readonly StaticString PowerPointsPerTurn = "PowerPointsPerTurn";

	/// <summary>
	/// LoadGame sorts this list in ascending order of MinimumPowerPointsStock; PowerLevel and
	/// GetNextPowerPointsThreshold depend on that order.
	/// </summary>
	private readonly List<PiratePowerLevelDefinition> powerLevels = new List<PiratePowerLevelDefinition>();

	/// <summary>
	/// Index into the selected level's FleetSpawns. TryGetEstimatedSpawn clamps it, and only
	/// ClientSpawnFleets changes it; SerializeElements does not write it.
	/// </summary>
	private int nextFleetSpawnIndex;

	/// <summary>
	/// Rebuilt in LoadGame from the pirate empire's systems. SpawnPirateLair adds to it,
	/// NotifyLairInvaded prunes it and Eliminate clears it.
	/// </summary>
	private readonly List<PirateLair> lairs = new List<PirateLair>();

	private readonly List<PirateFleetData> fleetDatas = new List<PirateFleetData>();

	/// <summary>
	/// Keyed by empire index, so each empire has at most one active mark.
	/// </summary>
	private readonly Dictionary<int, AttackSystemPirateDiplomaticAction> marksByEmpire = new Dictionary<int, AttackSystemPirateDiplomaticAction>();

	/// <summary>
	/// Running sum per empire; an empire not yet in the map starts from 0.
	/// </summary>
	private readonly Dictionary<Empire, float> relationPointsByEmpire = new Dictionary<Empire, float>();

	/// <summary>
	/// SetActivePirateMark raises it with Add or Remove, and Eliminate raises it with Refresh.
	/// </summary>
	public event CollectionChangeEventHandler MarksByEmpireCollectionChanged;

	public PirateEmpire PirateEmpire { get; private set; }

	/// <summary>
	/// Walks the ascending list, takes the first entry, then takes every later entry whose minimum
	/// the stock reaches. The result is the highest level reached, or the lowest level if none is
	/// reached. For example, with minimums 0, 50 and 120 and a stock of 80, it gives the 50 level.
	/// It gives null only when there are no levels.
	/// </summary>
	public PiratePowerLevelDefinition PowerLevel
	{
		get
		{
			PiratePowerLevelDefinition powerLevel = null;
			for (int index = 0; index < this.powerLevels.Count; index++)
			{
				if (powerLevel == null || this.powerLevels[index].MinimumPowerPointsStock <= this.PowerPointsStock)
				{
					powerLevel = this.powerLevels[index];
				}
			}
			return powerLevel;
		}
	}

	/// <summary>
	/// Set in LoadGame to the level the stock reaches, and by ClientSpawnFleets to the level the
	/// server named; TryGetEstimatedSpawn prefers it over PowerLevel.
	/// </summary>
	public PiratePowerLevelDefinition SelectedPowerLevelDefinition { get; private set; }

	public List<PirateLair> Lairs
	{
		get
		{
			return this.lairs;
		}
	}

	public int TurnsBeforeFleetSpawn
	{
		get
		{
			// 0 without a pirate empire; the float property is truncated to an int.
			return (this.PirateEmpire == null) ? 0 : (int)this.PirateEmpire.GetPropertyValue(SimulationProperties.PirateEmpire.TurnsBeforeFleetSpawn);
		}
	}

	public float PowerPointsStock
	{
		get
		{
			return (this.PirateEmpire == null) ? 0f : this.PirateEmpire.GetPropertyValue(SimulationProperties.PirateEmpire.PowerPointsStock);
		}
	}

	public float PirateReinforcementsStock
	{
		get
		{
			return (this.PirateEmpire == null) ? 0f : this.PirateEmpire.GetPropertyValue(SimulationProperties.PirateEmpire.PirateReinforcementsStock);
		}
	}

	/// <summary>
	/// Created on the first call to ClientUpdatePiratePhantomGarrison.
	/// </summary>
	public Garrison PiratePhantomGarrison { get; private set; }

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		// The service is added only after the base binding completes, and UnbindServices removes
		// it before the base unbinds, in reverse order.
		serviceContainer.AddService<IPiratesManagementService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IPiratesManagementService>();
		base.UnbindServices(serviceContainer);
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		// Lairs and power levels are rebuilt in LoadGame, so fleetDatas is the only collection
		// saved here.
		serializer.SerializeElement<PirateFleetData>("FleetDatas", this.fleetDatas, "FleetData");
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		// The first PirateEmpire among the game's empires is used; it stays null if there is none.
		this.PirateEmpire = null;
		foreach (Empire empire in game.Empires)
		{
			if (empire is PirateEmpire)
			{
				this.PirateEmpire = (PirateEmpire)empire;
				break;
			}
		}
		this.powerLevels.Clear();
		IDatabase<PiratePowerLevelDefinition> database = Databases.GetDatabase<PiratePowerLevelDefinition>(false);
		if (database != null)
		{
			this.powerLevels.AddRange(database.GetValues());
			this.powerLevels.Sort((left, right) => left.MinimumPowerPointsStock.CompareTo(right.MinimumPowerPointsStock));
		}
		// The selection starts at the level the stock currently reaches.
		this.SelectedPowerLevelDefinition = this.PowerLevel;
		this.lairs.Clear();
		// The fleets a save brought back find their fleet and lairs again.
		foreach (PirateFleetData fleetData in this.fleetDatas)
		{
			fleetData.LoadGame(game);
		}
		// Without a pirate empire, LoadGame stops here and lairs stays empty.
		if (this.PirateEmpire == null)
		{
			yield break;
		}
		SimulationDescriptor descriptor;
		// The descriptor is added only while the property is absent, so loading again does not add
		// it twice. The refresh comes before BaseTurnsBeforeFleetSpawn is read so that the
		// countdown starts from the value the descriptor brings.
		if (!this.PirateEmpire.HasProperty(SimulationProperties.PirateEmpire.BaseTurnsBeforeFleetSpawn) && Databases.GetDatabase<SimulationDescriptor>(false).TryGetValue(PiratesManager.ClassPirateEmpire, out descriptor))
		{
			this.PirateEmpire.AddDescriptor(descriptor, true);
			this.PirateEmpire.Refresh(true);
			this.PirateEmpire.SetPropertyBaseValue(SimulationProperties.PirateEmpire.TurnsBeforeFleetSpawn, this.PirateEmpire.GetPropertyValue(SimulationProperties.PirateEmpire.BaseTurnsBeforeFleetSpawn));
		}
		// Lairs are the pirate empire's colonized systems that are PirateLair instances.
		foreach (ColonizedStarSystem starSystem in this.PirateEmpire.GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems)
		{
			if (starSystem is PirateLair)
			{
				this.lairs.Add((PirateLair)starSystem);
			}
		}
	}

	/// <summary>
	/// Returns the first minimum above the current level's minimum. For example, with 0, 50 and 120
	/// and a current level of 50, it returns 120. At the top level it returns that level's own
	/// minimum, and with no levels it returns 0.
	/// </summary>
	public float GetNextPowerPointsThreshold()
	{
		PiratePowerLevelDefinition powerLevel = this.PowerLevel;
		for (int index = 0; index < this.powerLevels.Count; index++)
		{
			if (this.powerLevels[index].MinimumPowerPointsStock > powerLevel.MinimumPowerPointsStock)
			{
				return this.powerLevels[index].MinimumPowerPointsStock;
			}
		}
		return (powerLevel == null) ? 0f : powerLevel.MinimumPowerPointsStock;
	}

	/// <summary>
	/// The fleets contending for the marks bought against the target empire's system on that node.
	/// </summary>
	public IEnumerable<Fleet> GetFleetsForAttack(Empire targetEmpire, StarSystemNode targetNode)
	{
		foreach (AttackSystemPirateDiplomaticAction mark in this.marksByEmpire.Values)
		{
			ColonizedStarSystem targetColony = mark.GetTargetColony();
			// A mark counts only when it targets this node and its target colony exists and
			// belongs to the given empire.
			if (mark.TargetNode != targetNode || targetColony == null || targetColony.Empire != targetEmpire)
			{
				continue;
			}
			foreach (Fleet fleet in mark.Contenders)
			{
				yield return fleet;
			}
		}
	}

	public AttackSystemPirateDiplomaticAction GetActivePirateMark(int empireIndex)
	{
		AttackSystemPirateDiplomaticAction mark;
		// When there is no mark, TryGetValue leaves the result null.
		this.marksByEmpire.TryGetValue(empireIndex, out mark);
		return mark;
	}

	public void SetActivePirateMark(int empireIndex, AttackSystemPirateDiplomaticAction mark)
	{
		// A null mark removes the entry. The event's element is then null, with the Remove action.
		if (mark != null)
		{
			this.marksByEmpire[empireIndex] = mark;
		}
		else
		{
			this.marksByEmpire.Remove(empireIndex);
		}
		if (this.MarksByEmpireCollectionChanged != null)
		{
			this.MarksByEmpireCollectionChanged(this, new CollectionChangeEventArgs((mark != null) ? CollectionChangeAction.Add : CollectionChangeAction.Remove, mark));
		}
	}

	public void TransferRelationPoints(Empire empire, float relationPoints)
	{
		float points;
		this.relationPointsByEmpire.TryGetValue(empire, out points);
		// For example, 0 then +5 gives 5, and +3 more gives 8.
		this.relationPointsByEmpire[empire] = points + relationPoints;
	}

	public void NotifyLairInvaded(Empire newOwnerEmpire)
	{
		// Lairs are kept by ownership alone: every lair whose Empire is no longer the pirate
		// empire is dropped, whoever the new owner is.
		this.lairs.RemoveAll(lair => lair.Empire != this.PirateEmpire);
	}

	public void Eliminate()
	{
		if (this.PirateEmpire != null)
		{
			this.PirateEmpire.PiratesEliminated = true;
		}
		// Lairs and marks are cleared, and listeners get a single Refresh instead of one Remove
		// per mark.
		this.lairs.Clear();
		this.marksByEmpire.Clear();
		if (this.MarksByEmpireCollectionChanged != null)
		{
			this.MarksByEmpireCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Refresh, null));
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventPirateEmpireEliminated(this.PirateEmpire));
		}
	}

	/// <summary>
	/// The pirates gain their power points, then count down to their next spawn: when it ends, each
	/// major empire that has fewer lairs against it than allowed gets a lair on the free star
	/// system nearest its start, and the lairs already standing launch their fleets.
	/// </summary>
	public void ServerEndTurn(PlayerController serverPlayerController)
	{
		// Nothing happens without a pirate empire, after elimination, or with no power levels.
		if (this.PirateEmpire == null || this.PirateEmpire.PiratesEliminated || this.powerLevels.Count == 0)
		{
			return;
		}
		// The per-turn points are added to the stock as a base value.
		this.PirateEmpire.SetPropertyBaseValue(SimulationProperties.PirateEmpire.PowerPointsStock, this.PowerPointsStock + this.PirateEmpire.GetPropertyValue(PiratesManager.PowerPointsPerTurn));
		// A mark gets a pirate fleet of the designs the pirates spawn against its target while it has none, and ends with its last turn.
		Dictionary<StaticString, int> shipAmountsByName;
		StaticString[] descriptorNames;
		int shipCount;
		foreach (AttackSystemPirateDiplomaticAction mark in this.marksByEmpire.Values)
		{
			// A mark with 1 turn or fewer left gets a termination order. Otherwise, a mark in its
			// Main state with no contenders gets a spawn order, but only when the estimate yields
			// ships.
			if (mark.RemainingTurns <= 1)
			{
				serverPlayerController.PostOrder(new OrderTerminateAttackSystemPirateDiplomaticAction(mark.Empire.Index, mark.Id));
			}
			else if (mark.ContenderCount == 0 && mark.State == EntityActionState.Main && this.TryGetEstimatedSpawn(this.PirateReinforcementsStock, out shipAmountsByName, out descriptorNames, out shipCount))
			{
				DepartmentOfDefense departmentOfDefense = this.PirateEmpire.GetAgency<DepartmentOfDefense>();
				foreach (StaticString shipDesignName in shipAmountsByName.Keys)
				{
					// Designs the estimate names but the pirate defense lacks are added on the
					// server before the spawn order is posted.
					if (DepartmentOfDefense.GetShipDesignByDefinitionName(departmentOfDefense.AvailableShipDesigns, shipDesignName) == null)
					{
						departmentOfDefense.ServerAddShipDesign(shipDesignName);
					}
				}
				serverPlayerController.PostOrder(new OrderSpawnPirateFleetForAttack(mark.Empire.Index, mark.Id, mark.TargetNode.NodePosition));
			}
		}
		// Countdown example: a value of 1 drops to 0, which resets it to the base value and
		// triggers this turn's spawns.
		int turnsBeforeFleetSpawn = this.TurnsBeforeFleetSpawn - 1;
		if (turnsBeforeFleetSpawn <= 0)
		{
			turnsBeforeFleetSpawn = (int)this.PirateEmpire.GetPropertyValue(SimulationProperties.PirateEmpire.BaseTurnsBeforeFleetSpawn);
			// The fleet order is posted only when lairs exist.
			if (this.lairs.Count > 0)
			{
				serverPlayerController.PostOrder(new OrderSpawnPirateFleets());
			}
			foreach (Empire empire in this.Game.Empires)
			{
				MajorEmpire targetEmpire = empire as MajorEmpire;
				// Skips empires that are not major empires and those that already have
				// MaximumLairsByEmpire lairs targeting them. For example, with a maximum of 2 and
				// 2 lairs already targeting an empire, it is skipped. Each empire gets at most one
				// lair order per spawn turn.
				if (targetEmpire == null || this.lairs.FindAll(lair => lair.TargetEmpireIndex == targetEmpire.Index).Count >= (int)this.PirateEmpire.GetPropertyValue(SimulationProperties.PirateEmpire.MaximumLairsByEmpire))
				{
					continue;
				}
				StarSystemNode node = this.FindLairNode(targetEmpire);
				if (node != null)
				{
					serverPlayerController.PostOrder(new OrderSpawnPirateLair(targetEmpire, node));
				}
			}
		}
		// The new countdown is stored as a base value and then refreshed.
		this.PirateEmpire.SetPropertyBaseValue(SimulationProperties.PirateEmpire.TurnsBeforeFleetSpawn, (float)turnsBeforeFleetSpawn);
		this.PirateEmpire.Refresh(false);
	}

	public void ServerTurnEnded(PlayerController serverPlayerController)
	{
	}

	public ShipDesign GetCamouflagedDesign(Ship ship)
	{
		// The camouflaged design is simply the ship's own design.
		return ship.ShipDesign;
	}

	/// <summary>
	/// The next fleet: the selected spawn of the selected power level, with each of its
	/// reinforcements, in order, that the stock still pays for.
	/// </summary>
	public bool TryGetEstimatedSpawn(float reinforcementsStock, out Dictionary<StaticString, int> shipAmountsByName, out StaticString[] descriptorNames, out int newShipCount)
	{
		// Outputs are set before any return, so a false result leaves empty values, not nulls.
		shipAmountsByName = new Dictionary<StaticString, int>();
		descriptorNames = new StaticString[0];
		newShipCount = 0;
		PiratePowerLevelDefinition powerLevel = this.SelectedPowerLevelDefinition ?? this.PowerLevel;
		if (powerLevel == null || powerLevel.FleetSpawns.Length == 0)
		{
			return false;
		}
		// The index is clamped to the last spawn. For example, index 5 with 3 spawns picks spawn
		// 2.
		PirateFleetSpawn fleetSpawn = powerLevel.FleetSpawns[Math.Min(this.nextFleetSpawnIndex, powerLevel.FleetSpawns.Length - 1)];
		List<ShipDesignDefinition> shipDesigns = new List<ShipDesignDefinition>(fleetSpawn.ShipDesignDefinitions);
		List<StaticString> descriptors = new List<StaticString>();
		for (int index = 0; index < fleetSpawn.Reinforcements.Length; index++)
		{
			PirateFleetReinforcement reinforcement = fleetSpawn.Reinforcements[index];
			// Reinforcements are taken in order and the loop stops at the first one it cannot
			// afford. For example, with a stock of 10 and costs 4, 8 and 1, it takes the first (6
			// left) and stops at 8, so the 1 is never reached.
			if (reinforcement.Cost > reinforcementsStock)
			{
				break;
			}
			reinforcementsStock -= reinforcement.Cost;
			shipDesigns.AddRange(reinforcement.ShipDesignDefinitions);
			foreach (SimulationDescriptor descriptor in reinforcement.SimulationDescriptors)
			{
				descriptors.Add(descriptor.Name);
			}
		}
		// Ships are counted by design name. For example, designs A, A and B give A:2, B:1 and a
		// ship count of 3.
		foreach (ShipDesignDefinition shipDesign in shipDesigns)
		{
			int amount;
			shipAmountsByName.TryGetValue(shipDesign.Name, out amount);
			shipAmountsByName[shipDesign.Name] = amount + 1;
		}
		descriptorNames = descriptors.ToArray();
		newShipCount = shipDesigns.Count;
		return newShipCount > 0;
	}

	public bool ServerGenerateFleetSpawnData(out Dictionary<GameEntityGUID, int> shipAmountsByGUID, out GameEntityGUID[] lairGUIDs, out GameEntityGUID[] fleetGUIDs, out GameEntityGUID[] missionGUIDs, out GameEntityGUID[] shipGUIDs, out StaticString[] descriptorNames, out StaticString missionName, out StaticString nextFleetSpawnPowerLevelName, out int nextFleetSpawnIndex)
	{
		shipAmountsByGUID = new Dictionary<GameEntityGUID, int>();
		lairGUIDs = new GameEntityGUID[0];
		fleetGUIDs = new GameEntityGUID[0];
		missionGUIDs = new GameEntityGUID[0];
		shipGUIDs = new GameEntityGUID[0];
		descriptorNames = new StaticString[0];
		missionName = StaticString.Empty;
		nextFleetSpawnPowerLevelName = StaticString.Empty;
		nextFleetSpawnIndex = 0;
		Dictionary<StaticString, int> shipAmountsByName;
		int shipCount;
		// Only lairs with a free fleet slot spawn.
		List<PirateLair> spawningLairs = this.lairs.FindAll(lair => lair.PirateFleetCount < lair.MaximumPirateFleetCount);
		if (spawningLairs.Count == 0 || !this.TryGetEstimatedSpawn(this.PirateReinforcementsStock, out shipAmountsByName, out descriptorNames, out shipCount))
		{
			return false;
		}
		DepartmentOfDefense departmentOfDefense = this.PirateEmpire.GetAgency<DepartmentOfDefense>();
		foreach (KeyValuePair<StaticString, int> shipAmount in shipAmountsByName)
		{
			// Every design name maps to a design GUID, whether the design is found or added here.
			ShipDesign shipDesign = DepartmentOfDefense.GetShipDesignByDefinitionName(departmentOfDefense.AvailableShipDesigns, shipAmount.Key) ?? departmentOfDefense.ServerAddShipDesign(shipAmount.Key);
			shipAmountsByGUID[shipDesign.GUID] = shipAmount.Value;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		lairGUIDs = spawningLairs.ConvertAll(lair => lair.GUID).ToArray();
		// One fleet GUID and one mission GUID per spawning lair. Ship GUIDs number the lairs times
		// the ship count, so 2 lairs with 5 ships each need 10. ClientSpawnFleets consumes them
		// lair by lair, then design by design.
		fleetGUIDs = gameEntityRepositoryService.GenerateGUID(spawningLairs.Count);
		missionGUIDs = gameEntityRepositoryService.GenerateGUID(spawningLairs.Count);
		shipGUIDs = gameEntityRepositoryService.GenerateGUID(spawningLairs.Count * shipCount);
		// The draw uses the level the stock reaches now, while the estimate above used the
		// selected level. The client then makes this level the selected one.
		PiratePowerLevelDefinition powerLevel = this.PowerLevel;
		if (powerLevel.FleetMissionDefinition != null)
		{
			missionName = powerLevel.FleetMissionDefinition.Name;
		}
		nextFleetSpawnPowerLevelName = powerLevel.Name;
		int totalWeight = 0;
		for (int index = 0; index < powerLevel.FleetSpawns.Length; index++)
		{
			totalWeight += powerLevel.FleetSpawns[index].Weight;
		}
		// The draw is seeded by the game turn, so the same turn gives the same draw. Here
		// nextFleetSpawnIndex is the out parameter starting at 0, not the field.
		int draw = new System.Random(this.Game.Turn).Next(Math.Max(totalWeight, 1));
		// Weighted pick. For example, weights 3, 1 and 6 give a total of 10, and a draw of 5 steps
		// past 3 (leaving 2) and past 1 (leaving 1), ending on index 2. The last spawn is taken
		// whenever the draw runs past the others.
		while (nextFleetSpawnIndex < powerLevel.FleetSpawns.Length - 1 && draw >= powerLevel.FleetSpawns[nextFleetSpawnIndex].Weight)
		{
			draw -= powerLevel.FleetSpawns[nextFleetSpawnIndex].Weight;
			nextFleetSpawnIndex++;
		}
		return true;
	}

	/// <summary>
	/// Each lair launches one fleet of the spawned ships at its node; the next spawn is then the
	/// one the server drew.
	/// </summary>
	public void ClientSpawnFleets(Dictionary<GameEntityGUID, int> shipAmountsByGUID, GameEntityGUID[] lairGUIDs, GameEntityGUID[] fleetGUIDs, GameEntityGUID[] missionGUIDs, GameEntityGUID[] shipGUIDs, StaticString[] descriptorNames, StaticString missionName, StaticString nextFleetSpawnPowerLevelName, int nextFleetSpawnIndex)
	{
		DepartmentOfDefense departmentOfDefense = this.PirateEmpire.GetAgency<DepartmentOfDefense>();
		IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		int shipIndex = 0;
		for (int index = 0; index < lairGUIDs.Length; index++)
		{
			// A lair that cannot be found is logged and skipped.
			PirateLair lair = this.lairs.Find(candidate => candidate.GUID == lairGUIDs[index]);
			if (lair == null)
			{
				Diagnostics.LogError("Could not retrieve pirate lair #{0}.", new object[] { lairGUIDs[index] });
				continue;
			}
			Fleet fleet = departmentOfDefense.CreateFleet(fleetGUIDs[index], lair.Node.NodePosition, false, null, false);
			// Descriptor names missing from the database are skipped.
			for (int descriptorIndex = 0; descriptorIndex < descriptorNames.Length; descriptorIndex++)
			{
				SimulationDescriptor descriptor;
				if (descriptorDatabase.TryGetValue(descriptorNames[descriptorIndex], out descriptor))
				{
					fleet.AddDescriptor(descriptor, false);
				}
			}
			foreach (KeyValuePair<GameEntityGUID, int> shipAmount in shipAmountsByGUID)
			{
				ShipDesign shipDesign = departmentOfDefense.AvailableShipDesigns.Find(candidate => candidate.GUID == shipAmount.Key);
				for (int count = 0; count < shipAmount.Value; count++)
				{
					// shipIndex runs across all lairs and consumes the server's ship GUIDs in
					// order.
					Ship ship = departmentOfDefense.CreateShipInGarrison(shipGUIDs[shipIndex++], shipDesign, fleet, true, true);
					ship.ComputeIndustryCost(this.PirateEmpire);
				}
			}
			fleet.Refresh(false);
			fleet.OnCompositionChanged();
			// The count checked against MaximumPirateFleetCount when the server picks spawning
			// lairs.
			lair.PirateFleetCount++;
			this.fleetDatas.Add(new PirateFleetData(fleet, nextFleetSpawnPowerLevelName, this.PirateReinforcementsStock) { OriginLair = lair });
		}
		PiratePowerLevelDefinition nextPowerLevel;
		// An unknown name leaves the previous selection in place.
		if (Databases.GetDatabase<PiratePowerLevelDefinition>(false).TryGetValue(nextFleetSpawnPowerLevelName, out nextPowerLevel))
		{
			this.SelectedPowerLevelDefinition = nextPowerLevel;
		}
		this.nextFleetSpawnIndex = nextFleetSpawnIndex;
	}

	/// <summary>
	/// The phantom garrison shows the next spawn: a fleet off the map whose ships are made again from
	/// the estimate, on the GUIDs the server gave.
	/// </summary>
	public void ClientUpdatePiratePhantomGarrison(Dictionary<StaticString, int> shipAmountsByName, GameEntityGUID fleetGUID, GameEntityGUID[] shipGUIDs, StaticString[] descriptorNames)
	{
		DepartmentOfDefense departmentOfDefense = this.PirateEmpire.GetAgency<DepartmentOfDefense>();
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		// The same fleet is reused on later calls, which then ignore fleetGUID.
		Fleet fleet = this.PiratePhantomGarrison as Fleet;
		if (fleet == null)
		{
			fleet = new Fleet(fleetGUID);
			fleet.Load();
			fleet.BaseEmpire = this.PirateEmpire;
			fleet.Empire = this.PirateEmpire;
			this.PiratePhantomGarrison = fleet;
		}
		// Ships are removed from the end and unregistered before the fleet is rebuilt.
		for (int index = fleet.Ships.Count - 1; index >= 0; index--)
		{
			Ship ship = fleet.Ships[index];
			fleet.RemoveShip(ship, false, true);
			gameEntityRepositoryService.Unregister(ship);
		}
		IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		for (int index = 0; index < descriptorNames.Length; index++)
		{
			SimulationDescriptor descriptor;
			// Descriptors are only added, and only when the fleet lacks that tag, so earlier ones
			// stay across updates.
			if (descriptorDatabase.TryGetValue(descriptorNames[index], out descriptor) && !fleet.SimulationObject.Tags.Contains(descriptor.Name))
			{
				fleet.AddDescriptor(descriptor, false);
			}
		}
		int shipIndex = 0;
		foreach (KeyValuePair<StaticString, int> shipAmount in shipAmountsByName)
		{
			ShipDesign shipDesign = DepartmentOfDefense.GetShipDesignByDefinitionName(departmentOfDefense.AvailableShipDesigns, shipAmount.Key);
			// GUIDs are consumed even when a design is missing, so later designs keep their
			// positions. For example, A:2 missing and B:1 with 3 GUIDs gives B the third GUID. The
			// loop stops when the GUIDs run out.
			for (int count = 0; count < shipAmount.Value && shipIndex < shipGUIDs.Length; count++)
			{
				GameEntityGUID shipGUID = shipGUIDs[shipIndex++];
				if (shipDesign != null)
				{
					departmentOfDefense.CreateShipInGarrison(shipGUID, shipDesign, fleet, true, true);
				}
			}
		}
		fleet.Refresh(false);
	}

	public void SpawnPirateLair(GameEntityGUID lairGUID, GameEntityGUID hangarGUID, int targetEmpireIndex, StarSystemNode starSystemNode)
	{
		PirateLair lair = this.PirateEmpire.GetAgency<DepartmentOfTheInterior>().CreatePirateLair(starSystemNode, lairGUID, hangarGUID, targetEmpireIndex);
		// The new lair joins the list, which the fleet spawn and lair limit checks read.
		this.lairs.Add(lair);
	}

	/// <summary>
	/// A pirate fleet the encounter left without ships frees its place at the lair that launched it.
	/// </summary>
	public void NotifySimplifiedEncounterApplied(Encounter encounter, List<Ship> damagedAttackerShips, List<Ship> destroyedAttackerShips, List<Ship> damagedDefenderShips, List<Ship> destroyedDefenderShips)
	{
		// Every tracked fleet is checked, not only those in this encounter, and the walk goes
		// backwards so RemoveAt keeps the remaining indices valid.
		for (int index = this.fleetDatas.Count - 1; index >= 0; index--)
		{
			Fleet fleet = this.fleetDatas[index].Fleet;
			if (fleet == null || fleet.Ships.Count == 0)
			{
				this.fleetDatas[index].Release();
				this.fleetDatas.RemoveAt(index);
			}
		}
	}

	// The free star system nearest the target empire's start: no empire's system stands on it and it is nobody's home or start.
	private StarSystemNode FindLairNode(MajorEmpire targetEmpire)
	{
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		GameNode start = positioningService.GetGameNode(this.Game.Galaxy.StartingPositions[targetEmpire.Index]);
		StarSystemNode nearest = null;
		foreach (StarSystemNode node in this.Game.Galaxy.StarSystemNodes)
		{
			if (node is SpecialNode || node.HomeSystemEmpireIndex != -1 || Array.IndexOf(this.Game.Galaxy.StartingPositions, node.NodePosition) >= 0 || new List<ColonizedStarSystem>(colonizedStarSystemRepositoryService.GetValues(node.NodePosition)).Count > 0)
			{
				continue;
			}
			// With no start node, the first eligible node is kept. On equal distances the earlier
			// node wins.
			if (nearest == null || (start != null && start.GetDistance(node) < start.GetDistance(nearest)))
			{
				nearest = node;
			}
		}
		// Null when no node qualifies, in which case no lair order is posted.
		return nearest;
	}
}
