/*
 * Game-server order naming a star system definition and the node GUIDs it applies to. Pack writes
 * its own EmpireIndex, then the node count (-1 for a null array) and each GUID, then the
 * definition name, and Unpack mirrors that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Turns star system nodes into systems of the given definition; the server reserves the GUIDs of what gets created on each.
/// </summary>
public class OrderApplyStarSystemDefinition : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderApplyStarSystemDefinition";

	public OrderApplyStarSystemDefinition(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderApplyStarSystemDefinition.AuthenticationPath;
		}
	}

	public GameEntityGUID[] NodeGUIDs { get; set; }

	public StaticString DefinitionName { get; set; }

	public GameEntityGUID[][] GUIDs { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((this.NodeGUIDs != null) ? this.NodeGUIDs.Length : -1);
		// The null check in the loop condition means a null array writes only its -1 count.
		for (int index = 0; this.NodeGUIDs != null && index < this.NodeGUIDs.Length; index++)
		{
			writer.Write((ulong)this.NodeGUIDs[index]);
		}
		writer.Write(StaticString.IsNullOrEmpty(this.DefinitionName) ? string.Empty : this.DefinitionName.ToString());
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		int nodeGUIDsLength = reader.ReadInt32();
		// A count of -1 comes back as a null array and 0 as an empty one, so null and empty both
		// survive the round trip.
		this.NodeGUIDs = (nodeGUIDsLength >= 0) ? new GameEntityGUID[nodeGUIDsLength] : null;
		for (int index = 0; index < nodeGUIDsLength; index++)
		{
			this.NodeGUIDs[index] = reader.ReadUInt64();
		}
		this.DefinitionName = reader.ReadString();
	}
}
