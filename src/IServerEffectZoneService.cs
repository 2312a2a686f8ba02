using Cyrotor.Unity.Framework;

/// <summary>
/// The server's side of the effect zones: brought up to date every frame of the turn.
/// </summary>
public interface IServerEffectZoneService : IService
{
	void ServerUpdate();
}
