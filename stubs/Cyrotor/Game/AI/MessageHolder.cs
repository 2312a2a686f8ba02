// Stand-in for the AI module's message holder: a message handed to a job, with the sender to notify once it is answered.
namespace Cyrotor.Unity.AI
{
	public class MessageHolder<TMessage> where TMessage : Cyrotor.AI.Common.IO.Message
	{
		public MessageHolder(TMessage message, IMessageSender sender)
		{
			this.Message = message;
			this.Sender = sender;
		}

		public TMessage Message { get; private set; }

		public IMessageSender Sender { get; private set; }
	}
}
