/*
 * Describes a team of empires listed by index, with a GUID and a GUI element name for the
 * alliance. Pack and Unpack keep a null list distinct from an empty one by writing -1 for null.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Creates a team of empires; the server picks its GUID and look.
/// </summary>
public class OrderCreateTeam : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderCreateTeam";

	public OrderCreateTeam(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderCreateTeam.AuthenticationPath;
		}
	}

	public int[] EmpireIndices { get; set; }

	public GameEntityGUID GUID { get; set; }

	public StaticString AllianceGuiElementName { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		// A count of -1 marks a null list and 0 an empty one, and Unpack reads -1 back as null.
		// For example, indices {2, 5} write 2, 2, 5.
		writer.Write((this.EmpireIndices != null) ? this.EmpireIndices.Length : -1);
		for (int index = 0; this.EmpireIndices != null && index < this.EmpireIndices.Length; index++)
		{
			writer.Write(this.EmpireIndices[index]);
		}
		writer.Write((ulong)this.GUID);
		// A null or empty name is written as an empty string.
		writer.Write(StaticString.IsNullOrEmpty(this.AllianceGuiElementName) ? string.Empty : this.AllianceGuiElementName.ToString());
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		int empireIndicesLength = reader.ReadInt32();
		// With a negative count the array stays null, and the loop below does not run because
		// index 0 is not below the count.
		this.EmpireIndices = (empireIndicesLength >= 0) ? new int[empireIndicesLength] : null;
		for (int index = 0; index < empireIndicesLength; index++)
		{
			this.EmpireIndices[index] = reader.ReadInt32();
		}
		this.GUID = reader.ReadUInt64();
		this.AllianceGuiElementName = reader.ReadString();
	}
}
