/*
 * Has no payload beyond the base fields; its Leave ID is its whole content.
 */
using Cyrotor.Unity.Messaging;

public class GameServerLeaveMessage : GameServerMessage
{
	public GameServerLeaveMessage() : base(GameServerMessageID.Leave)
	{
	}
}
