/// <summary>
/// Who posted a message to the game and waits for its answer.
/// </summary>
public interface IMessageSender
{
	void OnMessageProcessed(Cyrotor.AI.Common.IO.Message message);
}
