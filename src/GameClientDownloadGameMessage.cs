using Cyrotor.Unity.Messaging;

/// <summary>
/// Asks the server for a copy of the game, and says which kind of save it is for.
/// </summary>
public class GameClientDownloadGameMessage : GameClientMessage
{
	public GameClientDownloadGameMessage() : base(GameClientMessageID.DownloadGame)
	{
	}

	public GameClientDownloadGameMessage(GameClientDownloadGameMessage.SaveType requestedSaveType, string title) : this()
	{
		this.RequestedSaveType = requestedSaveType;
		this.Title = title;
	}

	public enum SaveType
	{
		InitialGameState,
		LastAutoSave,
		OnUserRequest,
		Victory,
		Auto
	}

	public GameClientDownloadGameMessage.SaveType RequestedSaveType { get; private set; }

	public string Title { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((int)this.RequestedSaveType);
		writer.Write(this.Title ?? string.Empty);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.RequestedSaveType = (GameClientDownloadGameMessage.SaveType)reader.ReadInt32();
		this.Title = reader.ReadString();
	}
}
