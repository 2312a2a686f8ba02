/*
 * Requests a government change for an empire, carrying the current definition name, the next one,
 * a force flag and an optional list of resource stocks. Pack writes the three fixed fields, then a
 * count, then each stock as its name and float amount. Unpack reads them back in the same order.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using UnityEngine;

public class OrderSwapGovernment : Order
{
	public OrderSwapGovernment(int empireIndex, StaticString definitionName, StaticString nextGovernmentDefinitionName, bool force = false) : base(empireIndex)
	{
		this.DefinitionName = definitionName;
		this.NextGovernmentDefinitionName = nextGovernmentDefinitionName;
		this.Force = force;
	}

	public static StaticString AuthenticationPath = "DepartmentOfDomesticAffairs/OrderSwapGovernment";

	public override StaticString Path
	{
		get
		{
			return OrderSwapGovernment.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Deserialization)]
	public StaticString DefinitionName { get; private set; }

	[Order.Flow(Order.Control.Deserialization, IsOptional = true)]
	public StaticString NextGovernmentDefinitionName { get; private set; }

	[Order.Flow(Order.Control.Deserialization, IsOptional = true)]
	public bool Force { get; private set; }

	[Order.Flow(Order.Control.Optional)]
	public ResourceStock[] ResourceStocks { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.DefinitionName);
		writer.Write(this.NextGovernmentDefinitionName);
		writer.Write(this.Force);
		// A null stock list is sent as count 0 and unpacks as an empty array, not null.
		if (this.ResourceStocks == null)
		{
			writer.Write(0);
		}
		else
		{
			writer.Write(this.ResourceStocks.Length);
			for (int i = 0; i < this.ResourceStocks.Length; i++)
			{
				writer.Write(this.ResourceStocks[i].ResourceName);
				writer.Write(this.ResourceStocks[i].Stock);
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.DefinitionName = reader.ReadString();
		this.NextGovernmentDefinitionName = reader.ReadString();
		this.Force = reader.ReadBoolean();
		int resourceStockCount = reader.ReadInt32();
		// Each stock needs at least 5 bytes: a one-byte length prefix for an empty name plus a
		// 4-byte float. So on seekable streams a count of 3 needs 15 bytes left, or the data is
		// rejected.
		if (resourceStockCount < 0 || (reader.BaseStream.CanSeek && (long)resourceStockCount * 5L > reader.BaseStream.Length - reader.BaseStream.Position))
		{
			throw new InvalidDataException("Invalid resource stock count.");
		}
		this.ResourceStocks = new ResourceStock[resourceStockCount];
		for (int i = 0; i < this.ResourceStocks.Length; i++)
		{
			// The name is read before the amount, matching the order in which Pack writes them.
			string resourceName = reader.ReadString();
			float stockValue = reader.ReadSingle();
			this.ResourceStocks[i] = new ResourceStock(resourceName, stockValue);
		}
	}

	/// <summary>
	/// ResourceStocks is left out of this text.
	/// </summary>
	public override string ToString()
	{
		return string.Format("{0}; DefinitionName:{1}, NextGovernmentDefinitionName:{2}, Force:{3}", new object[]
		{
			base.ToString(),
			this.DefinitionName,
			this.NextGovernmentDefinitionName,
			this.Force
		});
	}
}
