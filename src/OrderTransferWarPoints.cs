/*
 * Pairs a war-point amount with an empire index, a war instance GUID and a source tag. All four
 * values are set only by the constructor. They travel through Pack and Unpack in the order GUID,
 * empire index, points, source.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderTransferWarPoints : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderTransferWarPoints";

	public override StaticString Path
	{
		get
		{
			return OrderTransferWarPoints.AuthenticationPath;
		}
	}

	[Flow(Order.Control.GameServer)]
	public GameEntityGUID WarInstanceGUID { get; private set; }

	/// <summary>
	/// This class keeps its own EmpireIndex property; the base is built with its parameterless
	/// constructor, so the index is not passed to it.
	/// </summary>
	[Flow(Order.Control.GameServer)]
	public int EmpireIndex { get; private set; }

	[Flow(Order.Control.GameServer)]
	public float WarPoints { get; private set; }

	[Flow(Order.Control.GameServer)]
	public StaticString Source { get; private set; }

	public OrderTransferWarPoints(GameEntityGUID warInstanceGuid, int empireIndex, float warPoints, StaticString source)
	{
		this.WarInstanceGUID = warInstanceGuid;
		this.EmpireIndex = empireIndex;
		this.WarPoints = warPoints;
		this.Source = source;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.WarInstanceGUID);
		writer.Write(this.EmpireIndex);
		writer.Write(this.WarPoints);
		writer.Write(this.Source);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.WarInstanceGUID = reader.ReadUInt64();
		this.EmpireIndex = reader.ReadInt32();
		this.WarPoints = reader.ReadSingle();
		this.Source = reader.ReadString();
	}

	/// <summary>
	/// Source is not included in the text.
	/// </summary>
	public override string ToString()
	{
		return string.Format("{0}: WarInstanceGUID:{1}, EmpireIndex:{2}, WarPoints:{3}", new object[]
		{
			base.ToString(),
			this.WarInstanceGUID,
			this.EmpireIndex,
			this.WarPoints
		});
	}
}
