/*
 * Message sent from a client with its turn number, dump method and checksum, used for diagnostics.
 * Pack and Unpack handle the fields in the same order (turn, dump method, checksum) after the base
 * header, and they must stay in step.
 */
#region Using Directives

using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;

#endregion Using Directives

public class GameClientDiagnosticsInfoMessage : GameClientMessage
{
	/// <summary>
	/// Parameterless constructor for the receiving side, where Unpack fills the properties.
	/// </summary>
	public GameClientDiagnosticsInfoMessage()
		: base(GameClientMessageID.GameDiagnosticsInfo)
	{
	}

	public GameClientDiagnosticsInfoMessage(int turn, DumpingMethod dumpingMethod, string checksum)
		: base(GameClientMessageID.GameDiagnosticsInfo)
	{
		this.Turn = turn;
		this.Checksum = checksum;
		this.DumpingMethod = dumpingMethod;
	}

	#region Properties

	public int Turn { get; private set; }

	public DumpingMethod DumpingMethod { get; private set; }

	public string Checksum { get; private set; }

	#endregion Properties

	#region Methods

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The turn is written as 16 bits, so only values from -32768 to 32767 come back unchanged.
		writer.Write((short)this.Turn);
		// The dump method is sent as a single byte, so its values must fit in 0 to 255.
		writer.Write((byte)this.DumpingMethod);
		writer.Write(this.Checksum);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Turn = reader.ReadInt16();
		this.DumpingMethod = (DumpingMethod)reader.ReadByte();
		this.Checksum = reader.ReadString();
	}

	#endregion Methods
}
