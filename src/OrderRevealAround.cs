/*
 * Carries a galaxy position, a range, and whether hidden systems are revealed, for the empire
 * index stored by this class. Pack writes the index, X, Y, the range and the flag after the base
 * data, and Unpack reads them in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Framework;

/// <summary>
/// Reveals the galaxy around a position for an empire.
/// </summary>
public class OrderRevealAround : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderRevealAround";

	/// <summary>
	/// This constructor sets only the empire index, so the position, range and flag keep their
	/// defaults until they are set or unpacked.
	/// </summary>
	public OrderRevealAround(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public OrderRevealAround(int empireIndex, GalaxyPosition position, float range, bool revealHiddenSystems)
	{
		this.EmpireIndex = empireIndex;
		this.Position = position;
		this.Range = range;
		this.RevealHiddenSystems = revealHiddenSystems;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderRevealAround.AuthenticationPath;
		}
	}

	public GalaxyPosition Position { get; set; }

	public float Range { get; set; }

	public bool RevealHiddenSystems { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.Position.X);
		writer.Write(this.Position.Y);
		writer.Write(this.Range);
		writer.Write(this.RevealHiddenSystems);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		// Arguments are evaluated left to right, so the first float read becomes X and the second
		// becomes Y, as Pack wrote them.
		this.Position = new GalaxyPosition(reader.ReadSingle(), reader.ReadSingle());
		this.Range = reader.ReadSingle();
		this.RevealHiddenSystems = reader.ReadBoolean();
	}
}
