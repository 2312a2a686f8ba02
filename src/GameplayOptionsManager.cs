using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// The player's gameplay options, kept in the registry under UserOptions/ so that they last in the
/// preferences file from one start to the next.
/// </summary>
public class GameplayOptionsManager : Manager, IGameplayOptionsService
{
	public bool DisplaySubtitles
	{
		get { return this.GetOption("DisplaySubtitles", true); }
		set { this.SetOption("DisplaySubtitles", value); }
	}

	public bool EnableFactionIntroductionVideos
	{
		get { return this.GetOption("EnableFactionIntroductionVideos", true); }
		set { this.SetOption("EnableFactionIntroductionVideos", value); }
	}

	public bool EnableDiscoveryCutscenes
	{
		get { return this.GetOption("EnableDiscoveryCutscenes", true); }
		set { this.SetOption("EnableDiscoveryCutscenes", value); }
	}

	public bool EnableColonizationCutscenes
	{
		get { return this.GetOption("EnableColonizationCutscenes", true); }
		set { this.SetOption("EnableColonizationCutscenes", value); }
	}

	public bool EnablePlanetDestructionCutscenes
	{
		get { return this.GetOption("EnablePlanetDestructionCutscenes", true); }
		set { this.SetOption("EnablePlanetDestructionCutscenes", value); }
	}

	public int AutosavesMax
	{
		get { return this.GetOption("AutosavesMax", 5); }
		set { this.SetOption("AutosavesMax", value); }
	}

	public string TutorialMode
	{
		get { return this.GetOption("TutorialMode", "Disabled"); }
		set { this.SetOption("TutorialMode", value); }
	}

	// Set for the game being played, not an option of the player's.
	public bool TutorialForcefullyEnabled { get; set; }

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		Services.AddService<IGameplayOptionsService>(this);
	}

	private T GetOption<T>(string name, T defaultValue)
	{
		return Cyrotor.Unity.Framework.Application.Registry.GetValue<T>("UserOptions/" + name, defaultValue);
	}

	private void SetOption<T>(string name, T value)
	{
		Cyrotor.Unity.Framework.Application.Registry.SetValue<T>("UserOptions/" + name, value);
	}
}
