/*
 * Requests destroying a colonized planet by GUID. Pack and Unpack carry only that GUID after the
 * base order's data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Destroys a ghost colonized planet.
/// </summary>
public class OrderDestroyGhostPlanet : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderDestroyGhostPlanet";

	/// <summary>
	/// ColonizedPlanetGUID stays at its default until it is set or unpacked.
	/// </summary>
	public OrderDestroyGhostPlanet()
	{
	}

	public OrderDestroyGhostPlanet(int empireIndex, GameEntityGUID colonizedPlanetGUID)
		: base(empireIndex)
	{
		this.ColonizedPlanetGUID = colonizedPlanetGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderDestroyGhostPlanet.AuthenticationPath;
		}
	}

	public GameEntityGUID ColonizedPlanetGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ColonizedPlanetGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ColonizedPlanetGUID = reader.ReadUInt64();
	}
}
