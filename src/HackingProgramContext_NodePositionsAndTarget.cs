/*
 * Context holding a set of node positions plus a hacking operation target. It is stored as a GUID
 * and resolved to the entity lazily. The binary form writes the position count, each position, and
 * then the target GUID.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using System.IO;

public class HackingProgramContext_NodePositionsAndTarget : HackingProgramContext, ISerializable
{
    private GameEntityGUID hackingOperationTargetGUID;
    private IHackingOperationTarget hackingOperationTarget;

    public HackingProgramContext_NodePositionsAndTarget()
    {

    }

    /// <summary>
    /// Needs a non-null target, whose GUID is kept so the reference can be found again after
    /// deserialization.
    /// </summary>
    public HackingProgramContext_NodePositionsAndTarget(NodePosition[] positions, IHackingOperationTarget target)
    {
        NodePositions = positions;
        HackingOperationTarget = target;
        hackingOperationTargetGUID = target.GUID;
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        NodePositions = serializer.SerializeElement<NodePosition>("NodePositions", NodePositions);
    }

    public NodePosition[] NodePositions { get; private set; }
    /// <summary>
    /// The first read after deserialization looks the GUID up in the entity repository. It stays
    /// null if the GUID is invalid or not found, and the lookup is retried on the next read.
    /// </summary>
    public IHackingOperationTarget HackingOperationTarget
    {
        get
        {
            if (hackingOperationTarget == null && hackingOperationTargetGUID.IsValid)
            {
                IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
                if (service.TryGetValue(hackingOperationTargetGUID, out IHackingOperationTarget target))
                {
                    hackingOperationTarget = target;
                }
            }
            return hackingOperationTarget;
        }
        private set
        {
            hackingOperationTarget = value;
        }
    }

    public override void Serialize(BinaryWriter writer)
    {
        // The count is written first so Deserialize knows how many positions follow before the
        // GUID.
        writer.Write(NodePositions.Length);
        for (var i = 0; i < NodePositions.Length; i++)
        {
            NodePosition.Serialize(writer, NodePositions[i]);
        }
        writer.Write((ulong)hackingOperationTargetGUID);
    }

    public override void Deserialize(BinaryReader reader)
    {
        var length = reader.ReadInt32();
        // A negative count is rejected, because it cannot come from Serialize.
        if (length < 0)
        {
            throw new InvalidDataException("Invalid node position count.");
        }
        var positions = new List<NodePosition>();
        for (var i = 0; i < length; i++)
        {
            positions.Add(NodePosition.Deserialize(reader));
        }
        NodePositions = positions.ToArray();
        // Only the GUID is restored. The target entity is resolved on the next read of
        // HackingOperationTarget.
        hackingOperationTargetGUID = (GameEntityGUID)reader.ReadUInt64();
    }
}
