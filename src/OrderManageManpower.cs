/*
 * Order carrying a list of manpower operations for an empire plus an optional cost list. The
 * constructors build either a single upgrade from a string or up to three redistributions, one per
 * troop type with a non-zero delta, each priced through ComputeCost against the empire from the
 * game service. Pack writes each operation as its OperationId followed by its own data, and Unpack
 * uses that id to pick the concrete type before letting the operation read itself. Null arrays
 * pack as a zero count, and Unpack does not assign an array whose count is zero.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.Collections.Generic;
using System.IO;

public class OrderManageManpower : Order
{
	public OrderManageManpower(int empireIndex, ManpowerOperation[] operations) : base(empireIndex)
	{
		this.Operations = operations;
	}

	/// <summary>
	/// The cost is computed only when the game service and its Game are available; otherwise the
	/// upgrade is stored without a computed cost.
	/// </summary>
	public OrderManageManpower(int empireIndex, string operation) : base(empireIndex)
	{
		ManpowerOperation[] upgradeOperations = new ManpowerOperation[1];
		ManpowerUpgrade manpowerUpgrade = new ManpowerUpgrade(operation);
		Cyrotor.Unity.Game.IGameService service = Services.GetService<Cyrotor.Unity.Game.IGameService>();
		if (service != null && service.Game != null)
		{
			// Treats the game as a global::Game whose Empires list is indexed by the order's
			// empireIndex.
			manpowerUpgrade.ComputeCost((service.Game as global::Game).Empires[empireIndex], true);
		}
		upgradeOperations[0] = manpowerUpgrade;
		this.Operations = upgradeOperations;
	}

	/// <summary>
	/// Example: deltas (5, 0, -2) give two operations, infantry +5 then plane -2; all-zero deltas
	/// give an empty array.
	/// </summary>
	public OrderManageManpower(int empireIndex, float infantryDelta, float tankDelta, float planeDelta) : base(empireIndex)
	{
		Cyrotor.Unity.Game.IGameService service = Services.GetService<Cyrotor.Unity.Game.IGameService>();
		List<ManpowerOperation> manpowerOperations = new List<ManpowerOperation>();
		if (infantryDelta != 0f)
		{
			ManpowerRedistribution manpowerRedistribution = new ManpowerRedistribution();
			manpowerRedistribution.SetDelta(GroundBattleTroopType.Infantry, infantryDelta);
			manpowerRedistribution.ComputeCost((service.Game as global::Game).Empires[empireIndex], true);
			manpowerOperations.Add(manpowerRedistribution);
		}
		if (tankDelta != 0f)
		{
			ManpowerRedistribution manpowerRedistribution2 = new ManpowerRedistribution();
			manpowerRedistribution2.SetDelta(GroundBattleTroopType.Tank, tankDelta);
			manpowerRedistribution2.ComputeCost((service.Game as global::Game).Empires[empireIndex], true);
			manpowerOperations.Add(manpowerRedistribution2);
		}
		if (planeDelta != 0f)
		{
			ManpowerRedistribution manpowerRedistribution3 = new ManpowerRedistribution();
			manpowerRedistribution3.SetDelta(GroundBattleTroopType.Plane, planeDelta);
			manpowerRedistribution3.ComputeCost((service.Game as global::Game).Empires[empireIndex], true);
			manpowerOperations.Add(manpowerRedistribution3);
		}
		this.Operations = manpowerOperations.ToArray();
	}
	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderManageManpower.AuthenticationPath;
		}
	}
	[Order.Flow(Order.Control.Client)]
	public ManpowerOperation[] Operations { get; set; }

	/// <summary>
	/// No constructor fills Cost, so it is packed as a count of 0 until assigned.
	/// </summary>
	[Order.Flow(Order.Control.Both)]
	public ConstructionResourceStock[] Cost { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((this.Operations != null) ? this.Operations.Length : 0);
		if (this.Operations != null)
		{
			for (int i = 0; i < this.Operations.Length; i++)
			{
				ManpowerOperation manpowerOperation = this.Operations[i];
				// The id is written ahead of the operation data so Unpack can choose between
				// ManpowerRedistribution and ManpowerUpgrade before reading.
				writer.Write(manpowerOperation.OperationId);
				manpowerOperation.Pack(writer);
			}
		}
		writer.Write((this.Cost != null) ? this.Cost.Length : 0);
		if (this.Cost != null)
		{
			for (int j = 0; j < this.Cost.Length; j++)
			{
				ConstructionResourceStock constructionResourceStock = this.Cost[j];
				writer.Write(constructionResourceStock.PropertyName);
				// Each cost entry is a property name string and a float, matching the ReadString
				// and ReadSingle pair in Unpack.
				writer.Write(constructionResourceStock.Stock);
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int operationCount = reader.ReadInt32();
		// Only positive counts are processed; a negative count is treated like zero and leaves the
		// array untouched.
		if (operationCount > 0)
		{
			// 4 is the minimum size of one operation, which is its Int32 id.
			OrderManageManpower.CheckElementCount(reader, operationCount, 4);
			this.Operations = new ManpowerOperation[operationCount];
			for (int i = 0; i < operationCount; i++)
			{
				ManpowerOperation manpowerOperation = null;
				int operationId = reader.ReadInt32();
				if (ManpowerRedistribution.Id == operationId)
				{
					manpowerOperation = new ManpowerRedistribution();
				}
				else if (ManpowerUpgrade.Id == operationId)
				{
					manpowerOperation = new ManpowerUpgrade();
				}
				manpowerOperation.Unpack(reader);
				this.Operations[i] = manpowerOperation;
			}
		}
		int costCount = reader.ReadInt32();
		if (costCount > 0)
		{
			// Each cost entry takes at least 5 bytes: a one-byte length prefix for an empty string
			// plus a 4-byte float.
			OrderManageManpower.CheckElementCount(reader, costCount, 5);
			this.Cost = new ConstructionResourceStock[costCount];
			for (int j = 0; j < costCount; j++)
			{
				// Arguments are evaluated left to right, so the name is read before the stock, as
				// Pack wrote them.
				this.Cost[j] = new ConstructionResourceStock(reader.ReadString(), reader.ReadSingle());
			}
		}
	}

	/// <summary>
	/// Unlike ReadElementCount in the other orders, this takes a count that has already been read
	/// and checks only the remaining-length bound; the callers skip it for counts of zero or less.
	/// Example: a count of 10 with a size of 5 needs 50 bytes.
	/// </summary>
	private static void CheckElementCount(BinaryReader reader, int count, int minimumElementSize)
	{
		Stream stream = reader.BaseStream;
		if (stream.CanSeek && (long)count * minimumElementSize > stream.Length - stream.Position)
		{
			throw new InvalidDataException("Invalid element count: " + count);
		}
	}

	public static Cyrotor.StaticString AuthenticationPath = "DepartmentOfDefense/OrderManageManpower";
}
