using Cyrotor.Unity.Messaging;

/// <summary>
/// The server's answer to a download request: the save file's bytes (none for the initial game
/// state, which only acknowledges), the kind of save asked for and its title.
/// </summary>
public class GameServerDownloadGameResponseMessage : GameServerMessage
{
	public GameServerDownloadGameResponseMessage() : base(GameServerMessageID.DownloadGameResponse)
	{
	}

	public GameServerDownloadGameResponseMessage(GameSaveDescriptor gameSaveDescriptor, GameClientDownloadGameMessage.SaveType requestedSaveType, string title) : this()
	{
		this.RequestedSaveType = requestedSaveType;
		this.Title = title;
		if (gameSaveDescriptor != null && !string.IsNullOrEmpty(gameSaveDescriptor.SourceFileName) && System.IO.File.Exists(gameSaveDescriptor.SourceFileName))
		{
			this.Binary = System.IO.File.ReadAllBytes(gameSaveDescriptor.SourceFileName);
		}
	}

	public byte[] Binary { get; private set; }

	public GameClientDownloadGameMessage.SaveType RequestedSaveType { get; private set; }

	public string Title { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((int)this.RequestedSaveType);
		writer.Write(this.Title ?? string.Empty);
		int length = (this.Binary != null) ? this.Binary.Length : -1;
		writer.Write(length);
		if (length > 0)
		{
			writer.Write(this.Binary);
		}
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.RequestedSaveType = (GameClientDownloadGameMessage.SaveType)reader.ReadInt32();
		this.Title = reader.ReadString();
		int length = reader.ReadInt32();
		this.Binary = (length >= 0) ? reader.ReadBytes(length) : null;
	}
}
