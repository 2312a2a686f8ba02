using System.Collections.Generic;

/// <summary>
/// The pool of stream holders the answers to the AI are written to.
/// </summary>
public class AIStreamHolderController
{
	private readonly List<AIStreamHolder> streamHolders = new List<AIStreamHolder>();

	public AIStreamHolder GetUnusedStreamHolder(Cyrotor.AI.Common.IO.Message message)
	{
		lock (this.streamHolders)
		{
			AIStreamHolder streamHolder = this.streamHolders.Find(holder => !holder.IsUsed);
			if (streamHolder == null)
			{
				streamHolder = new AIStreamHolder();
				this.streamHolders.Add(streamHolder);
			}

			streamHolder.Use(message);
			return streamHolder;
		}
	}
}
