/*
 * Carries the options for one pathfinding request: a flag set, a bit mask of empires whose closed
 * borders are ignored, and optional A* callbacks. Only Flags and IgnoredClosedBorderBits are
 * persisted, either in binary as an int32 then an int64, or as named attributes. The callbacks
 * come back null after Deserialize.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.IO;

public struct PathfindingRequestSettings : ISerializable {

    public PathfindingFlags Flags;

    /// <summary>
    /// GetTransitionCost ANDs this with an empire's Bits; any overlap exempts that empire's closed
    /// borders.
    /// </summary>
    public long IgnoredClosedBorderBits;

    public PathfindingAStar.StopPredicate StopPredicate;

    public PathfindingAStar.ValidatePredicate ValidatePredicate;

    public PathfindingAStar.NodeCostPredicate NodeCostPredicate;

	public PathfindingRequestSettings(PathfindingFlags flags = PathfindingFlags.Default, long ignoredClosedBorderBits = 0L)
    {
        this.Flags = flags;
        this.IgnoredClosedBorderBits = ignoredClosedBorderBits;
        this.StopPredicate = null;
        this.ValidatePredicate = null;
        this.NodeCostPredicate = null;
    }

    /// <summary>
    /// Combines the fleet's own flags with additionalFlags by bitwise OR, so additionalFlags can
    /// add flags but never clear the fleet's.
    /// </summary>
    public PathfindingRequestSettings(Fleet fleet, PathfindingFlags additionalFlags = PathfindingFlags.Default)
    {
        this.Flags = fleet.GetPathfindingFlags() | additionalFlags;
        this.IgnoredClosedBorderBits = fleet.GetPathfindingIgnoredClosedBordersBits();
        this.StopPredicate = null;
        this.ValidatePredicate = null;
        this.NodeCostPredicate = null;
    }

    public static PathfindingRequestSettings Deserialize(BinaryReader reader) {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }
        // Reads in the order Serialize writes: flags as int32, then the border bits as int64.
        return new PathfindingRequestSettings((PathfindingFlags)reader.ReadInt32(), reader.ReadInt64());
    }

	public static void Serialize(BinaryWriter writer, PathfindingRequestSettings settings)
	{
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }
        writer.Write((int)settings.Flags);
        writer.Write(settings.IgnoredClosedBorderBits);
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
        this.Flags = serializer.SerializeAttribute<PathfindingFlags>("Flags", this.Flags);
        this.IgnoredClosedBorderBits = serializer.SerializeAttribute<long>("IgnoredClosedBorderBits", this.IgnoredClosedBorderBits);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
