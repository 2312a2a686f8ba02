/*
 * Service tracking disabled GUI keys, with registered targets, per-key toggling, a key query and a
 * reset of all keys.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface ITutorialGuiDisabler : IService
{
	bool IsKeyDisabled(StaticString key);

	void RegisterTarget(IGuiTutorialDisablerTarget target);

	void UnregisterTarget(IGuiTutorialDisablerTarget target);

	void UpdateDisabledKey(StaticString key, bool disable);

	void RemoveAllDisabledKeys();
}
