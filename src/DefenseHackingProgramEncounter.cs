/*
 * Records one meeting between a hacking operation and a node: the operation's empire index and
 * GUID, whether it is a trace operation (kept as IsDefender), the turn and the node position. All
 * five values are written as attributes, and no child elements are written.
 */
using Cyrotor;
using Cyrotor.Serialization;

public struct DefenseHackingProgramEncounter : ISerializable {
    public int EmpireIndex;
    public GameEntityGUID OperationGUID;
    public bool IsDefender;
    public int Turn;
    public NodePosition NodePosition;

    public DefenseHackingProgramEncounter(HackingOperation relatedOperation, int turn, NodePosition nodePosition) {
        this.EmpireIndex = relatedOperation.EmpireIndex;
        this.OperationGUID = relatedOperation.GUID;
        // IsDefender is taken from IsTraceOperation, so a trace operation is the defending side of
        // the encounter.
        this.IsDefender = relatedOperation.IsTraceOperation;
        this.Turn = turn;
        this.NodePosition = nodePosition;
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider) {
        this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
        this.OperationGUID = serializer.SerializeAttribute<GameEntityGUID>("OperationGUID", this.OperationGUID);
        this.IsDefender = serializer.SerializeAttribute<bool>("IsDefender", this.IsDefender);
        this.Turn = serializer.SerializeAttribute<int>("Turn", this.Turn);
        this.NodePosition = serializer.SerializeAttribute<NodePosition>("NodePosition", this.NodePosition);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider) {
    }
}
