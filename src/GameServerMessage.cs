/*
 * Base server message whose GameServerMessageID is narrowed to short.
 */
using Cyrotor.Unity.Messaging;

public class GameServerMessage : Message
{
    public GameServerMessage(GameServerMessageID id)
        : base((short)id)
    {
    }
}
