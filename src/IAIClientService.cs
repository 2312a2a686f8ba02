using System;
using Cyrotor.Unity.Framework;

/// <summary>
/// The client side of the AI: its current state and when it changes.
/// </summary>
public interface IAIClientService : IService
{
	event EventHandler<AIClientStateChangedEventArgs> CurrentClientStateChanged;

	AIClientState CurrentClientState { get; }
}
