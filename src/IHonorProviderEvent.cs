/*
 * Adds a read-only, fully qualified Empire property to IHonorGainProvider.
 */
using Cyrotor.Unity.Game;

public interface IHonorProviderEvent : IHonorGainProvider
{
	Cyrotor.Unity.Game.Empire Empire
	{
		get;
	}
}
