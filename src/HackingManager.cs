/*
 * Keeps every empire's hacking entities (operations, programs, backdoors, beacons and viewers) in
 * per-empire lists keyed by empire index, and hands callers read-only views over those lists.
 * Create and destroy methods keep four things in step: each list, the empire's hacking simulation
 * object, the entity repository and the collection-changed events. LoadGame must run after
 * serialization has filled the lists: it creates whatever is missing, loads and registers each
 * entity, and builds the read-only views and the traitor tables. On the server, ServerBeginTurn
 * and the ServerEndTurn coroutine launch computer-driven operations and defense programs and force
 * outcomes; on each client, the Client methods advance operations and programs and recompute
 * traitor gains when they are flagged dirty.
 */
#define ENABLE_DIAGNOSTICS
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Test;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;

/// <summary>
/// Save version 6. SerializeElements reads each later collection only when the stored version is at
/// or above that collection's number, and InitializeIFN creates whatever a lower version did not
/// provide.
/// </summary>
[SerializationVersion(6u)]
public class HackingManager : GameAncillary, IHackingService, IService
{
	/// <summary>
	/// Scratch list of chosen target colonies, reused by ServerStartPVEOperationsIFN and cleared at
	/// the end of each of its calls.
	/// </summary>
	private List<ColonizedStarSystem> targetCache = new List<ColonizedStarSystem>();

	/// <summary>
	/// Scratch list of candidate start systems (minor home systems and pirate lairs) for the same
	/// method, also cleared at the end of each call.
	/// </summary>
	private List<ColonizedStarSystem> startCache = new List<ColonizedStarSystem>();

	/// <summary>
	/// Registry key of the formula text that ComputeBeaconProcessingPowerAllocation tokenizes and
	/// then evaluates with the empire bound as "Empire".
	/// </summary>
	public static readonly StaticString ProcessingPowerFormulaRegistryKey = new StaticString("Gameplay/Hacking/BeaconProcessingPowerAllocation");

	/// <summary>
	/// Registry key of a ';'-separated list of special-node categories on which
	/// CanBeaconBePlacedOnNode refuses a beacon.
	/// </summary>
	public static readonly StaticString BeaconForbiddenSpecialNodeCategoriesRegistryKey = new StaticString("Gameplay/Hacking/BeaconForbiddenSpecialNodeCategories");

	/// <summary>
	/// Registry key of the turn from which ServerBeginTurn starts PVE operations and defense
	/// programs; LoadGame scales the value by a game-speed multiplier.
	/// </summary>
	private static readonly StaticString PVEHackingUnlockTurnRegistryKey = new StaticString("Gameplay/Hacking/MinorAndPirateHackingUnlockTurn");

	/// <summary>
	/// Name of the descriptor that InitializeIFN gives to each per-empire hacking simulation
	/// object.
	/// </summary>
	private static readonly StaticString HackingSimulationObjectClass = new StaticString("ClassHacking");

	/// <summary>
	/// One context shared by all instances, so every use locks on it and clears it before
	/// registering new variables.
	/// </summary>
	private static InterpreterContext interpreterContext = new InterpreterContext();

	/// <summary>
	/// Turn from which PVE hacking begins. It stays -1 until LoadGame reads the registry, and any
	/// value not above the current turn lets PVE run.
	/// </summary>
	private int pveHackingUnlockTurn = -1;

	/// <summary>
	/// Backdoors owned by each empire, keyed by empire index. InitializeIFN creates one list per
	/// empire, and the create and destroy methods index into these lists directly.
	/// </summary>
	private Dictionary<int, List<HackingOperationBackdoor>> hackingBackdoorsByEmpireIndex;

	/// <summary>
	/// Beacons owned by each empire. They are serialized from version 6 and otherwise created empty
	/// in InitializeIFN.
	/// </summary>
	private Dictionary<int, List<HackingBeacon>> hackingBeaconsByEmpireIndex;

	/// <summary>
	/// Read-only views over the beacon lists, rebuilt in LoadGame. They wrap the same lists, so
	/// later additions and removals show through them.
	/// </summary>
	private Dictionary<int, ReadOnlyCollection<HackingBeacon>> readOnlyHackingBeaconsByEmpireIndex;

	/// <summary>
	/// Reverse Polish tokens of the processing-power formula, parsed on first use. They stay null
	/// while tokenization keeps throwing.
	/// </summary>
	private object[] processingPowerFormulaTokens;

	/// <summary>
	/// Categories read from the registry in LoadGame; CanBeaconBePlacedOnNode expects this array to
	/// be set.
	/// </summary>
	private StaticString[] forbiddenSpecialCategories;

	/// <summary>
	/// Move step reused by EstimateHackingOperationDuration, together with the node step below.
	/// Both are rebound to each hop so an estimate does not build a new step pair per hop, and both
	/// are released in Releasing.
	/// </summary>
	private MoveHackingOperationStep cachedMoveStep;

	private NodeHackingOperationStep cachedNodeStep;

	/// <summary>
	/// Main store of live operations, serialized in every version. Trace operations are kept here
	/// too and are told apart by IsTraceOperation.
	/// </summary>
	private Dictionary<int, List<HackingOperation>> hackingOperationsByEmpireIndex;

	/// <summary>
	/// Read-only views over the operation lists, built in LoadGame; most lookups iterate these
	/// views.
	/// </summary>
	private Dictionary<int, ReadOnlyCollection<HackingOperation>> readOnlyHackingOperationsByEmpireIndex;

	/// <summary>
	/// Queue of offense program names for pirate lairs. GetRandomPiratePrograms takes the head and
	/// reshuffles the list when only one entry is left, so the queue never empties.
	/// </summary>
	private List<StaticString> pirateOffensePrograms;

	/// <summary>
	/// Defense counterpart of the queue above, consumed in the same call.
	/// </summary>
	private List<StaticString> pirateDefensePrograms;

	/// <summary>
	/// Encounters between defense programs and operations, grouped by node. An operation's entries
	/// are deleted when the operation is removed.
	/// </summary>
	private Dictionary<NodePosition, List<DefenseHackingProgramEncounter>> defenseHackingProgramEncounters = new Dictionary<NodePosition, List<DefenseHackingProgramEncounter>>();

	/// <summary>
	/// Read-only views of the encounter lists, keyed by the node position cast to int. They are
	/// rebuilt on load and created along with each new node list.
	/// </summary>
	private Dictionary<int, ReadOnlyCollection<DefenseHackingProgramEncounter>> readOnlyDefenseHackingProgramEncounters = new Dictionary<int, ReadOnlyCollection<DefenseHackingProgramEncounter>>();

	/// <summary>
	/// Shuffled queue of PVE outcome names for each major empire. ServerPickPVEOutcomeForOperation
	/// consumes the head and refills the queue when only one entry is left.
	/// </summary>
	private Dictionary<int, List<StaticString>> pveOutcomesByEmpireIndex;

	/// <summary>
	/// Foreign-affairs departments of the minor and pirate empires whose relation-change event
	/// LoadGame subscribed to; Releasing uses this list to unsubscribe.
	/// </summary>
	private List<DepartmentOfForeignAffairs> registeredToForeignAffairs;

	/// <summary>
	/// Programs started by each empire, keyed by the initiator's index.
	/// </summary>
	private Dictionary<int, List<HackingProgram>> hackingProgramsByEmpireIndex;

	/// <summary>
	/// Read-only views over the program lists, built in LoadGame.
	/// </summary>
	private Dictionary<int, ReadOnlyCollection<HackingProgram>> readOnlyHackingProgramsByEmpireIndex;

	/// <summary>
	/// Per major empire, the diplomacy simulation object on which RefreshTraitorsResources writes
	/// the summed gains properties.
	/// </summary>
	private SimulationObject[] diplomacySimulationObjects;

	/// <summary>
	/// Entry [i][j] is empire i's diplomatic simulation object towards empire j. The diagonal stays
	/// null, and every loop over this table skips it.
	/// </summary>
	private SimulationObjectWrapper[][] relationSimulationObjectWrappers;

	/// <summary>
	/// Threshold definitions sorted by Count from highest to lowest, so the first entry whose Count
	/// is not above a traitor count is the highest threshold reached.
	/// </summary>
	private TraitorBonusThresholdDefinition[] traitorBonusThresholdDefinitions;

	/// <summary>
	/// Per major empire, its intelligence department, which is asked for the traitor count towards
	/// each other major empire.
	/// </summary>
	private DepartmentOfIntelligence[] departmentsOfIntelligence;

	/// <summary>
	/// Entry [l][m] holds the resource gains empire l draws from empire m through traitors;
	/// RefreshTraitorsResources rebuilds it.
	/// </summary>
	private Dictionary<StaticString, float>[][] traitorGainsByEmpireIndex;

	/// <summary>
	/// Per major empire, the sum of the gains above over all other empires, keyed by resource name.
	/// </summary>
	private Dictionary<StaticString, float>[] totalTraitorGains;

	/// <summary>
	/// Every gains property named by any threshold's transferred resources. LoadGame collects them
	/// so RefreshTraitorsResources can zero them all before summing.
	/// </summary>
	private List<StaticString> traitorBonusProperties = new List<StaticString>();

	/// <summary>
	/// Set by NotifyTraitorsChanged, LoadGame and ClientBeginTurn. ClientUpdate clears it and runs
	/// RefreshTraitorsResources once.
	/// </summary>
	private bool traitorsDirty;

	/// <summary>
	/// Hacking viewers owned by each empire. They are registered with the repository but not
	/// attached to the hacking simulation object.
	/// </summary>
	private Dictionary<int, List<HackingViewer>> hackingViewersByEmpireIndex;

	/// <summary>
	/// Read-only views over the viewer lists, built in LoadGame.
	/// </summary>
	private Dictionary<int, ReadOnlyCollection<HackingViewer>> readOnlyHackingViewersByEmpireIndex;

	/// <summary>
	/// Raised by the backdoor create and destroy methods with Add or Remove and the backdoor as the
	/// element.
	/// </summary>
	public event CollectionChangeEventHandler HackingBackdoorsCollectionChanged;

	private IGameEntityRepositoryService gameEntityRepositoryService;

	private IPiratesManagementService piratesManagementService;

	/// <summary>
	/// Whether this session is the host. BindServices reads it, and it decides whether the
	/// server-side detection handler runs.
	/// </summary>
	private bool isHosting;

	/// <summary>
	/// One simulation object per empire, attached under the empire's own simulation object by
	/// InitializeIFN. Backdoors, beacons and programs become its children, which is why creating or
	/// removing them refreshes the empire.
	/// </summary>
	private Dictionary<int, SimulationObject> hackingSimulationObjectsByEmpireIndex;

	/// <summary>
	/// Order posted by ServerEndTurn and waited on frame by frame;
	/// OnForceOperationOutcomeOrderProcessed sets it back to null.
	/// </summary>
	private OrderSelectHackingOperationOutcome pendingForcedOutcomeOrder;

	/// <summary>
	/// Scratch list of empire indices, used as a small set by NotifyHackingOperationReachedNode and
	/// RefreshTraitorsResources; each clears it before returning.
	/// </summary>
	private List<int> empireIndexCache = new List<int>();

	/// <summary>
	/// Last turn seen by ClientBeginTurn and, below, by ServerBeginTurn. Both are serialized so a
	/// reload within the same turn does not repeat the once-per-turn work.
	/// </summary>
	private int clientCurrentTurn = -1;

	private int serverCurrentTurn = -1;

	/// <summary>
	/// Completed major-empire operations that ServerEndTurn still has to resolve.
	/// </summary>
	private List<HackingOperation> completedOperationsCache = new List<HackingOperation>();

	/// <summary>
	/// Reused buffer filled by the population-loss gain calculation in
	/// TransformTraitorsIntoSuperPopulation.
	/// </summary>
	private Dictionary<StaticString, float> resourcesGainCache = new Dictionary<StaticString, float>();

	/// <summary>
	/// Set in LoadGame from the downloadable-content service. When it is false, ServerBeginTurn
	/// does nothing.
	/// </summary>
	private bool isDownloadableContentShared;

	public event CollectionChangeEventHandler HackingViewersCollectionChanged;

	public bool IsHackingAvailable
	{
		get
		{
			return this.isDownloadableContentShared;
		}
	}

	/// <summary>
	/// Builds, loads and records a backdoor for the empire, then adds it to that empire's hacking
	/// simulation object and the entity repository before raising the Add event. The per-empire
	/// list must already exist; InitializeIFN creates one for every index below the empire count.
	/// </summary>
	public HackingOperationBackdoor CreateHackingOperationBackdoor(GameEntityGUID backdoorGUID, int empireIndex, NodePosition nodePosition)
	{
		HackingOperationBackdoor hackingOperationBackdoor = new HackingOperationBackdoor(backdoorGUID, empireIndex, nodePosition, base.Game.EmpiresCount);
		hackingOperationBackdoor.LoadGame(base.Game);
		Game.AssertNotNull(this.hackingBackdoorsByEmpireIndex);
		Game.AssertNotNull(this.hackingBackdoorsByEmpireIndex[empireIndex]);
		this.hackingBackdoorsByEmpireIndex[empireIndex].Add(hackingOperationBackdoor);
		this.hackingSimulationObjectsByEmpireIndex[empireIndex].AddChild(hackingOperationBackdoor);
		this.gameEntityRepositoryService.Register(hackingOperationBackdoor);
		if (this.HackingBackdoorsCollectionChanged != null)
		{
			this.HackingBackdoorsCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, hackingOperationBackdoor));
		}
		return hackingOperationBackdoor;
	}

	/// <summary>
	/// Undoes the creation in reverse order, raising Remove before the backdoor is unregistered and
	/// disposed. Unless silent is set, the owner gets a lost event and the instigator a destroyed
	/// event, both built while the backdoor is still intact.
	/// </summary>
	public void DestroyHackingOperationBackdoor(HackingOperationBackdoor backdoor, Empire instigator, bool silent = false)
	{
		this.hackingBackdoorsByEmpireIndex[backdoor.Empire.Index].Remove(backdoor);
		this.hackingSimulationObjectsByEmpireIndex[backdoor.Empire.Index].RemoveChild(backdoor);
		if (this.HackingBackdoorsCollectionChanged != null)
		{
			this.HackingBackdoorsCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, backdoor));
		}
		if (!silent)
		{
			IEventService service = Services.GetService<IEventService>();
			Game.AssertNotNull(service);
			service.Notify(new EventHackingOperationBackdoorLost(backdoor.Empire, instigator, backdoor.GameNode, backdoor));
			service.Notify(new EventHackingOperationBackdoorDestroyed(instigator, backdoor.Empire, backdoor.GameNode, backdoor));
		}
		this.gameEntityRepositoryService.Unregister(backdoor);
		backdoor.Dispose();
	}

	/// <summary>
	/// Lazily yields the backdoors of every empire that sit on the node; the search only runs as
	/// the result is enumerated.
	/// </summary>
	public IEnumerable<HackingOperationBackdoor> GetBackdoors(NodePosition position)
	{
		foreach (KeyValuePair<int, List<HackingOperationBackdoor>> empireBackdoors in this.hackingBackdoorsByEmpireIndex)
		{
			List<HackingOperationBackdoor> backdoors = empireBackdoors.Value;
			for (int i = 0; i < backdoors.Count; i++)
			{
				HackingOperationBackdoor backdoor = backdoors[i];
				if (backdoor.NodePosition == position)
				{
					yield return backdoor;
				}
			}
		}
	}

	/// <summary>
	/// Yields over the empire's live list. The empire's index must be a key in the dictionary, or
	/// the lookup throws.
	/// </summary>
	public IEnumerable<HackingOperationBackdoor> GetEmpireBackdoors(Empire empire)
	{
		foreach (HackingOperationBackdoor backdoor in this.hackingBackdoorsByEmpireIndex[empire.Index])
		{
			yield return backdoor;
		}
	}

	/// <summary>
	/// Returns the first backdoor the empire has on the node. A null empire, or one without a list,
	/// gives false and a null backdoor.
	/// </summary>
	public bool TryGetBackdoor(Empire empire, NodePosition position, out HackingOperationBackdoor backdoor)
	{
		if (empire == null || !this.hackingBackdoorsByEmpireIndex.ContainsKey(empire.Index))
		{
			backdoor = null;
			return false;
		}
		List<HackingOperationBackdoor> list = this.hackingBackdoorsByEmpireIndex[empire.Index];
		for (int i = 0; i < list.Count; i++)
		{
			HackingOperationBackdoor hackingOperationBackdoor = list[i];
			if (hackingOperationBackdoor.NodePosition == position)
			{
				backdoor = hackingOperationBackdoor;
				return true;
			}
		}
		backdoor = null;
		return false;
	}

	public event CollectionChangeEventHandler HackingBeaconsCollectionChanged;

	/// <summary>
	/// Records a beacon the same way a backdoor is recorded, but refreshes the owning empire after
	/// the beacon joins its hacking simulation object and before the Add event is raised.
	/// </summary>
	public HackingBeacon CreateHackingBeacon(GameEntityGUID backdoorGUID, int empireIndex, NodePosition nodePosition, int creationTurn, float processingPowerAllocation)
	{
		HackingBeacon hackingBeacon = new HackingBeacon(backdoorGUID, empireIndex, nodePosition, creationTurn, processingPowerAllocation);
		hackingBeacon.LoadGame(base.Game);
		Game.AssertNotNull(this.hackingBeaconsByEmpireIndex);
		Game.AssertNotNull(this.hackingBeaconsByEmpireIndex[empireIndex]);
		this.hackingBeaconsByEmpireIndex[empireIndex].Add(hackingBeacon);
		this.hackingSimulationObjectsByEmpireIndex[empireIndex].AddChild(hackingBeacon);
		base.Game.Empires[empireIndex].Refresh(false);
		this.gameEntityRepositoryService.Register(hackingBeacon);
		if (this.HackingBeaconsCollectionChanged != null)
		{
			this.HackingBeaconsCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, hackingBeacon));
		}
		return hackingBeacon;
	}

	/// <summary>
	/// Detaches the beacon and refreshes its owner before raising Remove, then unregisters and
	/// disposes it.
	/// </summary>
	public void DestroyHackingBeacon(HackingBeacon beacon)
	{
		this.hackingBeaconsByEmpireIndex[beacon.EmpireIndex].Remove(beacon);
		this.hackingSimulationObjectsByEmpireIndex[beacon.EmpireIndex].RemoveChild(beacon);
		base.Game.Empires[beacon.EmpireIndex].Refresh(false);
		if (this.HackingBeaconsCollectionChanged != null)
		{
			this.HackingBeaconsCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, beacon));
		}
		this.gameEntityRepositoryService.Unregister(beacon);
		beacon.Dispose();
	}

	public void DestroyAllHackingBeacons(Empire empire)
	{
		List<HackingBeacon> list;
		if (this.hackingBeaconsByEmpireIndex.TryGetValue(empire.Index, out list))
		{
			// Walks backwards because DestroyHackingBeacon removes each beacon from this same
			// list.
			for (int i = list.Count - 1; i >= 0; i--)
			{
				this.DestroyHackingBeacon(list[i]);
			}
		}
	}

	/// <summary>
	/// Returns the empire's read-only beacon view, or null for a null empire or an index without a
	/// view.
	/// </summary>
	public ReadOnlyCollection<HackingBeacon> GetEmpireHackingBeacons(Empire empire)
	{
		if (empire == null)
		{
			return null;
		}
		ReadOnlyCollection<HackingBeacon> result;
		if (this.readOnlyHackingBeaconsByEmpireIndex.TryGetValue(empire.Index, out result))
		{
			return result;
		}
		return null;
	}

	/// <summary>
	/// Evaluates the registry formula (default text "10") with the empire's simulation object bound
	/// as "Empire". Tokenizing is tried on every call until it succeeds. Any exception while
	/// parsing or executing is logged, and the result is then 0.
	/// </summary>
	public float ComputeBeaconProcessingPowerAllocation(Empire empire)
	{
		if (this.processingPowerFormulaTokens == null)
		{
			string formulaText = Runtime.Registry.GetValue<string>(HackingManager.ProcessingPowerFormulaRegistryKey, "10");
			try
			{
				this.processingPowerFormulaTokens = Interpreter.TokenizeToReversePolishNotation(formulaText);
			}
			catch (Exception tokenizationException)
			{
				Game.LogException(tokenizationException);
			}
		}
		float result = 0f;
		// The static context is shared by every instance, so it is cleared and filled only inside
		// this lock.
		lock (HackingManager.interpreterContext)
		{
			HackingManager.interpreterContext.Clear();
			HackingManager.interpreterContext.Register("Empire", empire.SimulationObject);
			try
			{
				result = (float)Interpreter.Execute(this.processingPowerFormulaTokens, HackingManager.interpreterContext);
			}
			catch (Exception executionException)
			{
				Diagnostics.LogError("An exception has been raised while executing the BeaconProcessingPowerAllocation formula : {0}", new object[]
				{
					executionException.ToString()
				});
			}
		}
		return result;
	}

	/// <summary>
	/// Checks run in order and stop at the first failure, adding that failure's flag when a list is
	/// given. The node must be a special node, its category must not be forbidden, the empire must
	/// not already have a beacon there, and the system must not show planets to the empire. A node
	/// that is not a star system is refused with no flag.
	/// </summary>
	public bool CanBeaconBePlacedOnNode(Empire empire, GameNode node, List<FailureInfo> failureInfos = null)
	{
		StarSystemNode starSystemNode = node as StarSystemNode;
		if (starSystemNode == null)
		{
			return false;
		}
		SpecialNode specialNode = starSystemNode as SpecialNode;
		if (specialNode == null)
		{
			FailureInfo.Add(FailureFlags.MustPlaceBeaconOnSpecialNode, failureInfos);
			return false;
		}
		for (int i = 0; i < this.forbiddenSpecialCategories.Length; i++)
		{
			if (specialNode.SpecialNodeDefinition.Category == this.forbiddenSpecialCategories[i])
			{
				FailureInfo.Add(FailureFlags.CannotPlaceBeaconOnThisSpecialNodeCategory, failureInfos);
				return false;
			}
		}
		ReadOnlyCollection<HackingBeacon> readOnlyCollection = this.readOnlyHackingBeaconsByEmpireIndex[empire.Index];
		for (int j = 0; j < readOnlyCollection.Count; j++)
		{
			HackingBeacon hackingBeacon = readOnlyCollection[j];
			if (hackingBeacon.GameNode == starSystemNode)
			{
				FailureInfo.Add(FailureFlags.NoMoreThanOneBeaconPerNode, failureInfos);
				return false;
			}
		}
		// Only planets the empire can see count, so a system whose planets are hidden from it
		// passes as empty.
		if (starSystemNode.Planets.Count > 0 && starSystemNode.PlanetsVisibility[empire.Index])
		{
			FailureInfo.Add(FailureFlags.MustPlaceBeaconOnEmptySystem, failureInfos);
			return false;
		}
		return true;
	}

	public void DumpAsText(StringBuilder content, string indent = "")
	{
	}

	public byte[] DumpAsBytes()
	{
		return new byte[0];
	}

	/// <summary>
	/// The turn counters are written only from version 3. Older saves leave them at -1, so the
	/// first client turn and the first server turn both count as new.
	/// </summary>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 3u)
		{
			this.clientCurrentTurn = serializer.SerializeAttribute<int>("ClientCurrentTurn", this.clientCurrentTurn);
			this.serverCurrentTurn = serializer.SerializeAttribute<int>("ServerCurrentTurn", this.serverCurrentTurn);
		}
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Operations are present in every version, so they are read without a version check.
		this.hackingOperationsByEmpireIndex = serializer.SerializeElement<int, List<HackingOperation>>("HackingOperationsByEmpireIndex", this.hackingOperationsByEmpireIndex);
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.hackingProgramsByEmpireIndex = serializer.SerializeElement<int, List<HackingProgram>>("HackingProgramsByEmpireIndex", this.hackingProgramsByEmpireIndex, SerializationOption.Optional);
			this.hackingSimulationObjectsByEmpireIndex = serializer.SerializeElement<int, SimulationObject>("HackingSimulationObjectsByEmpireIndex", this.hackingSimulationObjectsByEmpireIndex);
		}
		if (versionNumber >= 2u)
		{
			this.hackingBackdoorsByEmpireIndex = serializer.SerializeElement<int, List<HackingOperationBackdoor>>("HackingBackdoorsByEmpireIndex", this.hackingBackdoorsByEmpireIndex);
		}
		if (versionNumber >= 3u)
		{
			this.hackingViewersByEmpireIndex = serializer.SerializeElement<int, List<HackingViewer>>("HackingViewersByEmpireIndex", this.hackingViewersByEmpireIndex);
		}
		if (versionNumber >= 4u)
		{
			this.pirateOffensePrograms = serializer.SerializeElement<StaticString>("PirateOffensePrograms", this.pirateOffensePrograms);
			this.pirateDefensePrograms = serializer.SerializeElement<StaticString>("PirateDefensePrograms", this.pirateDefensePrograms);
			this.pveOutcomesByEmpireIndex = serializer.SerializeElement<int, List<StaticString>>("PveOutcomesByEmpireIndex", this.pveOutcomesByEmpireIndex);
		}
		if (versionNumber >= 5u)
		{
			this.defenseHackingProgramEncounters = serializer.SerializeElement<NodePosition, List<DefenseHackingProgramEncounter>>("DefenseHackingProgramEncounters", this.defenseHackingProgramEncounters);
			// On load the read-only encounter views are rebuilt here, keyed by the node cast to
			// int, because the line above replaced the dictionary they wrap.
			if (serializer.Mode == Serializer.SerializationMode.Load)
			{
				foreach (KeyValuePair<NodePosition, List<DefenseHackingProgramEncounter>> nodeEncounters in this.defenseHackingProgramEncounters)
				{
					this.readOnlyDefenseHackingProgramEncounters[(int)nodeEncounters.Key] = nodeEncounters.Value.AsReadOnly();
				}
			}
		}
		if (versionNumber >= 6u)
		{
			this.hackingBeaconsByEmpireIndex = serializer.SerializeElement<int, List<HackingBeacon>>("HackingBeaconsByEmpireIndex", this.hackingBeaconsByEmpireIndex);
		}
	}

	public event CollectionChangeEventHandler HackingOperationsCollectionChanged;

	public event EventHandler HackingOperationRerouted;

	/// <summary>
	/// Counts the empire's operations that are not traces, or returns 0 for a null empire or one
	/// without a list. ServerStartPVEOperationsIFN compares this count with the empire's maximum.
	/// </summary>
	public int GetEmpireRegularHackingOperationsCount(Empire empire)
	{
		if (empire == null)
		{
			return 0;
		}
		ReadOnlyCollection<HackingOperation> readOnlyCollection;
		if (!this.readOnlyHackingOperationsByEmpireIndex.TryGetValue(empire.Index, out readOnlyCollection))
		{
			return 0;
		}
		int nonTraceOperationCount = 0;
		for (int i = 0; i < readOnlyCollection.Count; i++)
		{
			if (!readOnlyCollection[i].IsTraceOperation)
			{
				nonTraceOperationCount++;
			}
		}
		return nonTraceOperationCount;
	}

	/// <summary>
	/// Yields every empire's operations whose route includes the node, whether or not they have got
	/// there yet.
	/// </summary>
	public IEnumerable<HackingOperation> GetHackingOperationsThroughNode(NodePosition nodePosition)
	{
		foreach (KeyValuePair<int, List<HackingOperation>> empireOperations in this.hackingOperationsByEmpireIndex)
		{
			for (int i = 0; i < empireOperations.Value.Count; i++)
			{
				HackingOperation operation = empireOperations.Value[i];
				if (operation.PassesThrough(nodePosition))
				{
					yield return operation;
				}
			}
		}
	}

	/// <summary>
	/// With onlyIfReached, an operation passing the node is kept only if it started there, or if
	/// its node step there is unlocked: either the first step or one whose previous step is
	/// finished. Example: steps [move, node A, move, node B] with the first three finished. B is
	/// reached because step 2 is finished, and A is reached because step 0 is finished.
	/// </summary>
	public IEnumerable<HackingOperation> GetEmpireHackingOperationsThroughNode(Empire empire, NodePosition nodePosition, bool onlyIfReached = false)
	{
		if (empire == null)
		{
			yield break;
		}
		ReadOnlyCollection<HackingOperation> operations;
		if (!this.readOnlyHackingOperationsByEmpireIndex.TryGetValue(empire.Index, out operations))
		{
			yield break;
		}
		for (int i = 0; i < operations.Count; i++)
		{
			HackingOperation operation = operations[i];
			if (!operation.PassesThrough(nodePosition))
			{
				continue;
			}
			if (!onlyIfReached)
			{
				yield return operation;
			}
			else if (operation.Start.NodePosition == nodePosition)
			{
				yield return operation;
			}
			else
			{
				for (int j = 0; j < operation.Steps.Length; j++)
				{
					NodeHackingOperationStep nodeHackingOperationStep = operation.Steps[j] as NodeHackingOperationStep;
					if (nodeHackingOperationStep != null && nodeHackingOperationStep.Position == nodePosition)
					{
						if (j == 0 || operation.Steps[j - 1].IsFinished)
						{
							yield return operation;
							// One qualifying step is enough; the break keeps the operation from
							// being yielded twice.
							break;
						}
					}
				}
			}
		}
	}

	public ReadOnlyCollection<HackingOperation> GetEmpireHackingOperations(Empire empire)
	{
		if (empire == null)
		{
			return null;
		}
		ReadOnlyCollection<HackingOperation> result;
		if (this.readOnlyHackingOperationsByEmpireIndex.TryGetValue(empire.Index, out result))
		{
			return result;
		}
		return null;
	}

	/// <summary>
	/// Searches every empire's list from newest to oldest and returns null when no operation has
	/// the GUID.
	/// </summary>
	public HackingOperation GetHackingOperationByGUID(GameEntityGUID guid)
	{
		foreach (KeyValuePair<int, List<HackingOperation>> empireOperations in this.hackingOperationsByEmpireIndex)
		{
			for (int i = empireOperations.Value.Count - 1; i >= 0; i--)
			{
				HackingOperation hackingOperation = empireOperations.Value[i];
				if (hackingOperation.GUID == guid)
				{
					return hackingOperation;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Applies the same unlocked-node-step test as the onlyIfReached filter, without the start-node
	/// case, and returns the first of the empire's operations that passes it.
	/// </summary>
	public HackingOperation FindActiveOperationReachingNode(Empire empire, NodePosition position)
	{
		if (empire == null)
		{
			return null;
		}
		ReadOnlyCollection<HackingOperation> readOnlyCollection;
		if (this.readOnlyHackingOperationsByEmpireIndex.TryGetValue(empire.Index, out readOnlyCollection))
		{
			for (int i = 0; i < readOnlyCollection.Count; i++)
			{
				HackingOperation hackingOperation = readOnlyCollection[i];
				for (int j = 0; j < hackingOperation.Steps.Length; j++)
				{
					NodeHackingOperationStep nodeHackingOperationStep = hackingOperation.Steps[j] as NodeHackingOperationStep;
					if (nodeHackingOperationStep != null && nodeHackingOperationStep.Position == position)
					{
						if (j == 0 || hackingOperation.Steps[j - 1].IsFinished)
						{
							return hackingOperation;
						}
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Creates the operation, records it under the start's empire and registers it, raising Add
	/// before anything reacts to its movement. The start node is then reached and left at once, so
	/// the operation is already past its own start, and the started event follows.
	/// </summary>
	public HackingOperation StartHackingOperation(GameEntityGUID guid, IHackingOperationStart start, IHackingOperationTarget target, NodePosition[] nodePositions, GameEntityGUID tracedOperationGUID)
	{
		HackingOperation hackingOperation = new HackingOperation(guid, start, target, nodePositions, tracedOperationGUID);
		hackingOperation.LoadGame(base.Game);
		Game.AssertNotNull(this.hackingOperationsByEmpireIndex);
		Game.AssertNotNull(this.hackingOperationsByEmpireIndex[start.Empire.Index]);
		this.hackingOperationsByEmpireIndex[start.Empire.Index].Add(hackingOperation);
		this.gameEntityRepositoryService.Register(hackingOperation);
		if (this.HackingOperationsCollectionChanged != null)
		{
			this.HackingOperationsCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, hackingOperation));
		}
		hackingOperation.NotifyNodeReached(start.NodePosition);
		hackingOperation.NotifyNodeLeft(start.NodePosition);
		IEventService service = Services.GetService<IEventService>();
		Game.AssertNotNull(service);
		service.Notify(new EventHackingOperationStarted(hackingOperation.Start.Empire, hackingOperation.StartNode, hackingOperation));
		// A trace starts on a node where an encounter list already exists. It adds its own
		// encounter there for the current turn, and listeners receive the Add event.
		if (hackingOperation.IsTraceOperation)
		{
			HackingOperation tracedOperation = this.GetHackingOperationByGUID(hackingOperation.TracedOperationGUID);
			Game.AssertNotNull(tracedOperation);
			service.Notify(new EventHackingOperationTraceStarted(tracedOperation.Start.Empire, hackingOperation.StartNode, hackingOperation));
			Game.Assert(this.defenseHackingProgramEncounters.ContainsKey(hackingOperation.Start.NodePosition), "A DefenseHackingProgramEncounter should have been created for NodePosition#{0}", new object[]
			{
				hackingOperation.Start.NodePosition
			});
			DefenseHackingProgramEncounter defenseHackingProgramEncounter = new DefenseHackingProgramEncounter(hackingOperation, base.Game.Turn, hackingOperation.Start.NodePosition);
			this.defenseHackingProgramEncounters[hackingOperation.Start.NodePosition].Add(defenseHackingProgramEncounter);
			if (this.DefenseHackingProgramEncountersCollectionChanged != null)
			{
				this.DefenseHackingProgramEncountersCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, defenseHackingProgramEncounter));
			}
		}
		return hackingOperation;
	}

	/// <summary>
	/// The Rerouted event is raised with the operation, not the manager, as its sender.
	/// </summary>
	public void RerouteHackingOperation(HackingOperation operation, NodePosition[] newPositions, IHackingOperationTarget newTarget)
	{
		operation.ApplyReroute(newPositions, newTarget);
		if (this.HackingOperationRerouted != null)
		{
			this.HackingOperationRerouted(operation, new EventArgs());
		}
	}

	/// <summary>
	/// Terminate and cancel differ only in the client call made on the operation before the shared
	/// RemoveHackingOperation.
	/// </summary>
	public void TerminateHackingOperation(HackingOperation operation)
	{
		operation.ClientTerminate();
		this.RemoveHackingOperation(operation);
	}

	public void CancelHackingOperation(HackingOperation operation)
	{
		operation.ClientCancel();
		this.RemoveHackingOperation(operation);
	}

	/// <summary>
	/// Moves every non-trace operation aimed at previousTarget to newTarget, which must sit on the
	/// same node. Operations owned by the new target's empire are left alone. targetEmpireIndex is -1 when the
	/// new target has no empire, so no owner is excluded.
	/// </summary>
	public void SwapOperationsTarget(IHackingOperationTarget previousTarget, IHackingOperationTarget newTarget)
	{
		Game.Assert(previousTarget.NodePosition == newTarget.NodePosition);
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		Game.AssertNotNull(positioningService);
		GameNode gameNode = positioningService.GetGameNode(newTarget.NodePosition);
		Game.AssertNotNull(gameNode);
		int targetEmpireIndex = (newTarget as IEmpireProvider != null) ? ((IEmpireProvider)newTarget).Empire.Index : -1;
		foreach (KeyValuePair<int, List<HackingOperation>> empireOperations in this.hackingOperationsByEmpireIndex)
		{
			if (empireOperations.Key != targetEmpireIndex)
			{
				for (int i = 0; i < empireOperations.Value.Count; i++)
				{
					HackingOperation hackingOperation = empireOperations.Value[i];
					if (!hackingOperation.IsTraceOperation)
					{
						if (hackingOperation.Target == previousTarget)
						{
							hackingOperation.SwapTarget(newTarget);
							eventService.Notify(new EventHackingOperationTargetReplaced(hackingOperation.Start.Empire, gameNode, hackingOperation));
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// First tells every program targeting the colony at the node that the operation arrived. A
	/// trace reaching a colony of its own empire reveals all traitors there. Any other operation is
	/// checked against other empires' defense programs on that system: each program that detects it
	/// handles the detection, the server-side handler only when hosting, and each defending empire
	/// is notified once.
	/// </summary>
	public void NotifyHackingOperationReachedNode(HackingOperation operation, GameNode gameNode)
	{
		NodePosition nodePosition = gameNode.NodePosition;
		foreach (KeyValuePair<int, List<HackingProgram>> empirePrograms in this.hackingProgramsByEmpireIndex)
		{
			for (int i = 0; i < empirePrograms.Value.Count; i++)
			{
				HackingProgram hackingProgram = empirePrograms.Value[i];
				ColonizedStarSystem programTarget = hackingProgram.Target as ColonizedStarSystem;
				if (programTarget != null)
				{
					if (programTarget.NodePosition == nodePosition)
					{
						hackingProgram.OnHackingOperationReachedTarget(operation);
					}
				}
			}
		}
		if (operation.IsTraceOperation)
		{
			IColonizedStarSystemRepositoryService colonyRepository = Services.GetService<IColonizedStarSystemRepositoryService>();
			Game.AssertNotNull(colonyRepository);
			ColonizedStarSystem reachedColony;
			if (colonyRepository.TryGetColony(nodePosition, out reachedColony) && reachedColony.EmpireIndex == operation.EmpireIndex)
			{
				reachedColony.RevealAllTraitors(true);
			}
		}
		else
		{
			IEventService eventService = Services.GetService<IEventService>();
			Game.AssertNotNull(eventService);
			foreach (KeyValuePair<int, List<HackingProgram>> otherEmpirePrograms in this.hackingProgramsByEmpireIndex)
			{
				if (otherEmpirePrograms.Key != operation.EmpireIndex)
				{
					for (int j = 0; j < otherEmpirePrograms.Value.Count; j++)
					{
						DefenseHackingProgram defenseHackingProgram = otherEmpirePrograms.Value[j] as DefenseHackingProgram;
						if (defenseHackingProgram != null)
						{
							ColonizedStarSystem defendedSystem = defenseHackingProgram.Target as ColonizedStarSystem;
							if (defendedSystem != null)
							{
								if (defendedSystem.NodePosition == nodePosition)
								{
									if (defenseHackingProgram.CanDetectOperation(operation))
									{
										if (this.isHosting)
										{
											defenseHackingProgram.ServerOnHackingOperationDetected(operation);
										}
										defenseHackingProgram.ClientOnHackingOperationDetected(operation);
										// The cache acts as a set of defending empires already
										// notified, so an empire with several detecting programs
										// on the system gets one detected event.
										if (!this.empireIndexCache.Contains(otherEmpirePrograms.Key))
										{
											eventService.Notify(new EventHackingOperationDetected(defendedSystem.Empire, gameNode));
											this.empireIndexCache.Add(otherEmpirePrograms.Key);
										}
									}
								}
							}
						}
					}
				}
			}
			// The attacker is told once if any defender detected it, and the cache is then cleared
			// for the next caller.
			if (this.empireIndexCache.Count > 0)
			{
				eventService.Notify(new EventDefenseHackingProgramEncountered(operation.Start.Empire, gameNode, operation));
			}
			this.empireIndexCache.Clear();
		}
	}

	/// <summary>
	/// For each hop after the first position, adds the move step's and the node step's required
	/// progress, each divided by that step's speed multiplier for the empire. The sum is divided by
	/// the empire's net progress per turn and rounded up. A multiplier of zero or less returns
	/// int.MaxValue. Example: two hops each needing 10 move and 5 node progress at speed 1 give 30,
	/// and at 8 progress per turn that is ceil(3.75) = 4 turns.
	/// </summary>
	public int EstimateHackingOperationDuration(IHackingOperationStart start, NodePosition[] positions)
	{
		Empire empire = start.Empire;
		float totalRequiredProgress = 0f;
		for (int i = 1; i < positions.Length; i++)
		{
			GameNode gameNode = base.Game.Galaxy.GameNodes[(int)positions[i]];
			// The reusable steps are built by the very first estimate, already bound to its first
			// hop. Every later hop, and every later call, rebinds them from the previous position
			// to the current one.
			if (this.cachedMoveStep == null)
			{
				this.cachedMoveStep = new MoveHackingOperationStep(start.NodePosition, positions[i]);
				this.cachedMoveStep.LoadGame(base.Game);
				this.cachedNodeStep = new NodeHackingOperationStep(positions[i]);
				this.cachedNodeStep.LoadGame(base.Game);
			}
			else
			{
				GameNode startNode = base.Game.Galaxy.GameNodes[(int)((i <= 0) ? start.NodePosition : positions[i - 1])];
				this.cachedMoveStep.Bind(startNode, gameNode);
				this.cachedNodeStep.Bind(gameNode);
			}
			float speedMultiplier = this.cachedMoveStep.GetSpeedMultiplier(empire);
			if (speedMultiplier <= 0f)
			{
				return 2147483647;
			}
			totalRequiredProgress += this.cachedMoveStep.GetRequiredProgress(empire) / speedMultiplier;
			speedMultiplier = this.cachedNodeStep.GetSpeedMultiplier(empire);
			if (speedMultiplier <= 0f)
			{
				return 2147483647;
			}
			totalRequiredProgress += this.cachedNodeStep.GetRequiredProgress(empire) / speedMultiplier;
		}
		float propertyValue = empire.GetPropertyValue(SimulationProperties.Empire.NetHackingOperationProgress);
		return (int)Math.Ceiling((double)(totalRequiredProgress / propertyValue));
	}

	public void NotifyHackingOperationsCollectionRefreshed(HackingOperation operation)
	{
		if (this.HackingOperationsCollectionChanged != null)
		{
			this.HackingOperationsCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Refresh, operation));
		}
	}

	/// <summary>
	/// Adds the GUID of each operation whose route crosses the lane in either direction; an
	/// operation crossing it several times is added once per crossing. With onlyMine, only
	/// operations of the GUI's player empire are checked.
	/// </summary>
	public void FillHackingOperationsPassingThroughLane(NodePosition firstNode, NodePosition secondNode, List<GameEntityGUID> hackingOperations, bool onlyMine)
	{
		foreach (KeyValuePair<int, List<HackingOperation>> empireOperations in this.hackingOperationsByEmpireIndex)
		{
			for (int i = 0; i < empireOperations.Value.Count; i++)
			{
				HackingOperation hackingOperation = empireOperations.Value[i];
				if (!onlyMine || hackingOperation.EmpireIndex == Gui.PlayerEmpire.Index)
				{
					for (int j = 0; j < hackingOperation.NodePositions.Length - 1; j++)
					{
						if (hackingOperation.NodePositions[j] == firstNode && hackingOperation.NodePositions[j + 1] == secondNode)
						{
							hackingOperations.Add(hackingOperation.GUID);
						}
						else
						{
							if (hackingOperation.NodePositions[j + 1] == firstNode && hackingOperation.NodePositions[j] == secondNode)
							{
								hackingOperations.Add(hackingOperation.GUID);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// A backdoor the empire has on the node comes first. Otherwise the start is the first
	/// non-destroyed colony or ghost system at the node that the empire both owns and can see, and
	/// null when there is none.
	/// </summary>
	public IHackingOperationStart GetHackingOperationStart(Empire activeEmpire, StarSystemNode starSystemNode)
	{
		for (int i = 0; i < starSystemNode.HackingOperationBackdoors.Count; i++)
		{
			HackingOperationBackdoor hackingOperationBackdoor = starSystemNode.HackingOperationBackdoors[i];
			if (hackingOperationBackdoor.Empire == activeEmpire)
			{
				return hackingOperationBackdoor;
			}
		}
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		foreach (ColonizedStarSystem colonizedSystem in service.GetValues(starSystemNode.NodePosition))
		{
			if (!colonizedSystem.Destroyed)
			{
				if (colonizedSystem.Visibility[activeEmpire] >= EntityVisibility.Layer.Visible)
				{
					if (colonizedSystem.State == StarSystemState.Colony || colonizedSystem.State == StarSystemState.Ghost)
					{
						if (colonizedSystem.Empire == activeEmpire)
						{
							return colonizedSystem;
						}
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Picks the first non-destroyed colony at the node that the empire can see, whatever its
	/// owner; for an exploited system the mothership is targeted instead. With no such colony, the
	/// node itself is the target.
	/// </summary>
	public IHackingOperationTarget GetHackingOperationTarget(Empire activeEmpire, StarSystemNode starSystemNode)
	{
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		foreach (ColonizedStarSystem colonizedSystem in service.GetValues(starSystemNode.NodePosition))
		{
			if (!colonizedSystem.Destroyed)
			{
				if (colonizedSystem.Visibility[activeEmpire] >= EntityVisibility.Layer.Visible)
				{
					if (colonizedSystem.State == StarSystemState.Colony)
					{
						ExploitedStarSystem exploitedStarSystem = colonizedSystem as ExploitedStarSystem;
						if (exploitedStarSystem != null)
						{
							return exploitedStarSystem.Mothership;
						}
						return colonizedSystem;
					}
				}
			}
		}
		return starSystemNode;
	}

	/// <summary>
	/// True as soon as one outcome definition is valid for the empire and target; an empty database
	/// gives false.
	/// </summary>
	public bool HackingOperationTargetHasAvailableOutcomes(Empire empire, IHackingOperationTarget target)
	{
		List<StaticString> list = new List<StaticString>();
		IDatabase<HackingOperationOutcomeDefinition> database = Databases.GetDatabase<HackingOperationOutcomeDefinition>(false);
		Game.AssertNotNull(database);
		foreach (HackingOperationOutcomeDefinition outcomeDefinition in database)
		{
			if (outcomeDefinition.IsValid(empire, target))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Removes the operation from its empire's list, raises Remove, then unregisters and releases
	/// it. It then deletes the operation's encounter from each node list and asks the visibility
	/// service to recompute the owner's view.
	/// </summary>
	private void RemoveHackingOperation(HackingOperation operation)
	{
		Empire empire = base.Game.Empires[operation.EmpireIndex];
		Game.AssertNotNull(empire);
		this.hackingOperationsByEmpireIndex[operation.EmpireIndex].Remove(operation);
		if (this.HackingOperationsCollectionChanged != null)
		{
			this.HackingOperationsCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, operation));
		}
		this.gameEntityRepositoryService.Unregister(operation);
		operation.Release();
		foreach (KeyValuePair<NodePosition, List<DefenseHackingProgramEncounter>> current in this.defenseHackingProgramEncounters)
		{
			List<DefenseHackingProgramEncounter> value = current.Value;
			for (int i = value.Count - 1; i >= 0; i--)
			{
				// Only the first matching encounter in each node list is removed, and Remove is
				// raised before the entry goes.
				if (value[i].OperationGUID == operation.GUID)
				{
					if (this.DefenseHackingProgramEncountersCollectionChanged != null)
					{
						this.DefenseHackingProgramEncountersCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, value[i]));
					}
					value.RemoveAt(i);
					break;
				}
			}
		}
		IVisibilityService service = Services.GetService<IVisibilityService>();
		Game.AssertNotNull(service);
		service.NotifyVisibilityHasChanged(empire);
	}

	/// <summary>
	/// Hands out the head of each pirate queue. When the head is the last entry, the list is
	/// refilled and reshuffled instead of shortened, so both queues always hold a name for the next
	/// call.
	/// </summary>
	public void GetRandomPiratePrograms(out StaticString offenseProgram, out StaticString defenseProgram)
	{
		offenseProgram = this.pirateOffensePrograms[0];
		if (this.pirateOffensePrograms.Count == 1)
		{
			this.RefillPirateProgramsList<OffenseHackingProgramDefinition>(this.pirateOffensePrograms);
		}
		else
		{
			this.pirateOffensePrograms.RemoveAt(0);
		}
		defenseProgram = this.pirateDefensePrograms[0];
		if (this.pirateDefensePrograms.Count == 1)
		{
			this.RefillPirateProgramsList<DefenseHackingProgramDefinition>(this.pirateDefensePrograms);
		}
		else
		{
			this.pirateDefensePrograms.RemoveAt(0);
		}
	}

	/// <summary>
	/// Sets up PVE state for a game that has none. It fills both pirate queues and unlocks programs
	/// for pirates and minors. For each major empire it starts the countdown at the empire's
	/// maximum and builds its outcome queue.
	/// </summary>
	private void InitializePVE()
	{
		this.pirateOffensePrograms = new List<StaticString>();
		this.pirateDefensePrograms = new List<StaticString>();
		this.RefillPirateProgramsList<OffenseHackingProgramDefinition>(this.pirateOffensePrograms);
		this.RefillPirateProgramsList<DefenseHackingProgramDefinition>(this.pirateDefensePrograms);
		this.UnlockProgramsForPirateEmpire();
		this.UnlockProgramsForMinorEmpires();
		this.pveOutcomesByEmpireIndex = new Dictionary<int, List<StaticString>>();
		for (int i = 0; i < base.Game.Empires.Length; i++)
		{
			MajorEmpire majorEmpire = base.Game.Empires[i] as MajorEmpire;
			// The loop stops at the first empire that is not a MajorEmpire, so only the leading
			// run of major empires in the array is set up.
			if (majorEmpire == null)
			{
				break;
			}
			float propertyValue = majorEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumTurnsBeforeNextPVEHack);
			majorEmpire.SetPropertyBaseValue(SimulationProperties.Empire.TurnsBeforeNextPVEHack, propertyValue);
			majorEmpire.Refresh(true);
			this.pveOutcomesByEmpireIndex[i] = new List<StaticString>();
			this.RefillPVEOutcomes(this.pveOutcomesByEmpireIndex[i]);
		}
	}

	/// <summary>
	/// Gives the first pirate empire found the unlock descriptor of every program valid for pirate
	/// lairs, then refreshes that empire once.
	/// </summary>
	private void UnlockProgramsForPirateEmpire()
	{
		IDatabase<HackingProgramDefinition> programDatabase = Databases.GetDatabase<HackingProgramDefinition>(false);
		Game.AssertNotNull(programDatabase);
		IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(descriptorDatabase);
		Empire empire = null;
		for (int i = 0; i < base.Game.Empires.Length; i++)
		{
			if (base.Game.Empires[i] is PirateEmpire)
			{
				empire = (PirateEmpire)base.Game.Empires[i];
				break;
			}
		}
		Game.AssertNotNull(empire);
		foreach (HackingProgramDefinition programDefinition in programDatabase)
		{
			if (programDefinition.IsValidForPirateLair)
			{
				SimulationDescriptor descriptor;
				if (!descriptorDatabase.TryGetValue(programDefinition.UnlockDescriptorName, out descriptor))
				{
					Data.LogError("Could not retrieve {0} (referenced in {1} {2}) in the Descriptors database", new object[]
					{
						programDefinition.UnlockDescriptorName,
						programDefinition.GetType(),
						programDefinition.Name
					});
				}
				empire.AddDescriptor(descriptor, false);
			}
		}
		empire.Refresh(true);
	}

	/// <summary>
	/// Collects the minor-valid offense and defense programs and shuffles each list with the galaxy
	/// seed, so every machine gets the same order. It then deals them round-robin to minor empires,
	/// each receiving one of each kind together with its unlock descriptor. Example: three offense
	/// programs and five minors use indices 0, 1, 2, 0, 1. Nothing is dealt if either kind is
	/// missing.
	/// </summary>
	private void UnlockProgramsForMinorEmpires()
	{
		IDatabase<HackingProgramDefinition> programDatabase = Databases.GetDatabase<HackingProgramDefinition>(false);
		Game.AssertNotNull(programDatabase);
		List<OffenseHackingProgramDefinition> offensePrograms = new List<OffenseHackingProgramDefinition>();
		List<DefenseHackingProgramDefinition> defensePrograms = new List<DefenseHackingProgramDefinition>();
		foreach (HackingProgramDefinition programDefinition in programDatabase)
		{
			if (programDefinition.IsValidForMinorEmpire)
			{
				OffenseHackingProgramDefinition offenseProgramDefinition = programDefinition as OffenseHackingProgramDefinition;
				if (offenseProgramDefinition != null)
				{
					offensePrograms.Add(offenseProgramDefinition);
				}
				else
				{
					DefenseHackingProgramDefinition defenseProgramDefinition = programDefinition as DefenseHackingProgramDefinition;
					if (defenseProgramDefinition != null)
					{
						defensePrograms.Add(defenseProgramDefinition);
					}
				}
			}
		}
		if (offensePrograms.Count < 1 || defensePrograms.Count < 1)
		{
			Data.LogError("There are not enough hacking programs suitable for minor empires", new object[0]);
			return;
		}
		IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(descriptorDatabase);
		Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)base.Game.Galaxy.Seed);
		offensePrograms.Shuffle(random);
		defensePrograms.Shuffle(random);
		int offenseProgramIndex = 0;
		int defenseProgramIndex = 0;
		for (int j = 0; j < base.Game.Empires.Length; j++)
		{
			MinorEmpire minorEmpire = base.Game.Empires[j] as MinorEmpire;
			if (minorEmpire != null)
			{
				SimulationDescriptor descriptor;
				if (!descriptorDatabase.TryGetValue(offensePrograms[offenseProgramIndex].UnlockDescriptorName, out descriptor))
				{
					Data.LogError("Could not retrieve {0} (referenced in {1} {2}) in the Descriptors database", new object[]
					{
						offensePrograms[offenseProgramIndex].UnlockDescriptorName,
						offensePrograms[offenseProgramIndex].GetType(),
						offensePrograms[offenseProgramIndex].Name
					});
				}
				minorEmpire.OffenseProgram = offensePrograms[offenseProgramIndex].Name;
				minorEmpire.AddDescriptor(descriptor, false);
				if (offenseProgramIndex >= offensePrograms.Count - 1)
				{
					offenseProgramIndex = 0;
				}
				else
				{
					offenseProgramIndex++;
				}
				if (!descriptorDatabase.TryGetValue(defensePrograms[defenseProgramIndex].UnlockDescriptorName, out descriptor))
				{
					Data.LogError("Could not retrieve {0} (referenced in {1} {2}) in the Descriptors database", new object[]
					{
						defensePrograms[defenseProgramIndex].UnlockDescriptorName,
						defensePrograms[defenseProgramIndex].GetType(),
						defensePrograms[defenseProgramIndex].Name
					});
				}
				minorEmpire.DefenseProgram = defensePrograms[defenseProgramIndex].Name;
				minorEmpire.AddDescriptor(descriptor, false);
				if (defenseProgramIndex >= defensePrograms.Count - 1)
				{
					defenseProgramIndex = 0;
				}
				else
				{
					defenseProgramIndex++;
				}
				minorEmpire.Refresh(true);
			}
		}
	}

	/// <summary>
	/// Rebuilds the list from the name of every lair-valid program of type T, then shuffles it with
	/// the galaxy seed plus the current turn.
	/// </summary>
	private void RefillPirateProgramsList<T>(List<StaticString> programs) where T : HackingProgramDefinition
	{
		programs.Clear();
		IDatabase<HackingProgramDefinition> programDatabase = Databases.GetDatabase<HackingProgramDefinition>(false);
		Game.AssertNotNull(programDatabase);
		IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(descriptorDatabase);
		Empire empire = null;
		for (int i = 0; i < base.Game.Empires.Length; i++)
		{
			if (base.Game.Empires[i] is PirateEmpire)
			{
				empire = (PirateEmpire)base.Game.Empires[i];
				break;
			}
		}
		Game.AssertNotNull(empire);
		foreach (HackingProgramDefinition programDefinition in programDatabase)
		{
			if (programDefinition.IsValidForPirateLair)
			{
				if (programDefinition is T)
				{
					programs.Add(programDefinition.Name);
					// Only descriptors the pirate empire does not already carry as a tag are
					// added, so repeated refills do not add them twice.
					if (!empire.GetTags().Contains(programDefinition.UnlockDescriptorName))
					{
						SimulationDescriptor descriptor;
						if (!descriptorDatabase.TryGetValue(programDefinition.UnlockDescriptorName, out descriptor))
						{
							Data.LogError("Could not retrieve {0} (referenced in {1} {2}) in the Descriptors database", new object[]
							{
								programDefinition.UnlockDescriptorName,
								programDefinition.GetType(),
								programDefinition.Name
							});
						}
						empire.AddDescriptor(descriptor, false);
					}
				}
			}
		}
		Data.Assert(programs.Count > 0, "Could not find enough {0} suitable for pirates.", new object[]
		{
			typeof(T)
		});
		// Adding the turn gives a different order each turn that every machine still reproduces;
		// two refills in the same turn give the same order for the same set.
		int seed = (int)base.Game.Galaxy.Seed + base.Game.Turn;
		Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(seed);
		programs.Shuffle(random);
		empire.Refresh(true);
	}

	/// <summary>
	/// Refills the list with every PVE-valid outcome name, shuffled with the galaxy seed plus the
	/// turn, as the pirate queues are.
	/// </summary>
	private void RefillPVEOutcomes(List<StaticString> outcomes)
	{
		outcomes.Clear();
		IDatabase<HackingOperationOutcomeDefinition> database = Databases.GetDatabase<HackingOperationOutcomeDefinition>(false);
		Game.AssertNotNull(database);
		foreach (HackingOperationOutcomeDefinition outcomeDefinition in database)
		{
			if (outcomeDefinition.IsValidForPVE)
			{
				outcomes.Add(outcomeDefinition.Name);
			}
		}
		Data.Assert(outcomes.Count > 0, "Could not find enough HackingOperationOutcomeDefinition suitable for pirates/minors.", new object[0]);
		int seed = (int)base.Game.Galaxy.Seed + base.Game.Turn;
		Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(seed);
		outcomes.Shuffle(random);
	}

	/// <summary>
	/// For each major empire whose countdown has reached zero, picks one random colony as a target.
	/// Targets are then paired with starts: minor home systems still under their operation cap,
	/// plus all pirate lairs, both lists shuffled with the turn seed. A match posts a start order
	/// and resets the target empire's countdown, and each start serves at most one target per call.
	/// </summary>
	private void ServerStartPVEOperationsIFN(PlayerController serverPlayerController)
	{
		int seed = (int)base.Game.Galaxy.Seed + base.Game.Turn;
		Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(seed);
		List<ColonizedStarSystem> list = new List<ColonizedStarSystem>();
		for (int i = 0; i < base.Game.Empires.Length; i++)
		{
			MajorEmpire majorEmpire = base.Game.Empires[i] as MajorEmpire;
			if (majorEmpire == null)
			{
				break;
			}
			if (majorEmpire.GetPropertyValue(SimulationProperties.Empire.TurnsBeforeNextPVEHack) <= 0f)
			{
				DepartmentOfTheInterior majorInterior = majorEmpire.GetAgency<DepartmentOfTheInterior>();
				Game.AssertNotNull(majorInterior);
				// Only systems in Colony state qualify. The scratch list is cleared after a pick
				// so the next empire starts with an empty list.
				for (int j = 0; j < majorInterior.ColonizedStarSystems.Count; j++)
				{
					ColonizedStarSystem majorColony = majorInterior.ColonizedStarSystems[j];
					if (majorColony.State == StarSystemState.Colony)
					{
						list.Add(majorColony);
					}
				}
				int count = list.Count;
				if (count >= 1)
				{
					int index = random.Next(count);
					ColonizedStarSystem item = list[index];
					this.targetCache.Add(item);
					list.Clear();
				}
			}
		}
		// With no target this turn nothing else is done; the start cache is still empty at this
		// point.
		if (this.targetCache.Count == 0)
		{
			return;
		}
		// Shuffling the targets with the turn seed decides which major empire gets the first pick
		// of starts.
		this.targetCache.Shuffle(random);
		for (int k = 0; k < base.Game.Empires.Length; k++)
		{
			MinorEmpire minorEmpire = base.Game.Empires[k] as MinorEmpire;
			if (minorEmpire != null)
			{
				int empireRegularHackingOperationsCount = this.GetEmpireRegularHackingOperationsCount(minorEmpire);
				int maximumHackingOperationsCount = (int)minorEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumHackingOperationsCount);
				if (empireRegularHackingOperationsCount < maximumHackingOperationsCount)
				{
					DepartmentOfTheInterior minorInterior = minorEmpire.GetAgency<DepartmentOfTheInterior>();
					Game.AssertNotNull(minorInterior);
					if (minorInterior.HomeSystem != null)
					{
						this.startCache.Add(minorInterior.HomeSystem);
					}
				}
			}
		}
		for (int l = 0; l < this.piratesManagementService.Lairs.Count; l++)
		{
			this.startCache.Add(this.piratesManagementService.Lairs[l]);
		}
		this.startCache.Shuffle(random);
		IPathfindingService service = Services.GetService<IPathfindingService>();
		Game.AssertNotNull(service);
		// Every pair uses the same settings: vision, closed borders and citadels are ignored,
		// portals are not used, and wormhole length is counted.
		PathfindingRequestSettings settings = new PathfindingRequestSettings(PathfindingFlags.IgnoreVision | PathfindingFlags.IgnoreCloseBorder | PathfindingFlags.NoPortals | PathfindingFlags.IgnoreCitadels | PathfindingFlags.UseWormholeLength, 0L);
		int targetIndex = 0;
		// A target takes the first start meeting four conditions: the target's empire can see the
		// start's node, the start's empire can see the target if the target is hidden, that empire
		// may hack it, and a path exists.
		while (targetIndex < this.targetCache.Count && this.startCache.Count > 0)
		{
			ColonizedStarSystem pveTarget = this.targetCache[targetIndex];
			Empire empire = pveTarget.Empire;
			ColonizedStarSystem startSystem = null;
			GalaxyPath galaxyPath = null;
			for (int m = 0; m < this.startCache.Count; m++)
			{
				ColonizedStarSystem candidateStart = this.startCache[m];
				if (candidateStart.Node.Visibility[empire] >= EntityVisibility.Layer.Visible)
				{
					if (!pveTarget.IsHiddenSystem || pveTarget.Visibility[candidateStart.Empire] >= EntityVisibility.Layer.Visible)
					{
						DepartmentOfForeignAffairs startForeignAffairs = candidateStart.Empire.GetAgency<DepartmentOfForeignAffairs>();
						DiplomaticRelation diplomaticRelation = startForeignAffairs.GetDiplomaticRelation(empire);
						// The start's empire must hold both abilities towards the target's empire:
						// it may initiate a minor-to-major hack, and it knows that empire.
						bool canHackTarget = diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.MinorToMajorHackInitiate) && diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.IsKnown);
						if (canHackTarget)
						{
							PathfindingData data = new PathfindingData(candidateStart.Empire);
							galaxyPath = service.FindPath(data, candidateStart.NodePosition, pveTarget.NodePosition, settings);
							if (galaxyPath != null)
							{
								startSystem = candidateStart;
								break;
							}
						}
					}
				}
			}
			// With no usable start, the target is skipped. On success both entries are removed, so
			// the index stays where it is and now points at the next target.
			if (startSystem == null)
			{
				targetIndex++;
			}
			else
			{
				OrderStartHackingOperation order = new OrderStartHackingOperation(startSystem.GUID, pveTarget.GUID, galaxyPath.PathPositions);
				serverPlayerController.PostOrder(order);
				OrderSetSimulationProperty orderSetSimulationProperty = new OrderSetSimulationProperty();
				float maximumTurnsBeforeNextPVEHack = pveTarget.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumTurnsBeforeNextPVEHack);
				orderSetSimulationProperty.Add(pveTarget.Empire.GUID, SimulationProperties.Empire.TurnsBeforeNextPVEHack, maximumTurnsBeforeNextPVEHack);
				serverPlayerController.PostOrder(orderSetSimulationProperty);
				this.targetCache.Remove(pveTarget);
				this.startCache.Remove(startSystem);
			}
		}
		this.startCache.Clear();
		this.targetCache.Clear();
	}

	/// <summary>
	/// Gives each pirate lair with no defense program name a fresh pair from the pirate queues, and
	/// posts a start order when no program started by a pirate runs on the lair's node. Each minor
	/// empire's home system likewise gets an order for its own defense program when none of that
	/// empire's programs runs there. These are orders, so the programs appear only once the orders
	/// are processed.
	/// </summary>
	private void ServerStartPVEDefenseProgramsIFN(PlayerController serverPlayerController)
	{
		Game.AssertNotNull(this.piratesManagementService);
		for (int i = 0; i < this.piratesManagementService.Lairs.Count; i++)
		{
			PirateLair pirateLair = this.piratesManagementService.Lairs[i];
			if (StaticString.IsNullOrEmpty(pirateLair.DefenseProgram))
			{
				Game.LogWarning("{0} has no HackingPrograms. Fixing it.", new object[]
				{
					pirateLair
				});
				StaticString offenseProgram;
				StaticString defenseProgram;
				this.GetRandomPiratePrograms(out offenseProgram, out defenseProgram);
				pirateLair.OffenseProgram = offenseProgram;
				pirateLair.DefenseProgram = defenseProgram;
			}
			bool hasPirateProgram = false;
			for (int j = 0; j < pirateLair.Node.HackingPrograms.Count; j++)
			{
				HackingProgram lairProgram = pirateLair.Node.HackingPrograms[j];
				if (lairProgram.Initiator is PirateEmpire)
				{
					hasPirateProgram = true;
					break;
				}
			}
			if (!hasPirateProgram)
			{
				OrderStartHackingProgram lairDefenseOrder = new OrderStartHackingProgram(pirateLair.Empire.GUID, pirateLair.DefenseProgram, pirateLair.GUID, null);
				serverPlayerController.PostOrder(lairDefenseOrder);
			}
		}
		Game.AssertNotNull(this.piratesManagementService);
		for (int k = 0; k < base.Game.Empires.Length; k++)
		{
			MinorEmpire minorEmpire = base.Game.Empires[k] as MinorEmpire;
			if (minorEmpire != null)
			{
				DepartmentOfTheInterior minorInterior = minorEmpire.GetAgency<DepartmentOfTheInterior>();
				Game.AssertNotNull(minorInterior);
				ColonizedStarSystem homeSystem = minorInterior.HomeSystem;
				if (homeSystem != null)
				{
					bool hasMinorEmpireProgram = false;
					for (int l = 0; l < homeSystem.Node.HackingPrograms.Count; l++)
					{
						HackingProgram homeSystemProgram = homeSystem.Node.HackingPrograms[l];
						if (homeSystemProgram.Initiator == minorEmpire)
						{
							hasMinorEmpireProgram = true;
							break;
						}
					}
					if (!hasMinorEmpireProgram)
					{
						OrderStartHackingProgram homeSystemDefenseOrder = new OrderStartHackingProgram(minorEmpire.GUID, minorEmpire.DefenseProgram, homeSystem.GUID, null);
						serverPlayerController.PostOrder(homeSystemDefenseOrder);
					}
				}
			}
		}
	}

	/// <summary>
	/// Goes through the operations of non-major empires that have run all their steps. An operation
	/// still blocked by another action or by a trace gets both handlers and waits; any other has
	/// its outcome picked now.
	/// </summary>
	private void ServerPickPVEOutcomesIFN(PlayerController serverPlayerController)
	{
		foreach (KeyValuePair<int, List<HackingOperation>> empireOperations in this.hackingOperationsByEmpireIndex)
		{
			Empire empire = base.Game.Empires[empireOperations.Key];
			if (!(empire is MajorEmpire))
			{
				for (int i = 0; i < empireOperations.Value.Count; i++)
				{
					HackingOperation operation = empireOperations.Value[i];
					if (operation.CurrentStepIndex >= operation.Steps.Length)
					{
						if (operation.IsOtherActionDelayingOutcome || operation.IsTraceDelayingOutcome)
						{
							// These handlers are detached before being attached, so each is held
							// at most once per operation. Both are detached once the outcome is
							// picked or the operation is finalized.
							operation.OnBlockingOperationFinalized -= new EventHandler(this.PVEOperation_OnBlockingOperationFinalized);
							operation.OnFinalized -= new EventHandler(this.PVEOperation_OnFinalized);
							operation.OnBlockingOperationFinalized += new EventHandler(this.PVEOperation_OnBlockingOperationFinalized);
							operation.OnFinalized += new EventHandler(this.PVEOperation_OnFinalized);
						}
						else
						{
							this.ServerPickPVEOutcomeForOperation(serverPlayerController, operation);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Detaches both handlers when the operation is finalized before this manager has picked an
	/// outcome for it.
	/// </summary>
	private void PVEOperation_OnFinalized(object sender, EventArgs e)
	{
		HackingOperation hackingOperation = sender as HackingOperation;
		Game.AssertNotNull(hackingOperation);
		hackingOperation.OnBlockingOperationFinalized -= new EventHandler(this.PVEOperation_OnBlockingOperationFinalized);
		hackingOperation.OnFinalized -= new EventHandler(this.PVEOperation_OnFinalized);
	}

	/// <summary>
	/// Runs each time a blocking operation ends. The outcome is picked only when neither the other
	/// action nor a trace is still delaying it, and only if the server controller is found; both
	/// handlers are then detached.
	/// </summary>
	private void PVEOperation_OnBlockingOperationFinalized(object sender, EventArgs e)
	{
		HackingOperation hackingOperation = sender as HackingOperation;
		Game.AssertNotNull(hackingOperation);
		if (!hackingOperation.IsTraceDelayingOutcome)
		{
			if (!hackingOperation.IsOtherActionDelayingOutcome)
			{
				IPlayerControllerRepositoryControl playerControllerRepositoryControl = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
				PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
				if (playerControllerById != null)
				{
					this.ServerPickPVEOutcomeForOperation(playerControllerById, hackingOperation);
					hackingOperation.OnBlockingOperationFinalized -= new EventHandler(this.PVEOperation_OnBlockingOperationFinalized);
					hackingOperation.OnFinalized -= new EventHandler(this.PVEOperation_OnFinalized);
				}
			}
		}
	}

	/// <summary>
	/// A trace gets its selected or best valid outcome. Any other PVE operation gets the head of
	/// its target empire's outcome queue; the head is then dropped, or the queue is refilled if
	/// that was its last entry, so it never empties.
	/// </summary>
	private void ServerPickPVEOutcomeForOperation(PlayerController serverPlayerController, HackingOperation operation)
	{
		if (operation.IsTraceOperation)
		{
			StaticString traceOutcomeName;
			StaticString traceOutcomeParameter;
			operation.GetSelectedOrBestValidOutcome(out traceOutcomeName, out traceOutcomeParameter);
			Game.Assert(!StaticString.IsNullOrEmpty(traceOutcomeName));
			OrderSelectHackingOperationOutcome traceOutcomeOrder = new OrderSelectHackingOperationOutcome(operation.GUID, traceOutcomeName, traceOutcomeParameter, true);
			serverPlayerController.PostOrder(traceOutcomeOrder);
		}
		else
		{
			Game.AssertNotNull(operation.TargetSystem);
			List<StaticString> list = this.pveOutcomesByEmpireIndex[operation.TargetSystem.EmpireIndex];
			Game.AssertNotNull(list);
			OrderSelectHackingOperationOutcome pveOutcomeOrder = new OrderSelectHackingOperationOutcome(operation.GUID, list[0], null, true);
			serverPlayerController.PostOrder(pveOutcomeOrder);
			if (list.Count > 1)
			{
				list.RemoveAt(0);
			}
			else
			{
				this.RefillPVEOutcomes(list);
			}
		}
	}

	/// <summary>
	/// When a minor or pirate empire loses the ability to start hacks against the other empire in
	/// the changed relation, each of its operations aimed at a system of that empire is cancelled.
	/// </summary>
	private void CancelMinorHackIfNecessary(DiplomaticRelationStateChangeEventArgs e)
	{
		bool canInitiateHack = DepartmentOfForeignAffairs.HasDiplomaticAbility(e.Empire, e.EmpireWithWhichTheStatusChange, DiplomaticAbilityDefinition.Names.MinorToMajorHackInitiate);
		if (!canInitiateHack)
		{
			List<HackingOperation> list = this.hackingOperationsByEmpireIndex[e.Empire.EmpireIndex];
			// Walks backwards because CancelHackingOperation removes the operation from this same
			// list.
			for (int i = list.Count - 1; i > -1; i--)
			{
				HackingOperation hackingOperation = list[i];
				ColonizedStarSystem targetSystem = HackingOperation.GetTargetSystem(hackingOperation.Target);
				if (targetSystem != null)
				{
					if (targetSystem.EmpireIndex == e.EmpireWithWhichTheStatusChange.EmpireIndex)
					{
						this.CancelHackingOperation(hackingOperation);
					}
				}
			}
		}
	}

	public event CollectionChangeEventHandler HackingProgramsCollectionChanged;

	public event CollectionChangeEventHandler DefenseHackingProgramEncountersCollectionChanged;

	public ReadOnlyCollection<HackingProgram> GetEmpireHackingPrograms(Empire empire)
	{
		if (empire == null)
		{
			return null;
		}
		ReadOnlyCollection<HackingProgram> result;
		if (this.readOnlyHackingProgramsByEmpireIndex.TryGetValue(empire.Index, out result))
		{
			return result;
		}
		return null;
	}

	public HackingProgram GetHackingProgramByGUID(GameEntityGUID guid)
	{
		foreach (KeyValuePair<int, List<HackingProgram>> empirePrograms in this.hackingProgramsByEmpireIndex)
		{
			for (int i = empirePrograms.Value.Count - 1; i >= 0; i--)
			{
				HackingProgram hackingProgram = empirePrograms.Value[i];
				if (hackingProgram.GUID == guid)
				{
					return hackingProgram;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Generates the program from its definition, then preloads, loads and client-initializes it.
	/// It then records the program under the initiator, attaches it to the initiator's hacking
	/// simulation object, refreshes the initiator, and registers it before the Add event.
	/// </summary>
	public HackingProgram StartHackingProgram(GameEntityGUID guid, HackingProgramDefinition definition, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
	{
		HackingProgram hackingProgram = definition.GenerateProgram(guid, initiator, target, context);
		hackingProgram.PreloadGame(base.Game);
		hackingProgram.LoadGame(base.Game);
		hackingProgram.ClientInitialize();
		Game.AssertNotNull(this.hackingProgramsByEmpireIndex);
		Game.AssertNotNull(this.hackingProgramsByEmpireIndex[initiator.Index]);
		this.hackingProgramsByEmpireIndex[initiator.Index].Add(hackingProgram);
		this.hackingSimulationObjectsByEmpireIndex[initiator.Index].AddChild(hackingProgram);
		initiator.Refresh(false);
		this.gameEntityRepositoryService.Register(hackingProgram);
		if (this.HackingProgramsCollectionChanged != null)
		{
			this.HackingProgramsCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, hackingProgram));
		}
		return hackingProgram;
	}

	/// <summary>
	/// Terminate and cancel share one teardown and differ only in ClientTerminate versus
	/// ClientCancel. ClientFinalize runs in both, before the program is detached, the initiator
	/// refreshed and the program disposed.
	/// </summary>
	public void TerminateHackingProgram(HackingProgram program)
	{
		program.ClientTerminate();
		program.ClientFinalize();
		this.hackingProgramsByEmpireIndex[program.Initiator.Index].Remove(program);
		this.hackingSimulationObjectsByEmpireIndex[program.Initiator.Index].RemoveChild(program);
		program.Initiator.Refresh(false);
		if (this.HackingProgramsCollectionChanged != null)
		{
			this.HackingProgramsCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, program));
		}
		this.gameEntityRepositoryService.Unregister(program);
		program.Dispose();
	}

	public void CancelHackingProgram(HackingProgram program)
	{
		program.ClientCancel();
		program.ClientFinalize();
		this.hackingProgramsByEmpireIndex[program.Initiator.Index].Remove(program);
		this.hackingSimulationObjectsByEmpireIndex[program.Initiator.Index].RemoveChild(program);
		program.Initiator.Refresh(false);
		if (this.HackingProgramsCollectionChanged != null)
		{
			this.HackingProgramsCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, program));
		}
		this.gameEntityRepositoryService.Unregister(program);
		program.Dispose();
	}

	/// <summary>
	/// Records an encounter for the operation at the node for the current turn. On first use it
	/// creates the node's list and its read-only view, so GetDefenseHackingProgramEncounters can
	/// find them.
	/// </summary>
	public void AddDefenseHackingProgramEncounter(NodePosition nodePosition, HackingOperation breachingOperation, DefenseHackingProgram breachedProgram)
	{
		if (!this.defenseHackingProgramEncounters.ContainsKey(nodePosition))
		{
			this.defenseHackingProgramEncounters[nodePosition] = new List<DefenseHackingProgramEncounter>();
			this.readOnlyDefenseHackingProgramEncounters[(int)nodePosition] = this.defenseHackingProgramEncounters[nodePosition].AsReadOnly();
		}
		DefenseHackingProgramEncounter defenseHackingProgramEncounter = new DefenseHackingProgramEncounter(breachingOperation, base.Game.Turn, nodePosition);
		this.defenseHackingProgramEncounters[nodePosition].Add(defenseHackingProgramEncounter);
		if (this.DefenseHackingProgramEncountersCollectionChanged != null)
		{
			this.DefenseHackingProgramEncountersCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, defenseHackingProgramEncounter));
		}
	}

	/// <summary>
	/// Returns null for an invalid position or for a node without encounters.
	/// </summary>
	public ReadOnlyCollection<DefenseHackingProgramEncounter> GetDefenseHackingProgramEncounters(NodePosition position)
	{
		if (!position.IsValid)
		{
			return null;
		}
		ReadOnlyCollection<DefenseHackingProgramEncounter> result;
		if (this.readOnlyDefenseHackingProgramEncounters.TryGetValue((int)position, out result))
		{
			return result;
		}
		return null;
	}

	/// <summary>
	/// Raised with null arguments at the end of each RefreshTraitorsResources.
	/// </summary>
	public event EventHandler TraitorsGainsRefreshed;

	/// <summary>
	/// Only major empires have totals; an index at or past that count logs a warning and returns
	/// null.
	/// </summary>
	public Dictionary<StaticString, float> GetTraitorsGains(int empireIndex)
	{
		if (empireIndex < this.totalTraitorGains.Length)
		{
			return this.totalTraitorGains[empireIndex];
		}
		Game.LogWarning("Cannot retrieve gains of a non-major empire.", new object[0]);
		return null;
	}

	/// <summary>
	/// Returns what the first empire gains from traitors in the second. Either index outside the
	/// major empires gives null with a warning, and equal indices give the unset diagonal entry,
	/// which is null.
	/// </summary>
	public Dictionary<StaticString, float> GetTraitorsGains(int empireIndex, int secondEmpireIndex)
	{
		if (empireIndex >= this.traitorGainsByEmpireIndex.Length)
		{
			Game.LogWarning("Cannot retrieve gains of a non-major empire.", new object[0]);
			return null;
		}
		if (secondEmpireIndex >= this.traitorGainsByEmpireIndex[empireIndex].Length)
		{
			Game.LogWarning("Cannot retrieve gains of an empire over a non-major empire.", new object[0]);
			return null;
		}
		return this.traitorGainsByEmpireIndex[empireIndex][secondEmpireIndex];
	}

	/// <summary>
	/// Returns the traitor count of the threshold above the one reached. Example with counts 10, 5
	/// and 2: 6 traitors reach 5 and return 10, 1 traitor reaches none and returns 2, and 12
	/// traitors reach 10 and, with nothing higher, return 10. With no traitors the lowest threshold
	/// is returned, and with no thresholds 0.
	/// </summary>
	public int GetNextTraitorsThreshold(int empireIndex, int secondEmpireIndex)
	{
		if (this.traitorBonusThresholdDefinitions.Length <= 0)
		{
			return 0;
		}
		int traitorsCount = this.departmentsOfIntelligence[empireIndex].GetTraitorsCount(secondEmpireIndex);
		if (traitorsCount <= 0)
		{
			return this.traitorBonusThresholdDefinitions[this.traitorBonusThresholdDefinitions.Length - 1].Count;
		}
		int thresholdIndex = -1;
		for (int i = 0; i < this.traitorBonusThresholdDefinitions.Length; i++)
		{
			if (this.traitorBonusThresholdDefinitions[i].Count <= traitorsCount)
			{
				thresholdIndex = i;
				break;
			}
		}
		if (thresholdIndex == -1)
		{
			thresholdIndex = this.traitorBonusThresholdDefinitions.Length - 1;
		}
		else if (thresholdIndex > 0)
		{
			thresholdIndex--;
		}
		TraitorBonusThresholdDefinition traitorBonusThresholdDefinition = this.traitorBonusThresholdDefinitions[thresholdIndex];
		return traitorBonusThresholdDefinition.Count;
	}

	/// <summary>
	/// Yields the thresholds from lowest to highest, the reverse of the stored order.
	/// </summary>
	public IEnumerable<TraitorBonusThresholdDefinition> GetTraitorBonusThresholds()
	{
		for (int i = this.traitorBonusThresholdDefinitions.Length - 1; i >= 0; i--)
		{
			yield return this.traitorBonusThresholdDefinitions[i];
		}
	}

	/// <summary>
	/// Removes up to count of the empire's traitors from the system, clamped to how many it has,
	/// and refreshes traitor state. It then converts that many of the empire's major-affinity
	/// population in its best system into the matching "Super" population and pays out the rest as
	/// resources. Example: 5 traitors and 3 major-affinity population give 3 converted and 2 paid.
	/// Without a Super definition, the method stops after removing the traitors.
	/// </summary>
	public void TransformTraitorsIntoSuperPopulation(ColonizedStarSystem targetSystem, Empire empire, int count)
	{
		count = Math.Min(count, targetSystem.GetTraitorsCount(empire));
		targetSystem.RemoveTraitorsOfEmpire(empire, count);
		this.NotifyTraitorsChanged();
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(service);
		service.RefreshTraitors(targetSystem.Node);
		IDatabase<PopulationDefinition> populationDatabase = Databases.GetDatabase<PopulationDefinition>(false);
		Game.AssertNotNull(populationDatabase);
		StaticString majorAffinity = empire.Faction.MajorPopulationAffinity.Affinity;
		StaticString superAffinity = "Super" + majorAffinity;
		PopulationDefinition populationDefinition;
		if (!populationDatabase.TryGetValue(superAffinity, out populationDefinition))
		{
			return;
		}
		DepartmentOfTheInterior interiorDepartment = empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(interiorDepartment);
		ColonizedStarSystem bestSystem = interiorDepartment.BestSystem;
		int convertedCount;
		if (bestSystem != null)
		{
			convertedCount = Math.Min(bestSystem.GetPopulationCountByAffinity(majorAffinity), count);
			if (convertedCount > 0)
			{
				// The removal and the addition use the same count, so the best system's total
				// population does not change.
				interiorDepartment.TransferPopulationOnStarSystem(bestSystem, majorAffinity, -convertedCount, null, false, null);
				interiorDepartment.TransferPopulationOnStarSystem(bestSystem, superAffinity, convertedCount, null, false, null);
			}
		}
		else
		{
			convertedCount = 0;
		}
		int paidOutCount = count - convertedCount;
		if (paidOutCount > 0)
		{
			this.resourcesGainCache.Clear();
			interiorDepartment.FillResourcesGainFromPopulationLoss(paidOutCount, this.resourcesGainCache);
			DepartmentOfTheTreasury treasuryDepartment = empire.GetAgency<DepartmentOfTheTreasury>();
			Game.AssertNotNull(treasuryDepartment);
			foreach (KeyValuePair<StaticString, float> resourceGain in this.resourcesGainCache)
			{
				treasuryDepartment.TryTransferResources(empire, resourceGain.Key, resourceGain.Value);
			}
		}
	}

	/// <summary>
	/// The first pass zeroes every gains property, strips threshold descriptors from each relation
	/// object, clears the gain tables and refreshes each empire. The second pass takes each ordered
	/// pair and finds the highest threshold reached by l's traitors in m; those descriptors go on
	/// m's relation object towards l. For each transferred resource, l gains m's property value
	/// times the ratio read there; for example, a value of 200 and a ratio of 0.05 give 10. Each
	/// gain is added to the pair table, l's total and l's diplomacy gains property.
	/// </summary>
	public void RefreshTraitorsResources()
	{
		for (int i = 0; i < this.relationSimulationObjectWrappers.Length; i++)
		{
			this.totalTraitorGains[i].Clear();
			for (int j = 0; j < this.traitorBonusProperties.Count; j++)
			{
				StaticString propertyName = this.traitorBonusProperties[j];
				this.diplomacySimulationObjects[i].SetPropertyBaseValue(propertyName, 0f);
			}
			SimulationObjectWrapper[] relationWrappers = this.relationSimulationObjectWrappers[i];
			for (int k = 0; k < relationWrappers.Length; k++)
			{
				if (i != k)
				{
					SimulationObjectWrapper relationWrapper = relationWrappers[k];
					relationWrapper.RemoveDescriptorByType(TraitorBonusThresholdDefinition.DescriptorType);
					// The diagonal holds no dictionary, which is why the i != k guard is needed.
					this.traitorGainsByEmpireIndex[i][k].Clear();
				}
			}
			this.Game.Empires[i].Refresh(true);
		}
		for (int l = 0; l < this.relationSimulationObjectWrappers.Length; l++)
		{
			DepartmentOfIntelligence departmentOfIntelligence = this.departmentsOfIntelligence[l];
			SimulationObject simulationObject = this.diplomacySimulationObjects[l];
			SimulationObjectWrapper[] relationWrappers = this.relationSimulationObjectWrappers[l];
			for (int m = 0; m < relationWrappers.Length; m++)
			{
				if (l != m)
				{
					int traitorsCount = departmentOfIntelligence.GetTraitorsCount(m);
					if (traitorsCount > 0)
					{
						TraitorBonusThresholdDefinition traitorBonusThresholdDefinition = null;
						for (int n = 0; n < this.traitorBonusThresholdDefinitions.Length; n++)
						{
							if (this.traitorBonusThresholdDefinitions[n].Count <= traitorsCount)
							{
								traitorBonusThresholdDefinition = this.traitorBonusThresholdDefinitions[n];
								break;
							}
						}
						if (traitorBonusThresholdDefinition != null)
						{
							// Descriptors go on the victim's object towards the holder, entry
							// [m][l], and the ratio is read back from that object after its
							// refresh.
							SimulationObjectWrapper holderRelationWrapper = this.relationSimulationObjectWrappers[m][l];
							for (int descriptorIndex = 0; descriptorIndex < traitorBonusThresholdDefinition.Descriptors.Length; descriptorIndex++)
							{
								SimulationDescriptor simulationDescriptor = traitorBonusThresholdDefinition.Descriptors[descriptorIndex];
								Data.Assert(simulationDescriptor.Type == TraitorBonusThresholdDefinition.DescriptorType, "{0} must be of type {1}", new object[]
								{
									simulationDescriptor.Name,
									TraitorBonusThresholdDefinition.DescriptorType
								});
								holderRelationWrapper.AddDescriptor(simulationDescriptor, false);
							}
							holderRelationWrapper.Refresh(true);
							Empire empire = this.Game.Empires[m];
							for (int resourceIndex = 0; resourceIndex < traitorBonusThresholdDefinition.TransferredResources.Length; resourceIndex++)
							{
								float transferRatio = holderRelationWrapper.GetPropertyValue(traitorBonusThresholdDefinition.TransferredResources[resourceIndex].RatioPropertyName);
								if (transferRatio > 0f)
								{
									float victimPropertyValue = empire.GetPropertyValue(traitorBonusThresholdDefinition.TransferredResources[resourceIndex].EmpirePropertyName);
									if (victimPropertyValue > 0f)
									{
										float traitorGain = victimPropertyValue * transferRatio;
										StaticString resourceName = traitorBonusThresholdDefinition.TransferredResources[resourceIndex].ResourceName;
										this.traitorGainsByEmpireIndex[l][m][resourceName] = traitorGain;
										if (!this.totalTraitorGains[l].ContainsKey(resourceName))
										{
											this.totalTraitorGains[l][resourceName] = 0f;
										}
										this.totalTraitorGains[l][resourceName] += traitorGain;
										StaticString gainsPropertyName = traitorBonusThresholdDefinition.TransferredResources[resourceIndex].GainsPropertyName;
										float currentGains = simulationObject.GetPropertyValue(gainsPropertyName);
										simulationObject.SetPropertyBaseValue(gainsPropertyName, currentGains + traitorGain);
										if (!this.empireIndexCache.Contains(l))
										{
											this.empireIndexCache.Add(l);
										}
										if (!this.empireIndexCache.Contains(m))
										{
											this.empireIndexCache.Add(m);
										}
									}
								}
							}
							simulationObject.Refresh();
						}
					}
				}
			}
		}
		// Each empire that took part in a transfer is refreshed once, however many resources it
		// touched.
		for (int cacheIndex = 0; cacheIndex < this.empireIndexCache.Count; cacheIndex++)
		{
			this.Game.Empires[this.empireIndexCache[cacheIndex]].Refresh(false);
		}
		this.empireIndexCache.Clear();
		if (this.TraitorsGainsRefreshed != null)
		{
			this.TraitorsGainsRefreshed(this, null);
		}
	}

	/// <summary>
	/// Defers the recompute to the next ClientUpdate, so several changes before it cost a single
	/// refresh.
	/// </summary>
	public void NotifyTraitorsChanged()
	{
		this.traitorsDirty = true;
	}

	/// <summary>
	/// Test helper. It takes the active player's first operation, which must exist, and posts a
	/// start-program order on the first system along its node steps that the player owns.
	/// </summary>
	[UnitTestMethod("Game/Hacking/Programs", TestMethodAttribute.Scope.Methods)]
	public static void UnitTest_CreateProgram()
	{
		IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
		Empire empire = service.ActivePlayerController.Empire as Empire;
		IHackingService hackingService = Services.GetService<IHackingService>();
		ReadOnlyCollection<HackingOperation> empireHackingOperations = hackingService.GetEmpireHackingOperations(empire);
		HackingOperation hackingOperation = empireHackingOperations[0];
		ColonizedStarSystem colonizedStarSystem = null;
		IColonizedStarSystemRepositoryService colonyRepository = Services.GetService<IColonizedStarSystemRepositoryService>();
		for (int i = 0; i < hackingOperation.Steps.Length; i++)
		{
			NodeHackingOperationStep nodeHackingOperationStep = hackingOperation.Steps[i] as NodeHackingOperationStep;
			if (nodeHackingOperationStep != null)
			{
				if (colonyRepository.TryGetColony(nodeHackingOperationStep.Position, out colonizedStarSystem))
				{
					if (colonizedStarSystem.Empire == empire)
					{
						OrderStartHackingProgram order = new OrderStartHackingProgram(empire.GUID, new StaticString("SlowDownHackingDefenseHackingProgram"), colonizedStarSystem.GUID, null);
						service.ActivePlayerController.PostOrder(order);
						break;
					}
				}
			}
		}
	}

	public ReadOnlyCollection<HackingViewer> GetEmpireHackingViewers(Empire empire)
	{
		if (empire == null)
		{
			return null;
		}
		ReadOnlyCollection<HackingViewer> result;
		if (this.readOnlyHackingViewersByEmpireIndex.TryGetValue(empire.Index, out result))
		{
			return result;
		}
		return null;
	}

	/// <summary>
	/// Creates a viewer and fills its viewed operations from the current state, then records and
	/// registers it before the Add event.
	/// </summary>
	public void PlaceHackingViewer(GameEntityGUID guid, int empireIndex, NodePosition position)
	{
		HackingViewer hackingViewer = new HackingViewer(guid, empireIndex, position);
		hackingViewer.LoadGame(base.Game);
		hackingViewer.InitViewedOperations();
		this.hackingViewersByEmpireIndex[empireIndex].Add(hackingViewer);
		this.gameEntityRepositoryService.Register(hackingViewer);
		if (this.HackingViewersCollectionChanged != null)
		{
			this.HackingViewersCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, hackingViewer));
		}
	}

	public void RemoveHackingViewer(HackingViewer viewer)
	{
		this.hackingViewersByEmpireIndex[viewer.EmpireIndex].Remove(viewer);
		this.gameEntityRepositoryService.Unregister(viewer);
		if (this.HackingViewersCollectionChanged != null)
		{
			this.HackingViewersCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, viewer));
		}
	}

	/// <summary>
	/// Builds what is drawn for the player: its own operations from step 0, each operation seen
	/// through its viewers from that viewer's starting step, and traces by other empires aimed at
	/// the player's operations. The second and third groups go through
	/// AddHackingOperationRenderingInfo, which lists each operation only once.
	/// </summary>
	public void FillHackingOperationRenderingInfos(Empire playerEmpire, List<HackingOperationRenderingInfo> hackingOperationRenderingInfos)
	{
		ReadOnlyCollection<HackingOperation> empireHackingOperations = this.GetEmpireHackingOperations(playerEmpire);
		for (int i = 0; i < empireHackingOperations.Count; i++)
		{
			HackingOperationRenderingInfo item = new HackingOperationRenderingInfo(empireHackingOperations[i], 0);
			hackingOperationRenderingInfos.Add(item);
		}
		ReadOnlyCollection<HackingViewer> empireHackingViewers = this.GetEmpireHackingViewers(playerEmpire);
		for (int j = 0; j < empireHackingViewers.Count; j++)
		{
			HackingViewer hackingViewer = empireHackingViewers[j];
			for (int k = 0; k < hackingViewer.ViewedOperations.Count; k++)
			{
				HackingViewer.ViewedOperation viewedOperation = hackingViewer.ViewedOperations[k];
				HackingOperation viewedHackingOperation = this.GetHackingOperationByGUID(viewedOperation.OperationGUID);
				this.AddHackingOperationRenderingInfo(viewedHackingOperation, viewedOperation.StartingStep, hackingOperationRenderingInfos);
			}
		}
		for (int l = 0; l < base.Game.Empires.Length; l++)
		{
			Empire empire = base.Game.Empires[l];
			if (empire != playerEmpire)
			{
				// Indexes every empire's view directly, relying on InitializeIFN and LoadGame
				// having built one view per empire.
				ReadOnlyCollection<HackingOperation> readOnlyCollection = this.readOnlyHackingOperationsByEmpireIndex[l];
				for (int m = 0; m < readOnlyCollection.Count; m++)
				{
					HackingOperation hackingOperation = readOnlyCollection[m];
					if (hackingOperation.IsTraceOperation)
					{
						HackingOperation tracedOperation = this.GetHackingOperationByGUID(hackingOperation.TracedOperationGUID);
						Game.AssertNotNull(tracedOperation);
						if (tracedOperation.Start != null)
						{
							if (tracedOperation.Start.Empire == playerEmpire)
							{
								this.AddHackingOperationRenderingInfo(hackingOperation, 0, hackingOperationRenderingInfos);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// When the operation is already listed, keeps the lower starting step and writes the updated
	/// entry back at its index; otherwise appends a new entry. Example: an entry at step 3 and a
	/// new request at step 1 become one entry at step 1.
	/// </summary>
	private void AddHackingOperationRenderingInfo(HackingOperation operation, int startingStep, List<HackingOperationRenderingInfo> hackingOperationRenderingInfos)
	{
		for (int i = 0; i < hackingOperationRenderingInfos.Count; i++)
		{
			HackingOperationRenderingInfo value = hackingOperationRenderingInfos[i];
			if (value.Operation == operation)
			{
				if (value.StartingStep > startingStep)
				{
					value.StartingStep = startingStep;
					hackingOperationRenderingInfos[i] = value;
				}
				return;
			}
		}
		HackingOperationRenderingInfo item = new HackingOperationRenderingInfo(operation, startingStep);
		hackingOperationRenderingInfos.Add(item);
	}

	/// <summary>
	/// Binds the repository and pirate services first, then publishes this manager as
	/// IHackingService, then reads whether this session is the host.
	/// </summary>
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		yield return base.BindService<IGameEntityRepositoryService>(delegate(IGameEntityRepositoryService service)
		{
			this.gameEntityRepositoryService = service;
		});
		Game.AssertNotNull(this.gameEntityRepositoryService);
		yield return base.BindService<IPiratesManagementService>(delegate(IPiratesManagementService service)
		{
			this.piratesManagementService = service;
		});
		Game.AssertNotNull(this.piratesManagementService);
		serviceContainer.AddService<IHackingService>(this);
		ISessionService sessionService = Services.GetService<ISessionService>();
		this.isHosting = sessionService.Session.IsHosting;
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IHackingService>();
		this.piratesManagementService = null;
		base.UnbindServices(serviceContainer);
	}

	/// <summary>
	/// Runs after serialization. It reads the availability flag and the PVE unlock turn, scaled by
	/// the first empire's multiplier (a registry value of 30 with a multiplier of 1.5 gives 45),
	/// and creates whatever the save lacked. It then loads and registers each entity kind and drops
	/// programs that fail to preload or load. Finally it sizes the traitor tables to the major
	/// empires, sorts the thresholds, subscribes to minor and pirate relation changes, and parses
	/// the forbidden categories.
	/// </summary>
	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
		Gui.AssertNotNull(downloadableContentService);
		this.isDownloadableContentShared = downloadableContentService.IsShared(DownloadableContent18.ReadOnlyName);
		this.pveHackingUnlockTurn = Runtime.Registry.GetValue<int>(HackingManager.PVEHackingUnlockTurnRegistryKey, -1);
		this.pveHackingUnlockTurn = (int)Math.Ceiling((double)((float)this.pveHackingUnlockTurn * game.Empires[0].GetPropertyValue(SimulationProperties.Empire.GameSpeedMinorPirateHackingStartMultiplier)));
		this.InitializeIFN(game);
		// Programs are preloaded and registered before the other entities load. A program that
		// fails preload is disposed and removed, and i steps back so the next entry is not
		// skipped.
		foreach (KeyValuePair<int, List<HackingProgram>> empirePrograms in this.hackingProgramsByEmpireIndex)
		{
			for (int i = 0; i < empirePrograms.Value.Count; i++)
			{
				HackingProgram hackingProgram = empirePrograms.Value[i];
				if (!hackingProgram.PreloadGame(game))
				{
					hackingProgram.Dispose();
					empirePrograms.Value.RemoveAt(i);
					i--;
				}
				else
				{
					this.gameEntityRepositoryService.Register(hackingProgram);
				}
			}
		}
		foreach (KeyValuePair<int, List<HackingOperationBackdoor>> empireBackdoors in this.hackingBackdoorsByEmpireIndex)
		{
			for (int j = 0; j < empireBackdoors.Value.Count; j++)
			{
				HackingOperationBackdoor hackingOperationBackdoor = empireBackdoors.Value[j];
				hackingOperationBackdoor.LoadGame(game);
				this.hackingSimulationObjectsByEmpireIndex[hackingOperationBackdoor.Empire.Index].AddChild(hackingOperationBackdoor);
				this.gameEntityRepositoryService.Register(hackingOperationBackdoor);
			}
		}
		this.readOnlyHackingBeaconsByEmpireIndex = new Dictionary<int, ReadOnlyCollection<HackingBeacon>>();
		foreach (KeyValuePair<int, List<HackingBeacon>> empireBeacons in this.hackingBeaconsByEmpireIndex)
		{
			this.readOnlyHackingBeaconsByEmpireIndex[empireBeacons.Key] = empireBeacons.Value.AsReadOnly();
			for (int k = 0; k < empireBeacons.Value.Count; k++)
			{
				HackingBeacon hackingBeacon = empireBeacons.Value[k];
				hackingBeacon.LoadGame(game);
				this.hackingSimulationObjectsByEmpireIndex[hackingBeacon.EmpireIndex].AddChild(hackingBeacon);
				this.gameEntityRepositoryService.Register(hackingBeacon);
			}
		}
		this.readOnlyHackingOperationsByEmpireIndex = new Dictionary<int, ReadOnlyCollection<HackingOperation>>();
		foreach (KeyValuePair<int, List<HackingOperation>> empireOperations in this.hackingOperationsByEmpireIndex)
		{
			this.readOnlyHackingOperationsByEmpireIndex[empireOperations.Key] = empireOperations.Value.AsReadOnly();
			for (int l = 0; l < empireOperations.Value.Count; l++)
			{
				empireOperations.Value[l].LoadGame(game);
				this.gameEntityRepositoryService.Register(empireOperations.Value[l]);
			}
		}
		this.readOnlyHackingProgramsByEmpireIndex = new Dictionary<int, ReadOnlyCollection<HackingProgram>>();
		foreach (KeyValuePair<int, List<HackingProgram>> empireProgramsToLoad in this.hackingProgramsByEmpireIndex)
		{
			this.readOnlyHackingProgramsByEmpireIndex[empireProgramsToLoad.Key] = empireProgramsToLoad.Value.AsReadOnly();
			for (int m = 0; m < empireProgramsToLoad.Value.Count; m++)
			{
				HackingProgram programToLoad = empireProgramsToLoad.Value[m];
				// A program that fails its full load is removed the same way; only the programs
				// that load join the hacking simulation object.
				if (!programToLoad.LoadGame(game))
				{
					programToLoad.Dispose();
					empireProgramsToLoad.Value.RemoveAt(m);
					m--;
				}
				else
				{
					this.hackingSimulationObjectsByEmpireIndex[programToLoad.Initiator.Index].AddChild(programToLoad);
				}
			}
		}
		this.readOnlyHackingViewersByEmpireIndex = new Dictionary<int, ReadOnlyCollection<HackingViewer>>();
		foreach (KeyValuePair<int, List<HackingViewer>> empireViewers in this.hackingViewersByEmpireIndex)
		{
			this.readOnlyHackingViewersByEmpireIndex[empireViewers.Key] = empireViewers.Value.AsReadOnly();
			for (int n = 0; n < empireViewers.Value.Count; n++)
			{
				empireViewers.Value[n].LoadGame(game);
				this.gameEntityRepositoryService.Register(empireViewers.Value[n]);
			}
		}
		int majorEmpiresCount = game.MajorEmpiresCount;
		this.relationSimulationObjectWrappers = new SimulationObjectWrapper[majorEmpiresCount][];
		this.traitorGainsByEmpireIndex = new Dictionary<StaticString, float>[majorEmpiresCount][];
		this.totalTraitorGains = new Dictionary<StaticString, float>[majorEmpiresCount];
		this.diplomacySimulationObjects = new SimulationObject[majorEmpiresCount];
		this.departmentsOfIntelligence = new DepartmentOfIntelligence[majorEmpiresCount];
		for (int majorEmpireIndex = 0; majorEmpireIndex < majorEmpiresCount; majorEmpireIndex++)
		{
			DepartmentOfForeignAffairs foreignAffairs = game.Empires[majorEmpireIndex].GetAgency<DepartmentOfForeignAffairs>();
			Game.AssertNotNull(foreignAffairs);
			this.diplomacySimulationObjects[majorEmpireIndex] = foreignAffairs.DiplomacySimulationObject;
			this.departmentsOfIntelligence[majorEmpireIndex] = game.Empires[majorEmpireIndex].GetAgency<DepartmentOfIntelligence>();
			Game.AssertNotNull(this.departmentsOfIntelligence[majorEmpireIndex]);
			this.relationSimulationObjectWrappers[majorEmpireIndex] = new SimulationObjectWrapper[majorEmpiresCount];
			this.traitorGainsByEmpireIndex[majorEmpireIndex] = new Dictionary<StaticString, float>[majorEmpiresCount];
			this.totalTraitorGains[majorEmpireIndex] = new Dictionary<StaticString, float>();
			for (int otherMajorEmpireIndex = 0; otherMajorEmpireIndex < majorEmpiresCount; otherMajorEmpireIndex++)
			{
				if (majorEmpireIndex != otherMajorEmpireIndex)
				{
					this.relationSimulationObjectWrappers[majorEmpireIndex][otherMajorEmpireIndex] = foreignAffairs.GetDiplomaticEmpireSimulationObject(otherMajorEmpireIndex);
					this.traitorGainsByEmpireIndex[majorEmpireIndex][otherMajorEmpireIndex] = new Dictionary<StaticString, float>();
				}
			}
		}
		List<TraitorBonusThresholdDefinition> thresholds = new List<TraitorBonusThresholdDefinition>();
		IDatabase<TraitorBonusThresholdDefinition> thresholdDatabase = Databases.GetDatabase<TraitorBonusThresholdDefinition>(false);
		Game.AssertNotNull(thresholdDatabase);
		foreach (TraitorBonusThresholdDefinition thresholdDefinition in thresholdDatabase)
		{
			thresholds.Add(thresholdDefinition);
			for (int resourceIndex = 0; resourceIndex < thresholdDefinition.TransferredResources.Length; resourceIndex++)
			{
				if (!this.traitorBonusProperties.Contains(thresholdDefinition.TransferredResources[resourceIndex].GainsPropertyName))
				{
					this.traitorBonusProperties.Add(thresholdDefinition.TransferredResources[resourceIndex].GainsPropertyName);
				}
			}
		}
		// GetNextTraitorsThreshold and RefreshTraitorsResources both depend on this descending
		// Count order.
		thresholds.Sort((TraitorBonusThresholdDefinition left, TraitorBonusThresholdDefinition right) => -left.Count.CompareTo(right.Count));
		this.traitorBonusThresholdDefinitions = thresholds.ToArray();
		// Forces a traitor recompute on the first ClientUpdate after loading.
		this.traitorsDirty = true;
		this.registeredToForeignAffairs = new List<DepartmentOfForeignAffairs>();
		for (int gameEmpireIndex = 0; gameEmpireIndex < base.Game.Empires.Length; gameEmpireIndex++)
		{
			Empire empire = base.Game.Empires[gameEmpireIndex];
			if (empire is MinorEmpire || empire is PirateEmpire)
			{
				DepartmentOfForeignAffairs watchedForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
				this.registeredToForeignAffairs.Add(watchedForeignAffairs);
				// Only minor and pirate departments are watched; their relation changes feed
				// CancelMinorHackIfNecessary.
				watchedForeignAffairs.DiplomaticRelationStateChange += new EventHandler<DiplomaticRelationStateChangeEventArgs>(this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange);
			}
		}
		if (this.forbiddenSpecialCategories == null)
		{
			string value = Runtime.Registry.GetValue<string>(HackingManager.BeaconForbiddenSpecialNodeCategoriesRegistryKey, string.Empty);
			string[] categoryNames = value.Split(new char[]
			{
				';'
			});
			this.forbiddenSpecialCategories = new StaticString[categoryNames.Length];
			for (int categoryIndex = 0; categoryIndex < categoryNames.Length; categoryIndex++)
			{
				this.forbiddenSpecialCategories[categoryIndex] = new StaticString(categoryNames[categoryIndex]);
			}
		}
	}

	/// <summary>
	/// Unregisters every entity of each kind, releases or disposes it and clears its list. It then
	/// releases the cached estimate steps, drops the traitor tables and unsubscribes from relation
	/// changes before the base release.
	/// </summary>
	protected override void Releasing()
	{
		if (this.hackingOperationsByEmpireIndex != null)
		{
			foreach (KeyValuePair<int, List<HackingOperation>> empireOperations in this.hackingOperationsByEmpireIndex)
			{
				for (int i = 0; i < empireOperations.Value.Count; i++)
				{
					this.gameEntityRepositoryService.Unregister(empireOperations.Value[i]);
					empireOperations.Value[i].Release();
				}
				empireOperations.Value.Clear();
			}
			this.hackingOperationsByEmpireIndex.Clear();
		}
		if (this.hackingProgramsByEmpireIndex != null)
		{
			foreach (KeyValuePair<int, List<HackingProgram>> empirePrograms in this.hackingProgramsByEmpireIndex)
			{
				for (int j = 0; j < empirePrograms.Value.Count; j++)
				{
					this.gameEntityRepositoryService.Unregister(empirePrograms.Value[j]);
					empirePrograms.Value[j].Dispose();
				}
				empirePrograms.Value.Clear();
			}
			this.hackingProgramsByEmpireIndex.Clear();
		}
		if (this.hackingBackdoorsByEmpireIndex != null)
		{
			foreach (KeyValuePair<int, List<HackingOperationBackdoor>> empireBackdoors in this.hackingBackdoorsByEmpireIndex)
			{
				for (int k = 0; k < empireBackdoors.Value.Count; k++)
				{
					this.gameEntityRepositoryService.Unregister(empireBackdoors.Value[k]);
					empireBackdoors.Value[k].Dispose();
				}
				empireBackdoors.Value.Clear();
			}
			this.hackingBackdoorsByEmpireIndex.Clear();
		}
		if (this.hackingBeaconsByEmpireIndex != null)
		{
			foreach (KeyValuePair<int, List<HackingBeacon>> empireBeacons in this.hackingBeaconsByEmpireIndex)
			{
				for (int l = 0; l < empireBeacons.Value.Count; l++)
				{
					this.gameEntityRepositoryService.Unregister(empireBeacons.Value[l]);
					empireBeacons.Value[l].Dispose();
				}
				empireBeacons.Value.Clear();
			}
			this.hackingBeaconsByEmpireIndex.Clear();
		}
		if (this.hackingViewersByEmpireIndex != null)
		{
			foreach (KeyValuePair<int, List<HackingViewer>> empireViewers in this.hackingViewersByEmpireIndex)
			{
				for (int m = 0; m < empireViewers.Value.Count; m++)
				{
					this.gameEntityRepositoryService.Unregister(empireViewers.Value[m]);
					empireViewers.Value[m].Release();
				}
				empireViewers.Value.Clear();
			}
			this.hackingViewersByEmpireIndex.Clear();
		}
		this.gameEntityRepositoryService = null;
		if (this.cachedMoveStep != null)
		{
			this.cachedMoveStep.Release();
			this.cachedMoveStep = null;
			this.cachedNodeStep.Release();
			this.cachedNodeStep = null;
		}
		this.diplomacySimulationObjects = null;
		this.relationSimulationObjectWrappers = null;
		this.traitorBonusThresholdDefinitions = null;
		for (int n = 0; n < this.registeredToForeignAffairs.Count; n++)
		{
			this.registeredToForeignAffairs[n].DiplomaticRelationStateChange -= new EventHandler<DiplomaticRelationStateChangeEventArgs>(this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange);
		}
		this.registeredToForeignAffairs = null;
		this.forbiddenSpecialCategories = null;
		base.Releasing();
	}

	/// <summary>
	/// Does nothing unless hacking is available. Pending PVE outcomes are picked on every call. The
	/// rest runs once per turn, guarded by serverCurrentTurn: each program's server turn start,
	/// then, once the unlock turn is reached, PVE operations and defense programs.
	/// </summary>
	public void ServerBeginTurn(PlayerController serverPlayerController)
	{
		if (!this.isDownloadableContentShared)
		{
			return;
		}
		this.ServerPickPVEOutcomesIFN(serverPlayerController);
		IEndTurnService service = Services.GetService<IEndTurnService>();
		if (this.serverCurrentTurn >= service.Turn)
		{
			return;
		}
		this.serverCurrentTurn = service.Turn;
		foreach (KeyValuePair<int, List<HackingProgram>> empirePrograms in this.hackingProgramsByEmpireIndex)
		{
			List<HackingProgram> value = empirePrograms.Value;
			for (int i = 0; i < value.Count; i++)
			{
				HackingProgram hackingProgram = value[i];
				hackingProgram.ServerBeginTurn(serverPlayerController);
			}
		}
		// Program turn starts happen above this gate, so they run even before PVE hacking unlocks.
		if (this.pveHackingUnlockTurn > service.Turn)
		{
			return;
		}
		this.ServerStartPVEOperationsIFN(serverPlayerController);
		this.ServerStartPVEDefenseProgramsIFN(serverPlayerController);
	}

	/// <summary>
	/// Coroutine that resolves every completed major-empire operation before the turn ends. Each
	/// pass drops finalized operations and drops, with a logged error, delayed ones whose blocker
	/// was released. For each remaining undelayed operation it posts a forced outcome order and
	/// yields frame by frame until that order is processed. Operations still delayed stay in the
	/// list, and the outer loop yields a frame between passes until the list is empty.
	/// </summary>
	public IEnumerator ServerEndTurn(PlayerController serverPlayerController)
	{
		int majorEmpiresCount = base.Game.MajorEmpiresCount;
		foreach (KeyValuePair<int, List<HackingOperation>> empireOperations in this.hackingOperationsByEmpireIndex)
		{
			// Stops at the first key at or past the major empire count.
			if (empireOperations.Key >= majorEmpiresCount)
			{
				break;
			}
			for (int i = 0; i < empireOperations.Value.Count; i++)
			{
				HackingOperation hackingOperation = empireOperations.Value[i];
				// Operations aimed at an invalid mothership are left out.
				if (!hackingOperation.IsTargetingInvalidMothership && hackingOperation.CurrentStepIndex >= hackingOperation.Steps.Length)
				{
					this.completedOperationsCache.Add(hackingOperation);
				}
			}
		}
		while (this.completedOperationsCache.Count > 0)
		{
			for (int j = 0; j < this.completedOperationsCache.Count; j++)
			{
				HackingOperation operation = this.completedOperationsCache[j];
				if (operation.IsFinalized)
				{
					this.completedOperationsCache.RemoveAt(j);
					j--;
				}
				else if (operation.IsOtherActionDelayingOutcome)
				{
					// A released operation has a null Start, which is how a released blocker is
					// detected here.
					if (operation.HackingOperationDelayingOutcome.Start == null)
					{
						Game.LogError("Operation {0} is delayed by operation {1} which is released!", new object[]
						{
							operation,
							operation.HackingOperationDelayingOutcome
						});
						this.completedOperationsCache.RemoveAt(j);
						j--;
					}
				}
				else if (operation.IsTraceDelayingOutcome)
				{
					for (int k = 0; k < operation.TracingOperations.Count; k++)
					{
						HackingOperation tracingOperation = operation.TracingOperations[k];
						if (tracingOperation.Start == null)
						{
							Game.LogError("Operation {0} is delayed by trace {1} which is released!", new object[]
							{
								operation,
								tracingOperation
							});
							this.completedOperationsCache.RemoveAt(j);
							j--;
							break;
						}
					}
				}
				else
				{
					StaticString outcomeName;
					StaticString parameter;
					operation.GetSelectedOrBestValidOutcome(out outcomeName, out parameter);
					// An empty outcome name means no valid outcome is left, so the operation stops
					// being waited on and an error is logged.
					if (StaticString.IsNullOrEmpty(outcomeName))
					{
						Game.LogError("Could not find any valid outcome for {0}, it should have been finalized by the previous orders.", new object[]
						{
							operation
						});
						this.completedOperationsCache.RemoveAt(j);
						j--;
					}
					else
					{
						OrderSelectHackingOperationOutcome order = new OrderSelectHackingOperationOutcome(operation.GUID, outcomeName, parameter, true);
						this.pendingForcedOutcomeOrder = order;
						serverPlayerController.PostOrder(order, new EventHandler<TicketRaisedEventArgs>(this.OnForceOperationOutcomeOrderProcessed));
						// Waits until OnForceOperationOutcomeOrderProcessed clears the field, so
						// only one forced order is in flight at a time.
						while (this.pendingForcedOutcomeOrder != null)
						{
							yield return null;
						}
						this.completedOperationsCache.RemoveAt(j);
					}
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// Works like FindActiveOperationReachingNode, except that an operation starting at the
	/// position is returned at once.
	/// </summary>
	public HackingOperation FindFirstOperationReachingNode(Empire empire, NodePosition position)
	{
		if (empire == null)
		{
			return null;
		}
		ReadOnlyCollection<HackingOperation> readOnlyCollection;
		if (this.readOnlyHackingOperationsByEmpireIndex.TryGetValue(empire.Index, out readOnlyCollection))
		{
			for (int i = 0; i < readOnlyCollection.Count; i++)
			{
				HackingOperation hackingOperation = readOnlyCollection[i];
				if (hackingOperation.Start.NodePosition == position)
				{
					return hackingOperation;
				}
				for (int j = 0; j < hackingOperation.Steps.Length; j++)
				{
					NodeHackingOperationStep nodeHackingOperationStep = hackingOperation.Steps[j] as NodeHackingOperationStep;
					if (nodeHackingOperationStep != null && nodeHackingOperationStep.Position == position)
					{
						if (j == 0 || hackingOperation.Steps[j - 1].IsFinished)
						{
							return hackingOperation;
						}
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Clears the list, then fills it with every trace, from any empire, whose traced GUID matches.
	/// </summary>
	public void FillTracingOperations(GameEntityGUID mainOperationGUID, List<HackingOperation> tracingOperations)
	{
		tracingOperations.Clear();
		foreach (KeyValuePair<int, ReadOnlyCollection<HackingOperation>> empireOperations in this.readOnlyHackingOperationsByEmpireIndex)
		{
			foreach (HackingOperation tracingCandidate in empireOperations.Value)
			{
				if (tracingCandidate.IsTraceOperation)
				{
					if (tracingCandidate.TracedOperationGUID == mainOperationGUID)
					{
						tracingOperations.Add(tracingCandidate);
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the first operation of the empire whose traced GUID matches, or null.
	/// </summary>
	public HackingOperation GetTraceOperation(GameEntityGUID tracedOperationGUID, Empire empire)
	{
		if (empire == null)
		{
			return null;
		}
		ReadOnlyCollection<HackingOperation> readOnlyCollection;
		if (this.readOnlyHackingOperationsByEmpireIndex.TryGetValue(empire.Index, out readOnlyCollection))
		{
			for (int i = 0; i < readOnlyCollection.Count; i++)
			{
				HackingOperation hackingOperation = readOnlyCollection[i];
				if (hackingOperation.TracedOperationGUID == tracedOperationGUID)
				{
					return hackingOperation;
				}
			}
		}
		return null;
	}

	public IEnumerable<HackingOperation> GetTraceOperations(GameEntityGUID tracedOperationGUID)
	{
		foreach (KeyValuePair<int, ReadOnlyCollection<HackingOperation>> empireOperations in this.readOnlyHackingOperationsByEmpireIndex)
		{
			ReadOnlyCollection<HackingOperation> operations = empireOperations.Value;
			int indexOperation = 0;
			while (indexOperation < operations.Count)
			{
				HackingOperation operation = operations[indexOperation];
				if (operation.TracedOperationGUID == tracedOperationGUID)
				{
					yield return operation;
				}
				indexOperation++;
			}
		}
	}

	/// <summary>
	/// Yields operations whose first unfinished step is a node step at the position, that is,
	/// operations currently working on that node. An operation with every step finished is not
	/// yielded.
	/// </summary>
	public IEnumerable<HackingOperation> FindOperationsHackingNode(NodePosition position)
	{
		foreach (KeyValuePair<int, ReadOnlyCollection<HackingOperation>> empireOperations in this.readOnlyHackingOperationsByEmpireIndex)
		{
			ReadOnlyCollection<HackingOperation> operations = empireOperations.Value;
			int indexOperation = 0;
			while (indexOperation < operations.Count)
			{
				HackingOperation operation = operations[indexOperation];
				for (int i = 0; i < operation.Steps.Length; i++)
				{
					if (operation.Steps[i].IsFinished)
					{
						continue;
					}
					NodeHackingOperationStep nodeHackingOperationStep = operation.Steps[i] as NodeHackingOperationStep;
					if (nodeHackingOperationStep != null && nodeHackingOperationStep.Position == position)
					{
						yield return operation;
					}
					break;
				}
				indexOperation++;
			}
		}
	}

	/// <summary>
	/// Marks traitors dirty, then detects a new turn by comparing with the stored client turn.
	/// Operations begin a turn on every call. On a new turn, programs still initializing start
	/// before the operations, and every program begins its turn after them.
	/// </summary>
	public void ClientBeginTurn()
	{
		this.traitorsDirty = true;
		IEndTurnService service = Services.GetService<IEndTurnService>();
		bool isNewTurn = this.clientCurrentTurn < service.Turn;
		this.clientCurrentTurn = service.Turn;
		if (isNewTurn)
		{
			foreach (KeyValuePair<int, List<HackingProgram>> empirePrograms in this.hackingProgramsByEmpireIndex)
			{
				// Lists are walked backwards so an entry removed during a call does not shift the
				// entries not yet visited.
				for (int i = empirePrograms.Value.Count - 1; i >= 0; i--)
				{
					HackingProgram hackingProgram = empirePrograms.Value[i];
					if (hackingProgram.State == HackingProgram.HackingProgramState.Initializing)
					{
						hackingProgram.ClientStart();
					}
				}
			}
		}
		foreach (KeyValuePair<int, List<HackingOperation>> empireOperations in this.hackingOperationsByEmpireIndex)
		{
			for (int j = empireOperations.Value.Count - 1; j >= 0; j--)
			{
				HackingOperation hackingOperation = empireOperations.Value[j];
				hackingOperation.ClientBeginTurn();
			}
		}
		if (isNewTurn)
		{
			foreach (KeyValuePair<int, List<HackingProgram>> empireProgramsToBegin in this.hackingProgramsByEmpireIndex)
			{
				for (int k = empireProgramsToBegin.Value.Count - 1; k >= 0; k--)
				{
					HackingProgram programToBegin = empireProgramsToBegin.Value[k];
					programToBegin.ClientBeginTurn();
				}
			}
		}
	}

	/// <summary>
	/// Updates every operation, then runs the deferred traitor recompute at most once per call.
	/// </summary>
	public void ClientUpdate()
	{
		foreach (KeyValuePair<int, List<HackingOperation>> empireOperations in this.hackingOperationsByEmpireIndex)
		{
			for (int i = empireOperations.Value.Count - 1; i >= 0; i--)
			{
				HackingOperation hackingOperation = empireOperations.Value[i];
				hackingOperation.ClientUpdate();
			}
		}
		if (this.traitorsDirty)
		{
			this.traitorsDirty = false;
			this.RefreshTraitorsResources();
		}
	}

	/// <summary>
	/// Ends the turn for operations, then programs, then backdoors, walking each list backwards.
	/// </summary>
	public void ClientEndTurn()
	{
		foreach (KeyValuePair<int, List<HackingOperation>> empireOperations in this.hackingOperationsByEmpireIndex)
		{
			for (int i = empireOperations.Value.Count - 1; i >= 0; i--)
			{
				HackingOperation hackingOperation = empireOperations.Value[i];
				hackingOperation.ClientEndTurn();
			}
		}
		foreach (KeyValuePair<int, List<HackingProgram>> empirePrograms in this.hackingProgramsByEmpireIndex)
		{
			for (int j = empirePrograms.Value.Count - 1; j >= 0; j--)
			{
				HackingProgram hackingProgram = empirePrograms.Value[j];
				hackingProgram.ClientEndTurn();
			}
		}
		foreach (KeyValuePair<int, List<HackingOperationBackdoor>> empireBackdoors in this.hackingBackdoorsByEmpireIndex)
		{
			for (int k = empireBackdoors.Value.Count - 1; k >= 0; k--)
			{
				HackingOperationBackdoor hackingOperationBackdoor = empireBackdoors.Value[k];
				hackingOperationBackdoor.ClientEndTurn();
			}
		}
	}

	/// <summary>
	/// When a non-trace operation leaves a colony, tells each program whose target is that colony.
	/// </summary>
	public void NotifyHackingOperationLeftNode(HackingOperation operation, NodePosition nodePosition)
	{
		if (!operation.IsTraceOperation)
		{
			IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
			Game.AssertNotNull(service);
			ColonizedStarSystem colonizedStarSystem;
			if (service.TryGetColony(nodePosition, out colonizedStarSystem))
			{
				foreach (KeyValuePair<int, List<HackingProgram>> empirePrograms in this.hackingProgramsByEmpireIndex)
				{
					for (int i = 0; i < empirePrograms.Value.Count; i++)
					{
						HackingProgram hackingProgram = empirePrograms.Value[i];
						if (hackingProgram.Target == colonizedStarSystem)
						{
							hackingProgram.OnHackingOperationLeftTarget(operation);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Creates each collection the save did not provide, with one entry per empire index, and sets
	/// up PVE state when the pirate defense queue is missing. The new hacking simulation objects
	/// get the class descriptor when it exists.
	/// </summary>
	private void InitializeIFN(Game game)
	{
		if (this.pirateDefensePrograms == null)
		{
			this.InitializePVE();
		}
		if (this.hackingOperationsByEmpireIndex == null)
		{
			this.hackingOperationsByEmpireIndex = new Dictionary<int, List<HackingOperation>>();
			for (int i = 0; i < game.EmpiresCount; i++)
			{
				this.hackingOperationsByEmpireIndex[i] = new List<HackingOperation>();
			}
		}
		if (this.hackingProgramsByEmpireIndex == null)
		{
			this.hackingProgramsByEmpireIndex = new Dictionary<int, List<HackingProgram>>();
			for (int j = 0; j < game.EmpiresCount; j++)
			{
				this.hackingProgramsByEmpireIndex[j] = new List<HackingProgram>();
			}
		}
		if (this.hackingBackdoorsByEmpireIndex == null)
		{
			this.hackingBackdoorsByEmpireIndex = new Dictionary<int, List<HackingOperationBackdoor>>();
			for (int k = 0; k < game.EmpiresCount; k++)
			{
				this.hackingBackdoorsByEmpireIndex[k] = new List<HackingOperationBackdoor>();
			}
		}
		if (this.hackingViewersByEmpireIndex == null)
		{
			this.hackingViewersByEmpireIndex = new Dictionary<int, List<HackingViewer>>();
			for (int l = 0; l < game.EmpiresCount; l++)
			{
				this.hackingViewersByEmpireIndex[l] = new List<HackingViewer>();
			}
		}
		if (this.hackingBeaconsByEmpireIndex == null)
		{
			this.hackingBeaconsByEmpireIndex = new Dictionary<int, List<HackingBeacon>>();
			for (int m = 0; m < game.EmpiresCount; m++)
			{
				this.hackingBeaconsByEmpireIndex[m] = new List<HackingBeacon>();
			}
		}
		if (this.hackingSimulationObjectsByEmpireIndex == null)
		{
			this.hackingSimulationObjectsByEmpireIndex = new Dictionary<int, SimulationObject>();
			IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
			Game.AssertNotNull(database);
			SimulationDescriptor descriptor = null;
			if (!database.TryGetValue(HackingManager.HackingSimulationObjectClass, out descriptor))
			{
				Game.LogError("Could not find the Descriptor named {0} in the database.", new object[]
				{
					HackingManager.HackingSimulationObjectClass
				});
			}
			for (int n = 0; n < game.EmpiresCount; n++)
			{
				this.hackingSimulationObjectsByEmpireIndex[n] = new SimulationObject("Hacking");
				if (descriptor != null)
				{
					this.hackingSimulationObjectsByEmpireIndex[n].AddDescriptor(descriptor);
				}
			}
		}
		for (int gameEmpireIndex = 0; gameEmpireIndex < game.EmpiresCount; gameEmpireIndex++)
		{
			// Runs on every load, whether the objects were created above or deserialized,
			// attaching each under its empire's simulation object.
			game.Empires[gameEmpireIndex].SimulationObject.AddChild(this.hackingSimulationObjectsByEmpireIndex[gameEmpireIndex]);
		}
	}

	/// <summary>
	/// Clears the pending order whatever the result, logging an error when the order was not
	/// processed, so the ServerEndTurn wait ends once the ticket is raised.
	/// </summary>
	private void OnForceOperationOutcomeOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		if (e.Result != PostOrderResponse.Processed)
		{
			Game.LogError("Failed to process a forced OrderSelectHackingOperationOutcome", new object[0]);
		}
		this.pendingForcedOutcomeOrder = null;
	}

	private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
	{
		this.CancelMinorHackIfNecessary(e);
	}
}
