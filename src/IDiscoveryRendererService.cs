using Cyrotor.Unity.Framework;

/// <summary>
/// Plays the discovery sequence of a star system; it reports the sequence's events and its end.
/// </summary>
public interface IDiscoveryRendererService : IService
{
	event DiscoveryRendererServiceOnSequenceEnd OnSequenceEnd;

	event DiscoveryRendererServiceOnEvent OnEvent;

	void SetupGroundBattleStatusForSystem(GalaxyStarSystem starSystem, SystemDiscoverySequenceDefinition sequenceDefinition, Empire defenderEmpire);

	void StartWarmingDiscoverySequence();

	void StartPlayingDiscoverySequence(bool preWarmed);

	void Reset();
}
