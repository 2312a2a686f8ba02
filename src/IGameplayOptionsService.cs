/*
 * Declares the gameplay settings as settable properties, most of them carrying an option attribute
 * that gives a key, a sort priority and, for the toggles and slider, a default. Every toggle
 * defaults to true. The autosave limit is a bounded slider. Tutorial mode uses its own drop-list
 * attribute.
 */
using Cyrotor.Unity.Options;
using Cyrotor.Unity.Framework;

public interface IGameplayOptionsService : IService
{
	[Cyrotor.Unity.Options.OptionTypeToggle("DisplaySubtitles", Priority = 10, Default = true)]
	bool DisplaySubtitles
	{
		get;
		set;
	}

	[Cyrotor.Unity.Options.OptionTypeToggle("EnableFactionIntroductionVideos", Priority = 20, Default = true)]
	bool EnableFactionIntroductionVideos
	{
		get;
		set;
	}

	[Cyrotor.Unity.Options.OptionTypeToggle("EnableDiscoveryCutscenes", Priority = 30, Default = true)]
	bool EnableDiscoveryCutscenes
	{
		get;
		set;
	}

	[Cyrotor.Unity.Options.OptionTypeToggle("EnableColonizationCutscenes", Priority = 40, Default = true)]
	bool EnableColonizationCutscenes
	{
		get;
		set;
	}

	/// <summary>
	/// Priority 41 falls between the colonization toggle's 40 and the autosave slider's 50.
	/// </summary>
	[Cyrotor.Unity.Options.OptionTypeToggle("EnablePlanetDestructionCutscenes", Priority = 41, Default = true)]
	bool EnablePlanetDestructionCutscenes
	{
		get;
		set;
	}

	/// <summary>
	/// The slider runs from 1 to 20 in steps of 1 and defaults to 5, and HideDecimals fits the int
	/// property. The constraint attribute also names CheckAutosavesMax.
	/// </summary>
	[Cyrotor.Unity.Options.OptionTypeSlider("AutosavesMax", Priority = 50, MinValue = 1f, MaxValue = 20f, Default = 5, Increment = 1f, HideDecimals = true)]
	[Cyrotor.Unity.Options.OptionTypeConstrained("CheckAutosavesMax")]
	int AutosavesMax
	{
		get;
		set;
	}

	[OptionTypeTutorialModeDropList("TutorialMode", Priority = 60, Latent = false)]
	string TutorialMode
	{
		get;
		set;
	}

	/// <summary>
	/// This is the only property in the interface with no option attribute.
	/// </summary>
	bool TutorialForcefullyEnabled
	{
		get;
		set;
	}
}
