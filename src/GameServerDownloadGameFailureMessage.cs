/*
 * Has no payload beyond the base fields; only its DownloadGameFailure ID tells it apart.
 */
using Cyrotor.Unity.Messaging;

public class GameServerDownloadGameFailureMessage : GameServerMessage
{
	public GameServerDownloadGameFailureMessage() : base(GameServerMessageID.DownloadGameFailure)
	{
	}
}
