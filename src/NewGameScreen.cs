// The game's screen to set up a new game; it works on the session being set up.
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

public class NewGameScreen : GuiScreen
{
	public static readonly StaticString CompetitorCountRegistryPath = new StaticString("GameSettings/Game/CompetitorCount");

	public static readonly StaticString GalaxySizeRegistryPath = new StaticString("GameSettings/Galaxy/GalaxySize");

	public Session Session { get; set; }

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		if (this.Session != null && this.Session.IsHosting && this.Session.Count == 0)
		{
			this.SetUpLobby();
		}
	}

	/// <summary>
	/// The host puts the game settings on the lobby and seats one competitor a slot, the first
	/// for the local player and the others for the AI.
	/// </summary>
	private void SetUpLobby()
	{
		GameSettingManager gameSettingManager = Services.GetService<IGameSettingService>() as GameSettingManager;
		IDatabase<GameSettingDefinition> settings = Databases.GetDatabase<GameSettingDefinition>(false);
		if (gameSettingManager != null && settings != null)
		{
			foreach (GameSettingDefinition setting in settings)
			{
				if (!StaticString.IsNullOrEmpty(setting.LobbyDataName))
				{
					this.Session.SetLobbyData(setting.LobbyDataName, gameSettingManager.GetSettingValue(setting, false));
				}
			}
			gameSettingManager.UnrandomizedSettings();
		}
		string galaxySize = this.GetSettingValue(NewGameScreen.GalaxySizeRegistryPath, gameSettingManager, settings);
		if (!string.IsNullOrEmpty(galaxySize) && !this.Session.HasLobbyData(LobbyData.WorldSettings.GalaxySize))
		{
			this.Session.SetLobbyData(LobbyData.WorldSettings.GalaxySize, galaxySize);
		}
		int competitorCount;
		if (!int.TryParse(this.GetSettingValue(NewGameScreen.CompetitorCountRegistryPath, gameSettingManager, settings), out competitorCount))
		{
			competitorCount = 1;
		}
		for (int index = 0; index < Math.Max(1, competitorCount); index++)
		{
			// The slot's faction is read before the slot exists, so that it comes from the settings.
			StaticString factionName = (gameSettingManager != null) ? gameSettingManager.GetCompetitorFactionName(index) : null;
			LobbySlot slot = this.Session.AddSlot();
			slot.IsHuman = index == 0;
			slot.ColorIndex = index;
			slot.FactionName = factionName;
			if (slot.IsHuman)
			{
				slot.SteamIDMember = this.Session.SteamIDUser;
			}
		}
	}

	// The setting's value on the lobby when the setting is known, else the one the registry holds.
	private string GetSettingValue(StaticString registryPath, GameSettingManager gameSettingManager, IDatabase<GameSettingDefinition> settings)
	{
		if (gameSettingManager != null && settings != null)
		{
			foreach (GameSettingDefinition setting in settings)
			{
				if (setting.RegistryPath == registryPath)
				{
					return gameSettingManager.GetSettingValue(setting, true);
				}
			}
		}
		string value;
		Cyrotor.Unity.Framework.Application.Registry.TryGetValue(registryPath, out value);
		return value;
	}
}
