/*
 * Answers a forced truce on a war instance by carrying the war's GUID and a new ForceTruce state.
 * The state is sent as its Int32 value and cast back on read, so state numbers must stay aligned
 * between sender and receiver. The WarInstance constructor takes the GUID from the instance, and
 * the private constructor converts raw ulong and int values into the same fields.
 */
using System.IO;
using Cyrotor;

public class OrderAnswerForceTruce : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderAnswerForceTruce";

	public OrderAnswerForceTruce(GameEntityGUID warInstanteGuid, ForceTruce.State newState)
	{
		this.WarInstanteGUID = warInstanteGuid;
		this.NewState = newState;
	}

	public OrderAnswerForceTruce(WarInstance warInstance, ForceTruce.State newState) : this(warInstance.GUID, newState)
	{
	}

	private OrderAnswerForceTruce(ulong warInstanteGuid, int newState) : this((GameEntityGUID)warInstanteGuid, (ForceTruce.State)newState)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderAnswerForceTruce.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.GameClientToModel)]
	public GameEntityGUID WarInstanteGUID { get; private set; }

	[Order.Flow(Order.Control.GameClientToModel)]
	public ForceTruce.State NewState { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.WarInstanteGUID);
		writer.Write((int)this.NewState);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.WarInstanteGUID = reader.ReadUInt64();
		this.NewState = (ForceTruce.State)reader.ReadInt32();
	}

	public override string ToString()
	{
		return string.Format("{0}; WarInstanceGUID:{1}, NewState:{2}", new object[]
		{
			base.ToString(),
			this.WarInstanteGUID,
			this.NewState
		});
	}
}
