/*
 * Declares the game-wide hacking service. It queries per-empire operations, programs, viewers,
 * beacons and backdoors, plus defense encounters at each node, by empire, node, lane or GUID. It
 * changes them through start, reroute, terminate, cancel, create and destroy calls. Turn hooks are
 * split into server and client sets, and traitor gains and thresholds form their own group of
 * queries.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

public interface IHackingService : IService
{
	/// <summary>
	/// There is one collection-change event for each kind: operations, programs, viewers, defense
	/// encounters, beacons and backdoors. Rerouting and traitor-gain refresh use plain EventHandler
	/// events.
	/// </summary>
	event CollectionChangeEventHandler HackingOperationsCollectionChanged;
	event CollectionChangeEventHandler HackingProgramsCollectionChanged;
	event CollectionChangeEventHandler HackingViewersCollectionChanged;
	event CollectionChangeEventHandler DefenseHackingProgramEncountersCollectionChanged;
	event CollectionChangeEventHandler HackingBeaconsCollectionChanged;
	event CollectionChangeEventHandler HackingBackdoorsCollectionChanged;
	event EventHandler HackingOperationRerouted;
	event EventHandler TraitorsGainsRefreshed;

	bool IsHackingAvailable { get; }

	IEnumerable<HackingOperation> GetHackingOperationsThroughNode(NodePosition nodePosition);

	/// <summary>
	/// Unlike GetHackingOperationsThroughNode, this narrows the result by Empire and takes an
	/// onlyIfReached flag, false by default.
	/// </summary>
	IEnumerable<HackingOperation> GetEmpireHackingOperationsThroughNode(Empire empire, NodePosition nodePosition, bool onlyIfReached = false);

	ReadOnlyCollection<HackingOperation> GetEmpireHackingOperations(Empire empire);

	int GetEmpireRegularHackingOperationsCount(Empire empire);

	ReadOnlyCollection<HackingProgram> GetEmpireHackingPrograms(Empire empire);

	ReadOnlyCollection<DefenseHackingProgramEncounter> GetDefenseHackingProgramEncounters(NodePosition nodePosition);

	ReadOnlyCollection<HackingViewer> GetEmpireHackingViewers(Empire empire);

	ReadOnlyCollection<HackingBeacon> GetEmpireHackingBeacons(Empire empire);

	HackingOperation GetHackingOperationByGUID(GameEntityGUID guid);

	HackingProgram GetHackingProgramByGUID(GameEntityGUID guid);

	HackingOperation FindFirstOperationReachingNode(Empire empire, NodePosition position);

	IEnumerable<HackingOperation> FindOperationsHackingNode(NodePosition position);

	/// <summary>
	/// Takes the main operation's GUID and a list from the caller. The void return leaves that list
	/// as the only output, as with the other Fill methods.
	/// </summary>
	void FillTracingOperations(GameEntityGUID mainOperationGUID, List<HackingOperation> tracingOperations);

	/// <summary>
	/// The single form is keyed by traced GUID and Empire; GetTraceOperations drops the Empire and
	/// returns an IEnumerable.
	/// </summary>
	HackingOperation GetTraceOperation(GameEntityGUID tracedOperationGUID, Empire empire);

	IEnumerable<HackingOperation> GetTraceOperations(GameEntityGUID tracedOperationGUID);

	/// <summary>
	/// Server hooks take the server PlayerController. Only ServerEndTurn returns an IEnumerator for
	/// the caller to iterate, and the client begin, update and end hooks take no arguments.
	/// </summary>
	void ServerBeginTurn(PlayerController serverPlayerController);

	IEnumerator ServerEndTurn(PlayerController serverPlayerController);

	void ClientBeginTurn();

	void ClientUpdate();

	void ClientEndTurn();

	/// <summary>
	/// The caller supplies the new operation's GUID, along with start, target, node path and a
	/// traced-operation GUID.
	/// </summary>
	HackingOperation StartHackingOperation(GameEntityGUID guid, IHackingOperationStart start, IHackingOperationTarget target, NodePosition[] nodePositions, GameEntityGUID tracedOperationGUID);

	void RerouteHackingOperation(HackingOperation operation, NodePosition[] newPositions, IHackingOperationTarget newTarget);

	void TerminateHackingOperation(HackingOperation operation);

	void CancelHackingOperation(HackingOperation operation);

	void SwapOperationsTarget(IHackingOperationTarget previousTarget, IHackingOperationTarget newTarget);

	void NotifyHackingOperationReachedNode(HackingOperation operation, GameNode gameNode);

	void NotifyHackingOperationLeftNode(HackingOperation operation, NodePosition nodePosition);

	void NotifyHackingOperationsCollectionRefreshed(HackingOperation operation);

	/// <summary>
	/// The lane is given by its two end nodes. The GUIDs go into the caller's list, and onlyMine
	/// narrows which operations count.
	/// </summary>
	void FillHackingOperationsPassingThroughLane(NodePosition firstNode, NodePosition secondNode, List<GameEntityGUID> hackingOperations, bool onlyMine);

	HackingProgram StartHackingProgram(GameEntityGUID guid, HackingProgramDefinition definition, Empire initiator, IHackingProgramTarget target, HackingProgramContext context);

	void TerminateHackingProgram(HackingProgram program);

	void CancelHackingProgram(HackingProgram program);

	void AddDefenseHackingProgramEncounter(NodePosition nodePosition, HackingOperation breachingOperation, DefenseHackingProgram breachedProgram);

	/// <summary>
	/// Backdoor creation and viewer placement identify the empire by int index.
	/// DestroyHackingOperationBackdoor instead takes an Empire instigator and a silent flag that
	/// defaults to false.
	/// </summary>
	HackingOperationBackdoor CreateHackingOperationBackdoor(GameEntityGUID backdoorGUID, int empireIndex, NodePosition nodePosition);

	void DestroyHackingOperationBackdoor(HackingOperationBackdoor backdoor, Empire instigator, bool silent = false);

	IEnumerable<HackingOperationBackdoor> GetBackdoors(NodePosition position);

	IEnumerable<HackingOperationBackdoor> GetEmpireBackdoors(Empire empire);

	bool TryGetBackdoor(Empire empire, NodePosition position, out HackingOperationBackdoor backdoor);

	void PlaceHackingViewer(GameEntityGUID guid, int empireIndex, NodePosition position);

	void RemoveHackingViewer(HackingViewer viewer);

	void GetRandomPiratePrograms(out Cyrotor.StaticString offenseProgram, out Cyrotor.StaticString defenseProgram);

	int EstimateHackingOperationDuration(IHackingOperationStart start, NodePosition[] positions);

	void FillHackingOperationRenderingInfos(Empire playerEmpire, List<HackingOperationRenderingInfo> hackingOperationRenderingInfos);

	/// <summary>
	/// The allocation is passed in by the caller; ComputeBeaconProcessingPowerAllocation returns a
	/// per-empire float of the same kind.
	/// </summary>
	HackingBeacon CreateHackingBeacon(GameEntityGUID guid, int empireIndex, NodePosition position, int creationTurn, float processingPowerAllocation);

	void DestroyHackingBeacon(HackingBeacon beacon);

	void DestroyAllHackingBeacons(Empire empire);

	float ComputeBeaconProcessingPowerAllocation(Empire empire);

	bool CanBeaconBePlacedOnNode(Empire empire, GameNode node, List<FailureInfo> failureInfos = null);

	void RefreshTraitorsResources();

	void NotifyTraitorsChanged();

	/// <summary>
	/// One overload takes a single empire index and the other a pair, and both return a
	/// StaticString-to-float dictionary. GetNextTraitorsThreshold takes the same pair.
	/// </summary>
	Dictionary<Cyrotor.StaticString, float> GetTraitorsGains(int empireIndex);

	Dictionary<Cyrotor.StaticString, float> GetTraitorsGains(int empireIndex, int secondEmpireIndex);

	int GetNextTraitorsThreshold(int empireIndex, int secondEmpireIndex);

	IEnumerable<TraitorBonusThresholdDefinition> GetTraitorBonusThresholds();

	void TransformTraitorsIntoSuperPopulation(ColonizedStarSystem targetSystem, Empire empire, int count);

	/// <summary>
	/// Both methods go from an active Empire and a StarSystemNode to the start or target interface
	/// that StartHackingOperation takes.
	/// </summary>
	IHackingOperationStart GetHackingOperationStart(Empire activeEmpire, StarSystemNode starSystemNode);

	IHackingOperationTarget GetHackingOperationTarget(Empire activeEmpire, StarSystemNode starSystemNode);

	bool HackingOperationTargetHasAvailableOutcomes(Empire empire, IHackingOperationTarget target);
}
