/*
 * An element keyed by TargetKey that can refresh, apply its processing to a button and tooltip,
 * and react when the disabler manager resets.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Localization;

public interface IGuiTutorialDisablerTarget
{
	StaticString TargetKey
	{
		get;
	}

	void Refresh();

	void ApplyTargetProcess(AgeTransform button, AgeTooltip tooltip);

	void OnDisablerManagerReset();
}
