/*
 * Carries the ships to retrofit, each as its GUID and a new design GUID, plus a list of retrofit
 * costs by resource name. The constructor fills only the ship GUIDs and leaves each design GUID at
 * GameEntityGUID.Zero. Pack writes both lists as a count and then their entries, and Unpack
 * rebuilds both lists.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Retrofits ships to the latest design of their model; the preprocessor fixes the costs.
/// </summary>
public class OrderRetrofitShips : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderRetrofitShips";

	public OrderRetrofitShips()
	{
	}

	public OrderRetrofitShips(int empireIndex, List<Ship> ships)
		: base(empireIndex)
	{
		this.ShipsToRetrofit = new List<OrderRetrofitShips.ShipRetrofitData>();
		// A null ship list gives an empty ShipsToRetrofit rather than an error.
		for (int index = 0; ships != null && index < ships.Count; index++)
		{
			this.ShipsToRetrofit.Add(new OrderRetrofitShips.ShipRetrofitData(ships[index].GUID));
		}
	}

	public override StaticString Path
	{
		get
		{
			return OrderRetrofitShips.AuthenticationPath;
		}
	}

	public List<OrderRetrofitShips.ShipRetrofitData> ShipsToRetrofit { get; set; }

	public List<RetrofitCost> RetrofitCosts { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null list is written as count 0, so after Unpack both lists exist and are empty in
		// that case. One ship writes 1, then 16 bytes of GUIDs.
		writer.Write(this.ShipsToRetrofit != null ? this.ShipsToRetrofit.Count : 0);
		for (int index = 0; this.ShipsToRetrofit != null && index < this.ShipsToRetrofit.Count; index++)
		{
			writer.Write((ulong)this.ShipsToRetrofit[index].ShipGUID);
			writer.Write((ulong)this.ShipsToRetrofit[index].NewShipDesignGUID);
		}

		writer.Write(this.RetrofitCosts != null ? this.RetrofitCosts.Count : 0);
		for (int index = 0; this.RetrofitCosts != null && index < this.RetrofitCosts.Count; index++)
		{
			writer.Write((string)this.RetrofitCosts[index].ResourceName ?? string.Empty);
			// Values are read back with ReadSingle, so they must be written as 4-byte floats for
			// the stream to stay in step.
			writer.Write(this.RetrofitCosts[index].Value);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ShipsToRetrofit = new List<OrderRetrofitShips.ShipRetrofitData>();
		int count = reader.ReadInt32();
		for (int index = 0; index < count; index++)
		{
			// The ship GUID is read into a local first, so it comes off the stream before the
			// design GUID, in the order Pack wrote them.
			GameEntityGUID shipGUID = reader.ReadUInt64();
			this.ShipsToRetrofit.Add(new OrderRetrofitShips.ShipRetrofitData(shipGUID, reader.ReadUInt64()));
		}

		this.RetrofitCosts = new List<RetrofitCost>();
		count = reader.ReadInt32();
		for (int index = 0; index < count; index++)
		{
			StaticString resourceName = reader.ReadString();
			this.RetrofitCosts.Add(new RetrofitCost(resourceName, reader.ReadSingle()));
		}
	}

	/// <summary>
	/// One ship to retrofit.
	/// </summary>
	public class ShipRetrofitData
	{
		public ShipRetrofitData(GameEntityGUID shipGUID)
			: this(shipGUID, GameEntityGUID.Zero)
		{
		}

		public ShipRetrofitData(GameEntityGUID shipGUID, GameEntityGUID newShipDesignGUID)
		{
			this.ShipGUID = shipGUID;
			this.NewShipDesignGUID = newShipDesignGUID;
		}

		public GameEntityGUID ShipGUID { get; private set; }

		public GameEntityGUID NewShipDesignGUID { get; private set; }
	}
}
