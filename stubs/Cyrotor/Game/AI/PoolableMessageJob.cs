// Stand-in for the AI module's pooled job: each run is given one message holder, which it lets go of when the message has been handled.
namespace Cyrotor.Unity.AI
{
	public abstract class PoolableMessageJob<TMessage> where TMessage : Cyrotor.AI.Common.IO.Message
	{
		public MessageHolder<TMessage> MessageHolder { get; private set; }

		public void Execute(MessageHolder<TMessage> messageHolder)
		{
			this.MessageHolder = messageHolder;
			try
			{
				this.ProcessMessage();
			}
			finally
			{
				this.MessageHolder = null;
			}
		}

		protected abstract void ProcessMessage();
	}
}
