/*
 * Sends the server's Steam ID and an auth session response after the base fields; the ID goes out
 * as its raw 64-bit value and the response as an Int32, and Unpack reads them back in that order.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;

/// <summary>
/// The server's verdict on a client's Steam authentication ticket.
/// </summary>
public class GameServerAuthTicketResponseMessage : GameServerMessage
{
	public GameServerAuthTicketResponseMessage() : base(GameServerMessageID.AuthTicketResponse)
	{
	}

	public GameServerAuthTicketResponseMessage(SteamID steamIDServer, EAuthSessionResponse response) : this()
	{
		this.SteamIDServer = steamIDServer;
		this.Response = response;
	}

	public SteamID SteamIDServer { get; private set; }

	public EAuthSessionResponse Response { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Unpack rebuilds the ID through the SteamID(ulong) constructor, so this cast and that
		// constructor must stay a matched pair.
		writer.Write((ulong)this.SteamIDServer);
		writer.Write((int)this.Response);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.SteamIDServer = new SteamID(reader.ReadUInt64());
		this.Response = (EAuthSessionResponse)reader.ReadInt32();
	}
}
