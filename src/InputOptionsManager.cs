using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;

/// <summary>
/// The player's key bindings: each action's keys are a user option (UserOptions/InputBindings/
/// followed by the action's name), with the default keys below; a screen's binding is named after it.
/// </summary>
public class InputOptionsManager : Manager, IInputOptionsService
{
	private static readonly Dictionary<string, string> DefaultKeys = new Dictionary<string, string>
	{
		{ "ToggleScanView", "Tab" },
		{ "EncounterSlowDown", "Minus" },
		{ "EncounterResetSpeed", "Backspace" },
		{ "EncounterSpeedUp", "Plus" },
		{ "EmpireScreen", "F1" },
		{ "SenateScreen", "F2" },
		{ "EconomyScreen", "F3" },
		{ "TechnologyScreen", "F4" },
		{ "MilitaryScreen", "F8" },
		{ "AcademyScreen", "F5" },
		{ "DiplomacyScreen", "F6" },
		{ "NarrativeScreen", "F7" }
	};

	private readonly Dictionary<string, InputBinding> inputBindings = new Dictionary<string, InputBinding>();

	public InputBinding InputBindingsToggleScanView
	{
		get
		{
			return this.GetInputBinding("ToggleScanView");
		}
	}

	public InputBinding InputBindingsEncounterSlowDown
	{
		get
		{
			return this.GetInputBinding("EncounterSlowDown");
		}
	}

	public InputBinding InputBindingsEncounterResetSpeed
	{
		get
		{
			return this.GetInputBinding("EncounterResetSpeed");
		}
	}

	public InputBinding InputBindingsEncounterSpeedUp
	{
		get
		{
			return this.GetInputBinding("EncounterSpeedUp");
		}
	}

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		Services.AddService<IInputOptionsService>(this);
	}

	// An action with no keys, by default or by the player's choice, has no binding.
	public InputBinding GetInputBinding(string screenName)
	{
		InputBinding inputBinding;
		if (!this.inputBindings.TryGetValue(screenName, out inputBinding))
		{
			string defaultKeys;
			InputOptionsManager.DefaultKeys.TryGetValue(screenName, out defaultKeys);
			string keys = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>("UserOptions/InputBindings/" + screenName, defaultKeys);
			inputBinding = string.IsNullOrEmpty(keys) ? null : new InputBinding(screenName, new KeyCombination(keys), KeyCombination.None);
			this.inputBindings.Add(screenName, inputBinding);
		}
		return inputBinding;
	}
}
