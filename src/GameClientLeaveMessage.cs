/*
 * Disconnect sends this on ClientLeft, before the server P2P session closes.
 */
using Cyrotor.Unity.Messaging;

public class GameClientLeaveMessage : GameClientMessage
{
	public GameClientLeaveMessage() : base(GameClientMessageID.Leave)
	{
	}
}
