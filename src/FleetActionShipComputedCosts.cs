/*
 * Holds the result of FleetActionMovementCost.ComputeShipCost: the chosen ship, the resource costs
 * charged to it and the movement points spent. It persists in two ways. The static Serialize and
 * Deserialize methods write and read a fixed binary layout. SerializeAttributes and
 * SerializeElements go through the attribute and element serializers, which carry the ship and
 * movement points as attributes and the costs as elements.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System.IO;

public class FleetActionShipComputedCosts : ISerializable
{
    public FleetActionShipComputedCosts(GameEntityGUID shipGUID, EntityActionComputedCost[] computedCosts, float movementPointsCost)
    {
        this.ShipGUID = shipGUID;
        this.ComputedCosts = computedCosts;
        this.MovementPointsCost = movementPointsCost;
    }

    /// <summary>
    /// Parameterless constructor used by Deserialize, which then fills in the properties itself.
    /// </summary>
    private FleetActionShipComputedCosts()
    {
    }

    public GameEntityGUID ShipGUID { get; private set; }

    public EntityActionComputedCost[] ComputedCosts { get; private set; }

    public float MovementPointsCost { get; private set; }

    /// <summary>
    /// The layout is the GUID as a ulong, the cost count, a name and value per cost, then the
    /// movement points. Deserialize must read exactly this order. ComputedCosts is read through
    /// .Length and so must not be null.
    /// </summary>
    public static void Serialize(BinaryWriter writer, FleetActionShipComputedCosts expeditionComputedCosts)
    {
        writer.Write((ulong)expeditionComputedCosts.ShipGUID);
        writer.Write(expeditionComputedCosts.ComputedCosts.Length);
        for (int i = 0; i < expeditionComputedCosts.ComputedCosts.Length; i++)
        {
            writer.Write((string)expeditionComputedCosts.ComputedCosts[i].ResourceName);
            writer.Write(expeditionComputedCosts.ComputedCosts[i].Value);
        }
        writer.Write(expeditionComputedCosts.MovementPointsCost);
    }

    public static FleetActionShipComputedCosts Deserialize(BinaryReader reader)
    {
        // Reads the fields in the same order Serialize writes them, and uses the stored count to
        // size the cost array.
        FleetActionShipComputedCosts expeditionComputedCost = new FleetActionShipComputedCosts();

        expeditionComputedCost.ShipGUID = (GameEntityGUID)reader.ReadUInt64();
        int arrayLength = reader.ReadInt32();
        expeditionComputedCost.ComputedCosts = new EntityActionComputedCost[arrayLength];
        for (int i = 0; i < arrayLength; i++)
        {
            string resourceName = reader.ReadString();
            float value = reader.ReadSingle();
            expeditionComputedCost.ComputedCosts[i] = new EntityActionComputedCost(resourceName, value);
        }
        expeditionComputedCost.MovementPointsCost = reader.ReadSingle();

        return expeditionComputedCost;
    }

    /// <summary>
    /// The ship and movement points go out as attributes, and the cost list goes through
    /// SerializeElements.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.ShipGUID = serializer.SerializeAttribute<GameEntityGUID>("ShipGUID", this.ShipGUID);
        this.MovementPointsCost = serializer.SerializeAttribute<float>("MovementPointsCost", this.MovementPointsCost);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.ComputedCosts = serializer.SerializeElement<EntityActionComputedCost>("ComputedCosts", this.ComputedCosts);
    }
}
