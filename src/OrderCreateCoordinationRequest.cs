/*
 * Carries a request of a given type, with a message, from one empire, to be placed at a galaxy
 * position. Pack and Unpack turn the fields into a byte stream and back. They use one fixed order
 * after the base order's own data, so the two methods must change together.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Framework;

/// <summary>
/// Places a coordination request on the galaxy map for the empire's allies.
/// </summary>
public class OrderCreateCoordinationRequest : Cyrotor.Unity.Game.Orders.Order
{
	/// <summary>
	/// The path this order is routed and checked under; Path returns this same value for every
	/// instance.
	/// </summary>
	public static StaticString AuthenticationPath = "GameServer/OrderCreateCoordinationRequest";

	public OrderCreateCoordinationRequest(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	/// <summary>
	/// Fills the fields a sender sets, while CoordinationRequestGUID keeps its default value.
	/// </summary>
	public OrderCreateCoordinationRequest(int empireIndex, CoordinationRequest.CoordinationRequestType requestType, GalaxyPosition galaxyPosition, string message)
	{
		this.EmpireIndex = empireIndex;
		this.RequestType = requestType;
		this.GalaxyPosition = galaxyPosition;
		this.Message = message;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderCreateCoordinationRequest.AuthenticationPath;
		}
	}

	public GameEntityGUID CoordinationRequestGUID { get; set; }

	public CoordinationRequest.CoordinationRequestType RequestType { get; set; }

	public GalaxyPosition GalaxyPosition { get; set; }

	public string Message { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.CoordinationRequestGUID);
		writer.Write((int)this.RequestType);
		// A null message is written as an empty string. After Unpack, Message is therefore never
		// null, though it may be empty.
		writer.Write(this.Message ?? string.Empty);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.CoordinationRequestGUID = reader.ReadUInt64();
		// The request type travels as its underlying int and is cast back on read.
		this.RequestType = (CoordinationRequest.CoordinationRequestType)reader.ReadInt32();
		this.Message = reader.ReadString();
	}
}
