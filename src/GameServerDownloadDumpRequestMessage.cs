/*
 * Asks for a dump of one turn under a tag, sent after the base fields as an Int32 and a
 * length-prefixed string.
 */
using Cyrotor.Unity.Messaging;

public class GameServerDownloadDumpRequestMessage : GameServerMessage
{
	public GameServerDownloadDumpRequestMessage() : base(GameServerMessageID.DownloadDumpRequest)
	{
	}

	public GameServerDownloadDumpRequestMessage(int turn, string tag) : this()
	{
		this.Turn = turn;
		this.Tag = tag;
	}

	public int Turn { get; private set; }

	public string Tag { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Turn);
		// A null tag goes out as an empty string, so the reader never sees null.
		writer.Write(this.Tag ?? string.Empty);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Turn = reader.ReadInt32();
		this.Tag = reader.ReadString();
	}
}
