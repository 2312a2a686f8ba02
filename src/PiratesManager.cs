using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// The pirates of the game: their empire, lairs and the marks bought against the empires' systems.
/// A game without a pirate empire has no lairs, no marks and spawns no fleet.
/// </summary>
public class PiratesManager : GameAncillary, IPiratesManagementService
{
	private readonly List<PirateLair> lairs = new List<PirateLair>();

	private readonly Dictionary<int, AttackSystemPirateDiplomaticAction> marksByEmpire = new Dictionary<int, AttackSystemPirateDiplomaticAction>();

	private readonly Dictionary<Empire, float> relationPointsByEmpire = new Dictionary<Empire, float>();

	public event CollectionChangeEventHandler MarksByEmpireCollectionChanged;

	public PirateEmpire PirateEmpire { get; private set; }

	public PiratePowerLevelDefinition PowerLevel { get; private set; }

	public PiratePowerLevelDefinition SelectedPowerLevelDefinition { get; private set; }

	public List<PirateLair> Lairs
	{
		get
		{
			return this.lairs;
		}
	}

	public int TurnsBeforeFleetSpawn { get; private set; }

	public float PowerPointsStock { get; private set; }

	public float PirateReinforcementsStock { get; private set; }

	public Garrison PiratePhantomGarrison { get; private set; }

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IPiratesManagementService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IPiratesManagementService>();
		base.UnbindServices(serviceContainer);
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		this.PirateEmpire = null;
		foreach (Empire empire in game.Empires)
		{
			if (empire is PirateEmpire)
			{
				this.PirateEmpire = (PirateEmpire)empire;
				break;
			}
		}
	}

	public float GetNextPowerPointsThreshold()
	{
		return 0f;
	}

	public IEnumerable<Fleet> GetFleetsForAttack(Empire targetEmpire, StarSystemNode targetNode)
	{
		yield break;
	}

	public AttackSystemPirateDiplomaticAction GetActivePirateMark(int empireIndex)
	{
		AttackSystemPirateDiplomaticAction mark;
		this.marksByEmpire.TryGetValue(empireIndex, out mark);
		return mark;
	}

	public void TransferRelationPoints(Empire empire, float relationPoints)
	{
		float points;
		this.relationPointsByEmpire.TryGetValue(empire, out points);
		this.relationPointsByEmpire[empire] = points + relationPoints;
	}

	public void NotifyLairInvaded(Empire newOwnerEmpire)
	{
	}

	public void Eliminate()
	{
		if (this.PirateEmpire != null)
		{
			this.PirateEmpire.PiratesEliminated = true;
		}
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

	public void ServerEndTurn(PlayerController serverPlayerController)
	{
	}

	public void ServerTurnEnded(PlayerController serverPlayerController)
	{
	}

	public ShipDesign GetCamouflagedDesign(Ship ship)
	{
		return ship.ShipDesign;
	}

	public bool TryGetEstimatedSpawn(float reinforcementsStock, out Dictionary<StaticString, int> shipAmountsByName, out StaticString[] descriptorNames, out int newShipCount)
	{
		shipAmountsByName = new Dictionary<StaticString, int>();
		descriptorNames = new StaticString[0];
		newShipCount = 0;
		return false;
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
		return false;
	}

	public void ClientSpawnFleets(Dictionary<GameEntityGUID, int> shipAmountsByGUID, GameEntityGUID[] lairGUIDs, GameEntityGUID[] fleetGUIDs, GameEntityGUID[] missionGUIDs, GameEntityGUID[] shipGUIDs, StaticString[] descriptorNames, StaticString missionName, StaticString nextFleetSpawnPowerLevelName, int nextFleetSpawnIndex)
	{
	}

	public void ClientUpdatePiratePhantomGarrison(Dictionary<StaticString, int> shipAmountsByName, GameEntityGUID fleetGUID, GameEntityGUID[] shipGUIDs, StaticString[] descriptorNames)
	{
	}

	public void SpawnPirateLair(GameEntityGUID lairGUID, GameEntityGUID hangarGUID, int targetEmpireIndex, StarSystemNode starSystemNode)
	{
	}

	public void NotifySimplifiedEncounterApplied(Encounter encounter, List<Ship> damagedAttackerShips, List<Ship> destroyedAttackerShips, List<Ship> damagedDefenderShips, List<Ship> destroyedDefenderShips)
	{
	}
}
