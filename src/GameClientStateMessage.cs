/*
 * A client message that carries a state type's assembly-qualified name. Pack writes it after the
 * base fields, and Unpack reads it back in the same order.
 */
using System;
using Cyrotor.Unity.Messaging;

/// <summary>
/// Tells the server which state the client just entered.
/// </summary>
public class GameClientStateMessage : GameClientMessage
{
	public GameClientStateMessage() : base(GameClientMessageID.State)
	{
	}

	public GameClientStateMessage(Type gameClientStateType) : this()
	{
		this.AssemblyQualifiedName = gameClientStateType.AssemblyQualifiedName;
	}

	public string AssemblyQualifiedName { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null name, as left by the parameterless constructor, is written as an empty string,
		// since BinaryWriter cannot write null.
		writer.Write(this.AssemblyQualifiedName ?? string.Empty);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.AssemblyQualifiedName = reader.ReadString();
	}
}
