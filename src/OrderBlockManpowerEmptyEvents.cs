/*
 * Holds one flag for an empire and writes it as a single boolean byte after the base order fields;
 * the parameterless constructor leaves Block false until Unpack or a setter fills it.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Stops (or lets again) the events telling that the empire's manpower ran out.
/// </summary>
public class OrderBlockManpowerEmptyEvents : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderBlockManpowerEmptyEvents";

	public OrderBlockManpowerEmptyEvents()
	{
	}

	public OrderBlockManpowerEmptyEvents(int empireIndex, bool block)
		: base(empireIndex)
	{
		this.Block = block;
	}

	public override StaticString Path
	{
		get
		{
			return OrderBlockManpowerEmptyEvents.AuthenticationPath;
		}
	}

	public bool Block { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Block);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// BinaryReader.ReadBoolean treats any nonzero byte as true.
		this.Block = reader.ReadBoolean();
	}
}
