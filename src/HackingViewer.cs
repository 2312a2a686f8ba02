/*
 * Tracks, for one empire at one node, which other empires' hacking operations it can see passing
 * through that node. For each one it records the route step where the viewer's node lies. LoadGame
 * must run first, because it fetches the hacking service and subscribes to operation added,
 * removed and rerouted events. InitViewedOperations then seeds the list from the operations
 * already routed through the node. Release unsubscribes. RegisterOperationIfPossible decides
 * visibility: operations already past the node, or starting there, need a trace from this empire's
 * own encounter there. The two float exporters return parallel arrays over ViewedOperations.
 */
using System.Collections.Generic; 
using System.Collections.ObjectModel;
using System.ComponentModel;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class HackingViewer : ISerializable, IGameEntity, INodePositionProvider
{
    /// <summary>
    /// Null until LoadGame. InitViewedOperations, the rerouted handler and the encounter lookup in
    /// RegisterOperationIfPossible all use it.
    /// </summary>
    private IHackingService hackingService = null;

    public HackingViewer(GameEntityGUID guid, int empireIndex, NodePosition nodePosition)
    {
        this.GUID = guid;
        this.EmpireIndex = empireIndex;
        this.NodePosition = nodePosition;
        // Only this constructor creates the list. The parameterless one depends on
        // SerializeElements to fill it.
        this.ViewedOperations = new List<ViewedOperation>();
    }

    public HackingViewer()
    {
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // NodePosition and the viewed list are stored as elements, while GUID and EmpireIndex are
        // stored as attributes.
        this.NodePosition = serializer.SerializeElement<NodePosition>("NodePosition", this.NodePosition);
        this.ViewedOperations = serializer.SerializeElement<ViewedOperation>("ViewedOperations", this.ViewedOperations);
    }

    public GameEntityGUID GUID { get; private set; }

    public int EmpireIndex { get; private set; }

    public NodePosition NodePosition { get; private set; }

    public List<ViewedOperation> ViewedOperations { get; private set; }

    /// <summary>
    /// Element i here and in GetViewedOperationsViewStepIndexes describe the same viewed operation.
    /// Each GUID is cast to ulong and then to float.
    /// </summary>
    public float[] GetViewedOperationsGuids()
    {
        float[] guids = new float[ViewedOperations.Count];

        for (int i = 0; i < ViewedOperations.Count; i++)
        {
            guids[i] = (float)(ulong)ViewedOperations[i].OperationGUID;
        }

        return guids;
    }

    public float[] GetViewedOperationsViewStepIndexes()
    {
        float[] guids = new float[ViewedOperations.Count];

        for (int i = 0; i < ViewedOperations.Count; i++)
        {
            guids[i] = ViewedOperations[i].StartingStep;
        }

        return guids;
    }

    /// <summary>
    /// Encounters at this node are fetched once and shared by every registration in the loop.
    /// </summary>
    public void InitViewedOperations()
    {
        Game.AssertNotNull(this.hackingService);

        var encounters = this.hackingService.GetDefenseHackingProgramEncounters(this.NodePosition);

        foreach (var operation in this.hackingService.GetHackingOperationsThroughNode(this.NodePosition))
        {
            RegisterOperationIfPossible(operation, encounters);
        }
    }

    public void LoadGame(Game game)
    {
        this.hackingService = Services.GetService<IHackingService>();
        Game.AssertNotNull(this.hackingService);

        // Subscriptions made here must be removed by Release, which uses this same service
        // reference.
        this.hackingService.HackingOperationsCollectionChanged += this.HackingService_HackingOperationsCollectionChanged;
        this.hackingService.HackingOperationRerouted += this.HackingService_HackingOperationRerouted;
    }

    public void Release()
    {
        this.hackingService.HackingOperationsCollectionChanged -= this.HackingService_HackingOperationsCollectionChanged;
        this.hackingService.HackingOperationRerouted -= this.HackingService_HackingOperationRerouted;
        this.hackingService = null;
    }

    private void HackingService_HackingOperationsCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        var operation = e.Element as HackingOperation;
        Game.AssertNotNull(operation);

        switch (e.Action)
        {
            case CollectionChangeAction.Add:
                // Added operations are registered without encounters. So one that has already
                // reached this node, or starts at it, is never added by this path.
                RegisterOperationIfPossible(operation);
                break;

            case CollectionChangeAction.Remove:
                // Only the first entry with a matching GUID is removed.
                for (int i = 0; i < this.ViewedOperations.Count; i++)
                {
                    ViewedOperation viewOperation = this.ViewedOperations[i];
                    if (viewOperation.OperationGUID == operation.GUID)
                    {
                        this.ViewedOperations.RemoveAt(i);
                        break;
                    }
                }
                break;
        }
    }

    private void HackingService_HackingOperationRerouted(object sender, System.EventArgs e)
    {
        // The rerouted operation arrives as the event sender.
        var operation = sender as HackingOperation;

        // The old entry is dropped first, because the new route can change the starting step or
        // remove the node from the route.
        for (int i = 0; i < this.ViewedOperations.Count; i++)
        {
            ViewedOperation viewOperation = this.ViewedOperations[i];
            if (viewOperation.OperationGUID == operation.GUID)
            {
                this.ViewedOperations.RemoveAt(i);
                break;
            }
        }

        // Fresh encounters are fetched so the traced check reflects the current state at this
        // node.
        ReadOnlyCollection<DefenseHackingProgramEncounter> encounters = hackingService.GetDefenseHackingProgramEncounters(this.NodePosition);
        RegisterOperationIfPossible(operation, encounters);
    }

    /// <summary>
    /// Returns 0 when this node is the operation's start node. Otherwise it returns the index of
    /// the first node step at this position, or −1 when the route misses the node. A node step at
    /// index 0 also yields 0.
    /// </summary>
    public int GetViewerStartingStepForOperation(HackingOperation operation)
    {
        if (NodePosition == operation.StartNode.NodePosition)
        {
            return 0;
        }

        for (int i = 0; i < operation.Steps.Length; i++)
        {
            NodeHackingOperationStep nodeStep = operation.Steps[i] as NodeHackingOperationStep;

            if (nodeStep != null && nodeStep.Position == NodePosition)
            {
                return i;
            }
        }

        return -1;
    }

    private void RegisterOperationIfPossible(HackingOperation operation, ReadOnlyCollection<DefenseHackingProgramEncounter> encounters = null)
    {
        // An empire's own operations are never recorded by its own viewer.
        if (operation.EmpireIndex == EmpireIndex)
        {
            return;
        }

        // Trace operations are never recorded.
        if (operation.IsTraceOperation)
        {
            return;
        }

        int viewerStartingStep = GetViewerStartingStepForOperation(operation);

        if (viewerStartingStep < 0)
        {
            return;
        }

        // An operation that has reached or passed the viewer's step, or that starts at this node,
        // is recorded only when traced. For example, with the viewer at step 3 and the operation
        // at step 5, a trace is needed. With the operation at step 1, it is added at once.
        if ((operation.CurrentStepIndex > 0 && viewerStartingStep <= operation.CurrentStepIndex) || viewerStartingStep == 0)
        {
            bool isTraced = false;
            if (encounters != null)
            {
                for (int i = 0; i < encounters.Count; i++)
                {
                    // Only encounters that belong to this viewer's empire count toward tracing.
                    if (encounters[i].EmpireIndex != this.EmpireIndex)
                    {
                        continue;
                    }

                    HackingOperation encounteringOperation = hackingService.GetHackingOperationByGUID(encounters[i].OperationGUID);
                    // An encounter traces the operation when its own operation's
                    // TracedOperationGUID equals this operation's GUID.
                    if (encounteringOperation.TracedOperationGUID != operation.GUID)
                    {
                        continue;
                    }

                    isTraced = true;
                    break;
                }
            }

            if (isTraced == false)
            {
                return;
            }
        }

        // No duplicate check is made before adding.
        this.ViewedOperations.Add(new ViewedOperation(operation.GUID, viewerStartingStep));
    }

    /// <summary>
    /// One record per visible operation: its GUID and the route step where this viewer's node lies,
    /// both stored as attributes.
    /// </summary>
    public class ViewedOperation : ISerializable
    {
        public ViewedOperation(GameEntityGUID operationGUID, int startingStep)
        {
            this.OperationGUID = operationGUID;
            this.StartingStep = startingStep;
        }

        public ViewedOperation()
        {
        }

        public GameEntityGUID OperationGUID { get; private set; }

        public int StartingStep { get; private set; }

        public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            this.OperationGUID = serializer.SerializeAttribute<GameEntityGUID>("OperationGUID", this.OperationGUID);
            this.StartingStep = serializer.SerializeAttribute<int>("StartingStep", this.StartingStep);
        }

        public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
        }
    }
}
