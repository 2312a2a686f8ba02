/*
 * Carries the alliance GUID, a GUI element name, the GUIDs of war instances to destroy and the
 * member empire indices, written after the base data and this class's own empire index. Both
 * arrays use a length prefix in which -1 stands for null, so Unpack can restore null and empty
 * arrays separately.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Creates an alliance of empires, ending the wars between them.
/// </summary>
public class OrderCreateAlliance : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderCreateAlliance";

	public OrderCreateAlliance(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderCreateAlliance.AuthenticationPath;
		}
	}

	public GameEntityGUID GUID { get; set; }

	public StaticString AllianceGuiElementName { get; set; }

	public GameEntityGUID[] WarInstancesToDestroyGUIDs { get; set; }

	public int[] EmpireIndices { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.GUID);
		// Null or empty names become an empty string because the writer rejects null, so the
		// receiver gets an empty name back.
		writer.Write(StaticString.IsNullOrEmpty(this.AllianceGuiElementName) ? string.Empty : this.AllianceGuiElementName.ToString());
		writer.Write((this.WarInstancesToDestroyGUIDs != null) ? this.WarInstancesToDestroyGUIDs.Length : -1);
		for (int index = 0; this.WarInstancesToDestroyGUIDs != null && index < this.WarInstancesToDestroyGUIDs.Length; index++)
		{
			writer.Write((ulong)this.WarInstancesToDestroyGUIDs[index]);
		}
		// For example, members 0, 3 and 5 write 3, 0, 3, 5, while a null array writes just -1.
		writer.Write((this.EmpireIndices != null) ? this.EmpireIndices.Length : -1);
		for (int index = 0; this.EmpireIndices != null && index < this.EmpireIndices.Length; index++)
		{
			writer.Write(this.EmpireIndices[index]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.GUID = reader.ReadUInt64();
		this.AllianceGuiElementName = reader.ReadString();
		int warInstancesToDestroyGUIDsLength = reader.ReadInt32();
		// Negative lengths give null and skip the loop; otherwise the array gets exactly the count
		// that Pack wrote.
		this.WarInstancesToDestroyGUIDs = (warInstancesToDestroyGUIDsLength >= 0) ? new GameEntityGUID[warInstancesToDestroyGUIDsLength] : null;
		for (int index = 0; index < warInstancesToDestroyGUIDsLength; index++)
		{
			this.WarInstancesToDestroyGUIDs[index] = reader.ReadUInt64();
		}
		int empireIndicesLength = reader.ReadInt32();
		this.EmpireIndices = (empireIndicesLength >= 0) ? new int[empireIndicesLength] : null;
		for (int index = 0; index < empireIndicesLength; index++)
		{
			this.EmpireIndices[index] = reader.ReadInt32();
		}
	}
}
