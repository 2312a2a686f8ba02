// The game's screen to set up a new game; it works on the session being set up.
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using UnityEngine;

/// <summary>
/// Shows the categories of its GUI data, a control an entry for the game setting of its name; a
/// setting changed there goes onto the lobby's data, with the settings it constrains corrected; the
/// faction droplist picks the local player's faction, and the launch button makes the local player ready.
/// </summary>
public class NewGameScreen : GuiScreen, ISettingObserver
{
	public static readonly StaticString CompetitorCountRegistryPath = new StaticString("GameSettings/Game/CompetitorCount");

	public static readonly StaticString GalaxySizeRegistryPath = new StaticString("GameSettings/Galaxy/GalaxySize");

	public AgeTransform CategoriesTable;

	public Transform NewGameCategoryItemPrefab;

	public AgeControlButton LaunchButton;

	public AgeControlDropList FactionDroplist;

	private List<MajorFaction> factions = new List<MajorFaction>();

	public Session Session { get; set; }

	public bool CanModifyGameSettings(GameSettingDefinition setting)
	{
		GameSettingManager gameSettingManager = (GameSettingManager)Services.GetService<IGameSettingService>();
		return this.Session != null && this.Session.IsHosting && !this.Session.LocalPlayerReady && gameSettingManager.IsSettingEnabled(setting);
	}

	public void OnSettingModified(GameSettingDefinition modifiedSetting, GameSettingDefinition.ItemDefinition selectedSettingItem)
	{
		this.OnEditableSettingModified(modifiedSetting, selectedSettingItem.Name);
	}

	public void OnEditableSettingModified(GameSettingDefinition modifiedSetting, string editedValue)
	{
		GameSettingManager gameSettingManager = (GameSettingManager)Services.GetService<IGameSettingService>();
		this.Session.SetLobbyData(modifiedSetting.LobbyDataName, editedValue);
		foreach (KeyValuePair<GameSettingDefinition, GameSettingDefinition.ItemDefinition> correction in new List<KeyValuePair<GameSettingDefinition, GameSettingDefinition.ItemDefinition>>(gameSettingManager.GetCorrectedSettingsItemsIfConstrainedBySetting(modifiedSetting)))
		{
			this.Session.SetLobbyData(correction.Key.LobbyDataName, correction.Value.Name);
		}
		this.SeatCompetitors(gameSettingManager, Databases.GetDatabase<GameSettingDefinition>(false));
		foreach (NewGameSettingItem item in this.CategoriesTable.GetComponentsInChildren<NewGameSettingItem>())
		{
			item.RefreshContent();
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		if (this.Session != null && this.Session.IsHosting && this.Session.Count == 0)
		{
			this.SetUpLobby();
		}
		NewGameScreenGuiElement.Category[] categories = ((NewGameScreenGuiElement)this.WindowGuiElement).Categories;
		this.CategoriesTable.ReserveChildren(categories.Length, this.NewGameCategoryItemPrefab, "Category");
		this.CategoriesTable.RefreshChildrenArray(categories, this.RefreshCategory);
		this.LaunchButton.OnActivateObject = this.gameObject;
		this.LaunchButton.OnActivateMethod = "OnLaunchCb";
		this.RefreshFactions();
	}

	// The local player's faction is picked among the major factions that the downloadable contents allow.
	private void RefreshFactions()
	{
		this.factions.Clear();
		foreach (MajorFaction faction in Databases.GetDatabase<MajorFaction>(false))
		{
			if (!faction.IsHidden && GameLauncher.IsFactionAllowed(faction))
			{
				this.factions.Add(faction);
			}
		}
		this.FactionDroplist.ItemTable = this.factions.ConvertAll(faction => faction.LocalizedName).ToArray();
		this.FactionDroplist.SelectedItem = (this.Session != null && this.Session.Count > 0) ? this.factions.FindIndex(faction => faction.Name == this.Session[0].FactionName) : -1;
		this.FactionDroplist.OnSelectObject = this.gameObject;
		this.FactionDroplist.OnSelectMethod = "OnSelectFactionCb";
	}

	// The picked faction is the local player's slot's, until the player is ready.
	private void OnSelectFactionCb(GameObject control)
	{
		if (this.Session != null && this.Session.Count > 0 && !this.Session.LocalPlayerReady && this.FactionDroplist.SelectedItem >= 0)
		{
			this.Session[0].FactionName = this.factions[this.FactionDroplist.SelectedItem].Name;
		}
		this.RefreshFactions();
	}

	private void RefreshCategory(AgeTransform tableItem, NewGameScreenGuiElement.Category category, int index)
	{
		tableItem.GetComponent<NewGameCategoryItem>().Bind(category, this, this.Session != null && this.Session.GameClient != null);
	}

	// As the test automation's start does, the launch toggles the local player's readiness; a ready lobby is launched.
	private void OnLaunchCb(GameObject control)
	{
		this.Session.LocalPlayerReady = !this.Session.LocalPlayerReady;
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
		this.SeatCompetitors(gameSettingManager, settings);
	}

	// One slot a competitor of the count setting: the first for the local player, the others for the AI.
	private void SeatCompetitors(GameSettingManager gameSettingManager, IDatabase<GameSettingDefinition> settings)
	{
		int competitorCount;
		if (!int.TryParse(this.GetSettingValue(NewGameScreen.CompetitorCountRegistryPath, gameSettingManager, settings), out competitorCount))
		{
			competitorCount = 1;
		}
		while (this.Session.Count > Math.Max(1, competitorCount))
		{
			this.Session.RemoveSlot(this.Session[this.Session.Count - 1]);
		}
		for (int index = this.Session.Count; index < Math.Max(1, competitorCount); index++)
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
