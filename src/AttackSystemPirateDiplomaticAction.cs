/*
 * Follows a pirate mark from start to end on the client. ClientStart registers the mark on its
 * target node and with the pirates management service under the marking empire's index, and
 * ClientFinalize clears both and sends the mission report. While it runs, ClientAddContender,
 * ClientCountEncounter and ClientCountLeech gather the fleets, the battle tallies and the leeched
 * resources. ClientEndTurn prunes fleets and counts turns down. ClientPayBounty interrupts the
 * mark. Load needs SerializeElements to have read the contender GUIDs first. The binary form
 * carries only the counters and flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// A pirate mark: an empire pays the pirates to send fleets against a star system for some turns. The
/// targeted empire may pay a bounty to have it cancelled; a mark whose fleets are gone is interrupted.
/// </summary>
public class AttackSystemPirateDiplomaticAction : PirateDiplomaticAction
{
	public static readonly StaticString ActionDefinitionReference = "AttackSystemPirateAction";

	public static readonly StaticString FailureCannotAffordBounty = "PirateMarkFailureCannotAffordBounty";

	public static readonly StaticString FailureInterrupted = "PirateMarkFailureInterrupted";

	/// <summary>
	/// Parallel to missionGUIDs: entry i of that list is the mission of contender i, and
	/// ClientAddContender and Interrupt keep both in step.
	/// </summary>
	private readonly List<Fleet> contenders = new List<Fleet>();

	private readonly List<GameEntityGUID> missionGUIDs = new List<GameEntityGUID>();

	// What the contenders leeched at the target, by resource.
	private Dictionary<StaticString, float> leechedResources = new Dictionary<StaticString, float>();

	// The contenders read from a save, found again by Load.
	private List<GameEntityGUID> contenderGUIDs;

	public AttackSystemPirateDiplomaticAction(ulong entityActionID, PirateDiplomaticActionDefinition definition, Empire empire, EntityActionContext_StarSystemNode context, int duration) : base(entityActionID, definition, empire, context)
	{
		// ClientEndTurn counts this down by one each turn and stops at zero.
		this.RemainingTurns = duration;
	}

	protected AttackSystemPirateDiplomaticAction()
	{
	}

	public int RemainingTurns { get; set; }

	public bool HasBeenInterrupted { get; private set; }

	public bool BountyPaid { get; private set; }

	public int ContenderCount
	{
		get
		{
			return this.contenders.Count;
		}
	}

	public IEnumerable<Fleet> Contenders
	{
		get
		{
			return this.contenders;
		}
	}

	// The ships of the other side that the contenders' battles at the target destroyed, and those they left damaged.
	public int DestroyedShipsCount { get; private set; }

	public int DamagedShipsCount { get; private set; }

	public Dictionary<StaticString, float> LeechedResources
	{
		get
		{
			return this.leechedResources;
		}
	}

	// Given when the action terminates: the missions the contender fleets go on with.
	public GameEntityGUID[] NewMissionGUIDs { get; set; }

	public StarSystemNode TargetNode
	{
		get
		{
			EntityActionContext_StarSystemNode context = this.Context as EntityActionContext_StarSystemNode;
			return (context != null) ? context.StarSystemNode : null;
		}
	}

	public ColonizedStarSystem GetTargetColony()
	{
		StarSystemNode targetNode = this.TargetNode;
		IColonizedStarSystemRepositoryService repository = Services.GetService<IColonizedStarSystemRepositoryService>();
		ColonizedStarSystem colony;
		if (targetNode != null && repository != null && repository.TryGetColony(targetNode.NodePosition, out colony))
		{
			return colony;
		}
		return null;
	}

	/// <summary>
	/// The bounty is what the marking empire paid for the mark.
	/// </summary>
	public float GetCancelCost()
	{
		// Sums the Value of each computed cost, e.g. costs of 100 and 50 give a bounty of 150.
		float cost = 0f;
		for (int index = 0; index < this.computedCosts.Length; index++)
		{
			cost += this.computedCosts[index].Value;
		}
		return cost;
	}

	public bool CanEmpireCancelMark(Empire empire, out float cost, List<FailureInfo> failureInfos)
	{
		// The cost is set before any check, so callers get it even when cancelling fails.
		cost = this.GetCancelCost();
		// A mark that was interrupted or already bought off cannot be cancelled again; both cases
		// report FailureInterrupted.
		if (this.HasBeenInterrupted || this.BountyPaid)
		{
			if (failureInfos != null)
			{
				failureInfos.Add(new FailureInfo(AttackSystemPirateDiplomaticAction.FailureInterrupted));
			}
			return false;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = (empire != null) ? empire.GetAgency<DepartmentOfTheTreasury>() : null;
		// The cost is passed negated, as money leaving the empire's treasury; an empire without a
		// treasury agency cannot pay.
		float amount = -cost;
		if (departmentOfTheTreasury == null || !departmentOfTheTreasury.IsTransferOfResourcePossible(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, ref amount))
		{
			if (failureInfos != null)
			{
				failureInfos.Add(new FailureInfo(AttackSystemPirateDiplomaticAction.FailureCannotAffordBounty));
			}
			return false;
		}
		return true;
	}

	public void ClientAddContender(Fleet fleet, GameEntityGUID missionGUID)
	{
		// Null and duplicate fleets are ignored, so a fleet keeps the mission it was first added
		// with.
		if (fleet == null || this.contenders.Contains(fleet))
		{
			return;
		}
		this.contenders.Add(fleet);
		this.missionGUIDs.Add(missionGUID);
	}

	/// <summary>
	/// The marks running against the empires' targets.
	/// </summary>
	public static IEnumerable<AttackSystemPirateDiplomaticAction> GetActiveMarks()
	{
		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		Game game = Game.GetGame() as Game;
		// The service and game checks sit in the loop condition, so if either is missing the
		// sequence is empty; the index is an empire index, as ClientStart registers it.
		for (int index = 0; piratesManagementService != null && game != null && index < game.Empires.Length; index++)
		{
			AttackSystemPirateDiplomaticAction mark = piratesManagementService.GetActivePirateMark(index);
			if (mark != null)
			{
				yield return mark;
			}
		}
	}

	/// <summary>
	/// A battle reported at the target where a contender fought: the opposing ships destroyed and damaged count.
	/// </summary>
	public void ClientCountEncounter(Encounter encounter)
	{
		// Only battles whose orbit is at the target's node position are counted.
		if (encounter.Orbit == null || this.TargetNode == null || encounter.Orbit.NodePosition != this.TargetNode.NodePosition)
		{
			return;
		}
		foreach (EncounterGroup group in encounter.Groups)
		{
			EncounterGroup enemyGroup = encounter.GetEnemyGroup(group.Index);
			// A group counts when any of its contenders holds a garrison that is one of this
			// mark's fleets; its opposing group's non-hero ships are then tallied.
			if (enemyGroup == null || !group.Contenders.Exists(contender => Array.Exists(contender.Garrisons, garrison => this.contenders.Contains(garrison.Garrison as Fleet))))
			{
				continue;
			}
			foreach (EncounterShip encounterShip in enemyGroup.GetNonHeroEncounterShips())
			{
				// A destroyed ship counts as destroyed only; a surviving ship counts as damaged
				// when its health is below its maximum, and a ship at full health counts in
				// neither.
				if (encounterShip.Status == EncounterEntityStatus.Destroyed)
				{
					this.DestroyedShipsCount++;
				}
				else if (encounterShip.GetPropertyValue(SimulationProperties.Ship.Health) < encounterShip.GetPropertyValue(SimulationProperties.Ship.MaximumHealth))
				{
					this.DamagedShipsCount++;
				}
			}
		}
	}

	/// <summary>
	/// A contender took resources from the target.
	/// </summary>
	public void ClientCountLeech(Fleet fleet, StaticString resourceName, float amount)
	{
		// Only leeches by a contender standing at the target's node position count.
		if (!this.contenders.Contains(fleet) || this.TargetNode == null || fleet.NodePosition != this.TargetNode.NodePosition)
		{
			return;
		}
		float leeched;
		// A missing resource leaves leeched at 0, so leeches of 30 then 20 store 30, then 50.
		this.leechedResources.TryGetValue(resourceName, out leeched);
		this.leechedResources[resourceName] = leeched + amount;
	}

	/// <summary>
	/// The bounty was paid: the mark stops and its fleets stand down.
	/// </summary>
	public void ClientPayBounty()
	{
		// BountyPaid is set before Interrupt, so a bought-off mark has both flags set.
		this.BountyPaid = true;
		this.Interrupt();
	}

	protected override void ClientStart()
	{
		base.ClientStart();
		this.TargetNode.ActivePirateMark = this;
		Services.GetService<IPiratesManagementService>().SetActivePirateMark(this.Empire.Index, this);
	}

	protected override void ClientFinalize()
	{
		base.ClientFinalize();
		// The node is cleared only if this mark still holds it, so another mark set on the node
		// since is kept.
		if (this.TargetNode.ActivePirateMark == this)
		{
			this.TargetNode.ActivePirateMark = null;
		}
		Services.GetService<IPiratesManagementService>().SetActivePirateMark(this.Empire.Index, null);
		// The marking empire gets the mission's report: ended, interrupted or its bounty paid.
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventPirateMissionReport(this.Empire, this.TargetNode, this));
		}
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		// Contenders that are null or destroyed are dropped before the turn count goes down.
		this.contenders.RemoveAll(fleet => fleet == null || fleet.IsDestroyed);
		if (this.RemainingTurns > 0)
		{
			this.RemainingTurns--;
		}
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		// A loaded mark finds its fleets again and marks its target as it did when it started.
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		// Copied and cleared because ClientAddContender appends to missionGUIDs; re-adding only
		// the fleets found keeps both lists aligned.
		List<GameEntityGUID> missionGUIDs = new List<GameEntityGUID>(this.missionGUIDs);
		this.missionGUIDs.Clear();
		// The loop stops at the shorter of the two saved lists, and GUIDs that no longer resolve
		// to a fleet are skipped together with their missions.
		for (int index = 0; this.contenderGUIDs != null && index < this.contenderGUIDs.Count && index < missionGUIDs.Count; index++)
		{
			IGameEntity fleet;
			if (gameEntityRepositoryService.TryGetValue(this.contenderGUIDs[index], out fleet) && fleet is Fleet)
			{
				this.ClientAddContender((Fleet)fleet, missionGUIDs[index]);
			}
		}
		// The saved GUIDs serve only this rebuild and are dropped after it.
		this.contenderGUIDs = null;
		// Only a mark still in its main state takes back its place on the node and with the
		// service.
		if (this.State == EntityActionState.Main && this.TargetNode != null)
		{
			this.TargetNode.ActivePirateMark = this;
			Services.GetService<IPiratesManagementService>().SetActivePirateMark(this.Empire.Index, this);
		}
		return true;
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.RemainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", this.RemainingTurns);
		this.HasBeenInterrupted = serializer.SerializeAttribute<bool>("HasBeenInterrupted", this.HasBeenInterrupted);
		this.BountyPaid = serializer.SerializeAttribute<bool>("BountyPaid", this.BountyPaid);
		this.DestroyedShipsCount = serializer.SerializeAttribute<int>("DestroyedShipsCount", this.DestroyedShipsCount);
		this.DamagedShipsCount = serializer.SerializeAttribute<int>("DamagedShipsCount", this.DamagedShipsCount);
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// When writing, the fleets are turned into GUIDs; the value returned is kept for Load to
		// resolve into fleets.
		this.contenderGUIDs = serializer.SerializeElement<GameEntityGUID>("Contenders", this.contenders.ConvertAll(fleet => fleet.GUID), "GUID");
		serializer.SerializeElement<GameEntityGUID>("MissionGUIDs", this.missionGUIDs, "GUID");
		// Assigned from the serializer so that a read replaces the dictionary with the saved one.
		this.leechedResources = serializer.SerializeElement<StaticString, float>("LeechedResources", this.leechedResources);
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		// These five values follow the base data in this order, and Deserialize must read them in
		// the same order.
		writer.Write(this.RemainingTurns);
		writer.Write(this.HasBeenInterrupted);
		writer.Write(this.BountyPaid);
		writer.Write(this.DestroyedShipsCount);
		writer.Write(this.DamagedShipsCount);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		this.RemainingTurns = reader.ReadInt32();
		this.HasBeenInterrupted = reader.ReadBoolean();
		this.BountyPaid = reader.ReadBoolean();
		this.DestroyedShipsCount = reader.ReadInt32();
		this.DamagedShipsCount = reader.ReadInt32();
	}

	private void Interrupt()
	{
		// Set first, so CanEmpireCancelMark refuses the mark from here on; contenders and missions
		// are cleared together before the action terminates.
		this.HasBeenInterrupted = true;
		this.contenders.Clear();
		this.missionGUIDs.Clear();
		this.TerminateAction();
	}
}
