/*
 * Carries a war by GUID and the indices of the empire that initiates the truce and the one that
 * receives it, alongside the empire index the order belongs to.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Proposes a forced truce in a war; the server computes the tributes.
/// </summary>
public class OrderProposeForceTruce : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderProposeForceTruce";

	public OrderProposeForceTruce(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderProposeForceTruce.AuthenticationPath;
		}
	}

	public GameEntityGUID WarInstanteGUID { get; set; }

	public int EmpireIndexWhichInitiates { get; set; }

	public int EmpireIndexWhichReceives { get; set; }

	public DiplomaticTribute[] DiplomaticTributes { get; set; }

	/// <summary>
	/// Writes the order's own index, the war GUID, the initiating index and the receiving index, 20
	/// bytes after the base fields, in the order Unpack reads them.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.WarInstanteGUID);
		writer.Write(this.EmpireIndexWhichInitiates);
		writer.Write(this.EmpireIndexWhichReceives);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.WarInstanteGUID = reader.ReadUInt64();
		this.EmpireIndexWhichInitiates = reader.ReadInt32();
		this.EmpireIndexWhichReceives = reader.ReadInt32();
	}
}
