/*
 * Message with no payload, sent by a client when a dump download fails.
 */
#region Using Directives

using Cyrotor.Unity.Messaging;

#endregion Using Directives

public class GameClientDownloadDumpFailureMessage : GameClientMessage
{
	public GameClientDownloadDumpFailureMessage ()
		: base(GameClientMessageID.DumpDownloadFailure)
	{
	}
}
