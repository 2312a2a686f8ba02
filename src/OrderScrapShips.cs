/*
 * Carries a scrap request: the ship GUIDs, flags for force, dust refund and manpower refund, a
 * dust amount, feedback to the spawning empire, wreckage and production tribute. Pack writes them
 * after the base order's data and Unpack reads them back in the same order. Any new field must
 * therefore go at the same position in both methods.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Scraps ships of an empire, with or without refunds and wreckage.
/// </summary>
public class OrderScrapShips : Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderScrapShips";

	public OrderScrapShips(int empireIndex) : base(empireIndex)
	{
	}

	/// <summary>
	/// This constructor leaves Force, RefundDust, RefundManpower and DustAmount at their defaults;
	/// callers set them through the properties.
	/// </summary>
	public OrderScrapShips(int empireIndex, GameEntityGUID[] shipsGUID, bool feedBackToSpawnEmpire, bool withWreckage, bool productionTribute) : base(empireIndex)
	{
		this.ShipsGUID = shipsGUID;
		this.FeedBackToSpawnEmpire = feedBackToSpawnEmpire;
		this.WithWreckage = withWreckage;
		this.ProductionTribute = productionTribute;
	}

	public override StaticString Path
	{
		get
		{
			return OrderScrapShips.AuthenticationPath;
		}
	}

	public GameEntityGUID[] ShipsGUID { get; set; }

	public bool Force { get; set; }

	public bool RefundDust { get; set; }

	public bool RefundManpower { get; set; }

	public float DustAmount { get; set; }

	public bool FeedBackToSpawnEmpire { get; set; }

	public bool WithWreckage { get; set; }

	public bool ProductionTribute { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null ship list is written as length -1 and an empty one as 0, so each comes back as it
		// was sent.
		writer.Write((this.ShipsGUID != null) ? this.ShipsGUID.Length : -1);
		for (int index = 0; this.ShipsGUID != null && index < this.ShipsGUID.Length; index++)
		{
			writer.Write((ulong)this.ShipsGUID[index]);
		}
		writer.Write(this.Force);
		writer.Write(this.RefundDust);
		writer.Write(this.RefundManpower);
		// DustAmount takes four bytes as a float, unlike the one-byte booleans around it.
		writer.Write(this.DustAmount);
		writer.Write(this.FeedBackToSpawnEmpire);
		writer.Write(this.WithWreckage);
		writer.Write(this.ProductionTribute);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int shipsGUIDLength = reader.ReadInt32();
		this.ShipsGUID = (shipsGUIDLength >= 0) ? new GameEntityGUID[shipsGUIDLength] : null;
		for (int index = 0; index < shipsGUIDLength; index++)
		{
			this.ShipsGUID[index] = reader.ReadUInt64();
		}
		this.Force = reader.ReadBoolean();
		this.RefundDust = reader.ReadBoolean();
		this.RefundManpower = reader.ReadBoolean();
		this.DustAmount = reader.ReadSingle();
		this.FeedBackToSpawnEmpire = reader.ReadBoolean();
		this.WithWreckage = reader.ReadBoolean();
		this.ProductionTribute = reader.ReadBoolean();
	}
}
