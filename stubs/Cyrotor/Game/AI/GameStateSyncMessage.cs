// Stand-in for the AI module's synchronization message: a request the game answers from its state, marked processing then done.
namespace Cyrotor.AI.Common.IO
{
	public abstract class GameStateSyncMessage : Message
	{
		public void Process()
		{
			this.State = MessageState.Processing;
		}

		public void Processed()
		{
			this.State = MessageState.Done;
		}
	}
}
