/*
 * Adds a count of a named time bubble definition to one empire's stock. The empire index travels
 * in the base order; Pack writes the definition name and then the Int32 count, and Unpack reads
 * them in the same order. ToString prints both, for example "<base>; DefinitionName:D, Count:3".
 */
using System;
using System.IO;
using Cyrotor;

public class OrderAddTimeBubbleStock : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderAddTimeBubbleStock";

	public OrderAddTimeBubbleStock(int empireIndex, StaticString definitionName, int count) : base(empireIndex)
	{
		this.DefinitionName = definitionName;
		this.Count = count;
	}

	public override StaticString Path
	{
		get
		{
			return OrderAddTimeBubbleStock.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.GameClientToModel)]
	public int Count { get; private set; }

	[Order.Flow(Order.Control.GameClientToModel)]
	public StaticString DefinitionName { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.DefinitionName);
		writer.Write(this.Count);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.DefinitionName = reader.ReadString();
		this.Count = reader.ReadInt32();
	}

	public override string ToString()
	{
		return string.Format("{0}; DefinitionName:{1}, Count:{2}", base.ToString(), this.DefinitionName, this.Count);
	}
}
