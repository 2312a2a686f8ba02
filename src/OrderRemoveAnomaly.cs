/*
 * Carries an anomaly definition name and the GUIDs of the entities it is to be removed from. The
 * empire index is kept by this class and written right after the base order data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Removes an anomaly from its targets.
/// </summary>
public class OrderRemoveAnomaly : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderRemoveAnomaly";

	public OrderRemoveAnomaly(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderRemoveAnomaly.AuthenticationPath;
		}
	}

	public GameEntityGUID[] Targets { get; set; }

	public StaticString AnomalyDefinitionName { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		// A null array is written as length -1 and an empty one as 0, so Unpack can restore null
		// and empty apart. Two targets give 2, followed by two 8-byte GUIDs.
		writer.Write((this.Targets != null) ? this.Targets.Length : -1);
		for (int index = 0; this.Targets != null && index < this.Targets.Length; index++)
		{
			writer.Write((ulong)this.Targets[index]);
		}
		// A null or empty name is written as the empty string.
		writer.Write(StaticString.IsNullOrEmpty(this.AnomalyDefinitionName) ? string.Empty : this.AnomalyDefinitionName.ToString());
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		int targetsLength = reader.ReadInt32();
		this.Targets = (targetsLength >= 0) ? new GameEntityGUID[targetsLength] : null;
		for (int index = 0; index < targetsLength; index++)
		{
			this.Targets[index] = reader.ReadUInt64();
		}
		this.AnomalyDefinitionName = reader.ReadString();
	}
}
