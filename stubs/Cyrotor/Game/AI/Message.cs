// Stand-in for the AI module's message to the AI: posted, then marked done once handled.
namespace Cyrotor.AI.Common.IO
{
	public abstract class Message
	{
		public MessageState State { get; set; }

		public void Done()
		{
			this.State = MessageState.Done;
		}
	}
}
