/*
 * Carries a single order serial as an unsigned 64-bit value after the base fields.
 */
using Cyrotor.Unity.Messaging;

public class GameClientPostOrderResponseMessage : GameClientMessage
{
	public GameClientPostOrderResponseMessage() : base(GameClientMessageID.PostOrderResponse)
	{
	}

	public GameClientPostOrderResponseMessage(ulong orderSerial) : this()
	{
		this.OrderSerial = orderSerial;
	}

	public ulong OrderSerial { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.OrderSerial);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Read as UInt64 in the place Pack wrote it, or later fields misalign.
		this.OrderSerial = reader.ReadUInt64();
	}
}
