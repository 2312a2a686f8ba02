/*
 * Carries an AI client state value in a serialized order under a fixed GameServer path. Pack and
 * Unpack must stay in step: each handles the base fields first and then this one value.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderAIClientStateChange : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderAIClientStateChange";

	public override StaticString Path
	{
		get
		{
			return OrderAIClientStateChange.AuthenticationPath;
		}
	}

	public AIClientState AIClientState { get; set; }

	public OrderAIClientStateChange(AIClientState aiClientState)
	{
		this.AIClientState = aiClientState;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The enum is narrowed to one byte here, so Unpack reads exactly one byte back; both sides
		// must change together if the width changes.
		writer.Write((byte)this.AIClientState);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.AIClientState = (AIClientState)reader.ReadByte();
	}

	public override string ToString()
	{
		return string.Format("{0}; AIClientState:{1}", base.ToString(), this.AIClientState);
	}
}
