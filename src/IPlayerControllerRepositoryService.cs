using System;
using Cyrotor.Unity.Framework;

/// <summary>
/// Knows which player controller is the local (active) one and tells when it changes.
/// </summary>
public interface IPlayerControllerRepositoryService : IService
{
	event EventHandler<ActivePlayerControllerChangeEventArgs> ActivePlayerControllerChange;

	PlayerController ActivePlayerController { get; }

	void SetActivePlayerController(PlayerController playerController);
}
