/*
 * Service mapping galaxy view level transitions from type T to type U onto handlers. It supports
 * unregistering per subscriber and notifying of a change.
 */
using Cyrotor.Unity.Framework;

public interface ITransitionService : IService
{
	void RegisterTransitionHandler<T, U>(TransitionHandler handler) where T : GalaxyViewLevel where U : GalaxyViewLevel;

	void Unregister(object subscriber);

	void NotifyChange(GalaxyViewLevelTransitionChangeEventArgs e);
}
