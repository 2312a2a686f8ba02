/// <summary>
/// The game's global settings that code reads without a service.
/// </summary>
public static class GameManager
{
	// Turns of checksum mismatch tolerated before a desync is reported.
	public static int DumpingCoolingOffPeriod = 3;

	private static GamePreferences preferences = new GamePreferences();

	public static IGameplayOptionsService GameplayOptionsService
	{
		get
		{
			return Cyrotor.Unity.Framework.Services.GetService<IGameplayOptionsService>();
		}
	}

	public static GamePreferences Preferences
	{
		get
		{
			return GameManager.preferences;
		}
		set
		{
			GameManager.preferences = value ?? new GamePreferences();
		}
	}
}
