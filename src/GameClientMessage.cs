/*
 * Base for client-to-server messages, where each subclass passes its GameClientMessageID as the
 * short message ID. The auth ticket message carries a byte ticket prefixed by its length.
 */
#region Using Directives

using Cyrotor.Unity.Messaging;

#endregion Using Directives

public abstract class GameClientMessage : Message
{
	protected GameClientMessage(GameClientMessageID id) : base((short)id)
	{
	}
}

public class GameClientAuthTicketMessage : GameClientMessage
{
	public GameClientAuthTicketMessage() : base(GameClientMessageID.AuthTicket)
	{
	}

	/// <summary>
	/// Length can be smaller than the array; only the first Length bytes of the ticket are sent.
	/// </summary>
	public GameClientAuthTicketMessage(byte[] ticket, uint length) : base(GameClientMessageID.AuthTicket)
	{
		this.Ticket = ticket;
		this.Length = length;
	}

	#region Properties

	public byte[] Ticket { get; set; }

	public uint Length { get; set; }

	#endregion Properties

	#region Methods

	/// <summary>
	/// The length is written as a uint, followed by exactly Length bytes of Ticket, so Length must
	/// not exceed Ticket's size.
	/// </summary>
	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		((System.IO.BinaryWriter)writer).Write(this.Length);
		((System.IO.BinaryWriter)writer).Write(this.Ticket, 0, (int)this.Length);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Length = ((System.IO.BinaryReader)reader).ReadUInt32();
		// A zero length yields an empty array rather than null, so readers can use Ticket without
		// a null check.
		this.Ticket = (this.Length > 0u) ? ((System.IO.BinaryReader)reader).ReadBytes((int)this.Length) : new byte[0];
	}

	#endregion Methods
}
