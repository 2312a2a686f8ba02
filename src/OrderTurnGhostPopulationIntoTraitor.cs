/*
 * Extends OrderSpawnTraitorPopulation with the GUID of a ghost planet, passing the empire index
 * and the colonized star system GUID to that base. NotifyQuests is overridden to return false.
 * Pack and Unpack let the base handle its data first and add the ghost planet GUID at the end, so
 * both must keep that order.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderTurnGhostPopulationIntoTraitor : OrderSpawnTraitorPopulation
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderTurnGhostPopulationIntoTraitor";

	public override StaticString Path
	{
		get
		{
			return OrderTurnGhostPopulationIntoTraitor.AuthenticationPath;
		}
	}

	public override bool NotifyQuests
	{
		get
		{
			return false;
		}
	}

	[Flow(Order.Control.GameClient)]
	public GameEntityGUID GhostPlanetGUID { get; private set; }

	public OrderTurnGhostPopulationIntoTraitor(int empireIndex, GameEntityGUID ghostPlanetGUID, GameEntityGUID colonizedStarSystemGUID) : base(empireIndex, colonizedStarSystemGUID)
	{
		this.GhostPlanetGUID = ghostPlanetGUID;
	}

	/// <summary>
	/// Raw-value form: the star system value is cast explicitly for the base call, while the ghost
	/// planet ulong is converted implicitly when it is assigned to the property.
	/// </summary>
	public OrderTurnGhostPopulationIntoTraitor(int empireIndex, ulong ghostPlanetGUID, ulong colonizedStarSystemGUID) : base(empireIndex, (GameEntityGUID)colonizedStarSystemGUID)
	{
		this.GhostPlanetGUID = ghostPlanetGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GhostPlanetGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GhostPlanetGUID = reader.ReadUInt64();
	}

	public override string ToString()
	{
		return string.Format("{0}; GhostPlanetGUID:{1}", base.ToString(), this.GhostPlanetGUID);
	}
}
