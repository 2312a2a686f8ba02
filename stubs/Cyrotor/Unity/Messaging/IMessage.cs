// Stand-in for the Cyrotor framework: a message between a game server and its clients.
namespace Cyrotor.Unity.Messaging
{
	public interface IMessage
	{
		short ID { get; }
	}
}
