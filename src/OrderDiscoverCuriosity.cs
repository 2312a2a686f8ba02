/*
 * Carries the GUIDs of curiosities to discover, an int seed and an empire index. Pack and Unpack
 * move these three across, in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Discovers curiosities for empires; the server picks the seed of what they yield.
/// </summary>
public class OrderDiscoverCuriosity : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderDiscoverCuriosity";

	public OrderDiscoverCuriosity(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public OrderDiscoverCuriosity(GameEntityGUID[] curiosityGUIDs, Empire[] empires)
	{
		// An order built from GUID and empire lists has no single empire, so its index is -1, and
		// that -1 is packed like any other index.
		this.EmpireIndex = -1;
		this.CuriosityGUIDs = curiosityGUIDs;
		this.Empires = empires;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderDiscoverCuriosity.AuthenticationPath;
		}
	}

	public GameEntityGUID[] CuriosityGUIDs { get; set; }

	public Empire[] Empires { get; set; }

	public int CuriositySeed { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		// A null list writes -1 and Unpack returns null, while an empty list writes 0 and returns
		// an empty array.
		writer.Write((this.CuriosityGUIDs != null) ? this.CuriosityGUIDs.Length : -1);
		for (int index = 0; this.CuriosityGUIDs != null && index < this.CuriosityGUIDs.Length; index++)
		{
			writer.Write((ulong)this.CuriosityGUIDs[index]);
		}
		// The seed goes after the GUID list, so Unpack reaches it only once the whole list is
		// read.
		writer.Write(this.CuriositySeed);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		int curiosityGUIDsLength = reader.ReadInt32();
		this.CuriosityGUIDs = (curiosityGUIDsLength >= 0) ? new GameEntityGUID[curiosityGUIDsLength] : null;
		for (int index = 0; index < curiosityGUIDsLength; index++)
		{
			this.CuriosityGUIDs[index] = reader.ReadUInt64();
		}
		this.CuriositySeed = reader.ReadInt32();
	}
}
