using System;

/// <summary>
/// Tells the listeners when the synchronization state of the game changes.
/// </summary>
public class SynchronizationService : ISynchronizationService
{
	public event EventHandler<SynchronizationStateChangedArgs> SynchronizationStateChanged;

	public void NotifySynchronizationStateChanged(object sender, SynchronizationStateChangedArgs e)
	{
		if (this.SynchronizationStateChanged != null)
		{
			this.SynchronizationStateChanged(sender, e);
		}
	}
}
