/*
 * Carries no fields beyond the base message and its InitiateConnection id.
 */
using Cyrotor.Unity.Messaging;

public class GameClientInitiateConnectionMessage : GameClientMessage
{
	public GameClientInitiateConnectionMessage() : base(GameClientMessageID.InitiateConnection)
	{
	}
}
