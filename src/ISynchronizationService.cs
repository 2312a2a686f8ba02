/*
 * Service exposing a synchronization-state event and a method to notify such a change with sender
 * and arguments.
 */
using System;
using Cyrotor.Unity.Framework;

public interface ISynchronizationService : IService
{
	event EventHandler<SynchronizationStateChangedArgs> SynchronizationStateChanged;

	void NotifySynchronizationStateChanged(object sender, SynchronizationStateChangedArgs e);
}
