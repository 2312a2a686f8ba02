/*
 * Gives the input bindings for the scan view toggle and the encounter speed controls, and looks up
 * other bindings by screen name.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;

public interface IInputOptionsService : IService
{
	InputBinding InputBindingsToggleScanView { get; }

	InputBinding InputBindingsEncounterSlowDown { get; }

	InputBinding InputBindingsEncounterResetSpeed { get; }

	InputBinding InputBindingsEncounterSpeedUp { get; }

	InputBinding GetInputBinding(string screenName);
}
