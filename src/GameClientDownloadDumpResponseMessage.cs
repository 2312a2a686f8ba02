/*
 * Packs and unpacks a dump reply in a fixed field order: name, length, byte count, then the bytes.
 */
using Cyrotor.Unity.Messaging;

/// <summary>
/// A client's dump file sent to the server: its name, its uncompressed length and the compressed
/// bytes.
/// </summary>
public class GameClientDownloadDumpResponseMessage : GameClientMessage
{
	public GameClientDownloadDumpResponseMessage() : base(GameClientMessageID.DumpDownloadResponse)
	{
	}

	public GameClientDownloadDumpResponseMessage(string filename, long uncompressedLength, byte[] buffer) : this()
	{
		this.Filename = filename;
		this.UncompressedLength = uncompressedLength;
		this.Buffer = buffer;
	}

	public string Filename { get; private set; }

	public long UncompressedLength { get; private set; }

	public byte[] Buffer { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null name travels as an empty string.
		writer.Write(this.Filename ?? string.Empty);
		writer.Write(this.UncompressedLength);
		// A null buffer is written with a count of zero, so the receiver gets an empty array
		// rather than null.
		writer.Write((this.Buffer != null) ? this.Buffer.Length : 0);
		if (this.Buffer != null)
		{
			writer.Write(this.Buffer);
		}
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Filename = reader.ReadString();
		this.UncompressedLength = reader.ReadInt64();
		// Reads the int32 count first, then exactly that many bytes, so Pack's field order must
		// match this.
		this.Buffer = reader.ReadBytes(reader.ReadInt32());
	}
}
