/*
 * Names a client state by its type's assembly-qualified name, so the receiver can find the type
 * from a plain string; the name travels as one length-prefixed string.
 */
using System;
using Cyrotor.Unity.Messaging;

/// <summary>
/// Tells the clients which state to go to.
/// </summary>
public class GameServerPostStateChangeMessage : GameServerMessage
{
	public GameServerPostStateChangeMessage() : base(GameServerMessageID.PostStateChange)
	{
	}

	public GameServerPostStateChangeMessage(Type gameClientStateType) : this()
	{
		// The type is dereferenced here, so the argument must not be null.
		this.AssemblyQualifiedName = gameClientStateType.AssemblyQualifiedName;
	}

	public string AssemblyQualifiedName { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.AssemblyQualifiedName ?? string.Empty);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.AssemblyQualifiedName = reader.ReadString();
	}
}
