// Stand-in for the AI module's message sender: who posted a message to the game and waits for its answer.
namespace Cyrotor.Unity.AI
{
	public interface IMessageSender
	{
		void OnMessageProcessed(Cyrotor.AI.Common.IO.Message message);
	}
}
