using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using ICSharpCode.SharpZipLib.GZip;
using Path = System.IO.Path;

/// <summary>
/// Saves the game (its title and turn, the lobby it was made in, the empires, the star systems, the colonized ones,
/// the ship designs, the pirates' launched fleets, the quests, the victory won, the notifications, the wars, tributes,
/// contextual diplomacy and minigames,
/// each written through its own serialization members) to a GZip archive of XML, and loads a save:
/// a lobby like the saved one is opened and launched, and the saved state is read into the game
/// being made.
/// </summary>
public class GameSerializationService : IGameSerializationService
{
	public const string SaveFileExtension = ".sav";

	private XElement pendingSave;

	public GameSaveDescriptor GameSaveDescriptor { get; set; }

	/// <summary>
	/// Reads the save being loaded, if any, into the game being launched: its turn, empires (their
	/// fleets among them, their diplomacy), star systems, ship designs, pirate fleets, quests, notifications, wars, tributes, minigames and colonized star systems. False when there is none.
	/// </summary>
	public static bool ReadPendingGame(Game game)
	{
		GameSerializationService service = Services.GetService<IGameSerializationService>() as GameSerializationService;
		if (service == null || service.pendingSave == null)
		{
			return false;
		}
		XElement gameElement = service.pendingSave.Element("Game");
		service.pendingSave = null;
		game.Turn = (int)gameElement.Attribute("Turn");
		// The saved entities look their definitions up by name; the game's data holds none of these kinds.
		Databases.GetOrCreateDatabase<BattleActionDefinition>();
		Databases.GetOrCreateDatabase<ZoneEffectDefinition>();
		Databases.GetOrCreateDatabase<BasicModuleDefinition>();
		Databases.GetOrCreateDatabase<EncounterEntityDefinition>();
		Databases.GetOrCreateDatabase<RemainsDefinition>();
		Databases.GetOrCreateDatabase<ResourceDepositDefinition>();
		Databases.GetOrCreateDatabase<TimeBubbleDefinition>();
		foreach (XElement empireElement in gameElement.Elements("Empire"))
		{
			Empire empire = game.Empires[(int)empireElement.Attribute("Index")];
			XmlTreeSerializer.Read<Empire>(empireElement.Element("Empire"), empire);
			// The nodes find the fleets docked at them by GUID as the galaxy loads.
			DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
			for (int index = 0; departmentOfDefense != null && index < departmentOfDefense.Fleets.Count; index++)
			{
				Services.GetService<IGameEntityRepositoryService>().Register(departmentOfDefense.Fleets[index]);
			}
		}
		foreach (XElement nodeElement in gameElement.Elements("Node"))
		{
			GameNode gameNode = game.Galaxy.GameNodes[(int)nodeElement.Attribute("Index")];
			// The saved star system replaces the planets the launch gave it.
			StarSystemNode starSystemNode = gameNode as StarSystemNode;
			if (starSystemNode != null && starSystemNode.Planets != null)
			{
				foreach (Planet planet in starSystemNode.Planets)
				{
					starSystemNode.SimulationObject.RemoveChild(planet.SimulationObject);
				}
			}
			XmlTreeSerializer.Read<GameNode>(nodeElement.Element("Node"), gameNode);
		}
		// The ship designs, and the colonized star systems (their planets and populations), registered when the repositories load.
		XmlTreeSerializer.Read<ShipDesignRepository>(gameElement.Element("ShipDesignRepository"), Services.GetService<IShipDesignRepositoryService>() as ShipDesignRepository);
		XmlTreeSerializer.Read<PiratesManager>(gameElement.Element("PiratesManager"), Services.GetService<IPiratesManagementService>() as PiratesManager);
		if (gameElement.Element("QuestManager") != null)
		{
			XmlTreeSerializer.Read<QuestManager>(gameElement.Element("QuestManager"), Services.GetService<IQuestManagementService>() as QuestManager);
		}
		if (gameElement.Element("VictoryManager") != null)
		{
			XmlTreeSerializer.Read<VictoryManager>(gameElement.Element("VictoryManager"), Services.GetService<IVictoryManagementService>() as VictoryManager);
		}
		if (gameElement.Element("GuiNotificationManager") != null)
		{
			XmlTreeSerializer.Read<GuiNotificationManager>(gameElement.Element("GuiNotificationManager"), Services.GetService<IGuiNotificationService>() as GuiNotificationManager);
		}
		// The wars and their truces, the tributes, the contextual diplomacy, the minigames running and the alliances, when the save holds them.
		foreach (GameAncillary ancillary in GameSerializationService.GetDiplomacyAndMinigames())
		{
			if (gameElement.Element(ancillary.GetType().Name) != null)
			{
				XmlTreeSerializer.Read<GameAncillary>(gameElement.Element(ancillary.GetType().Name), ancillary);
			}
		}
		ColonizedStarSystemRepository colonizedStarSystemRepository = Services.GetService<IColonizedStarSystemRepositoryService>() as ColonizedStarSystemRepository;
		XElement colonizedStarSystemsElement = gameElement.Element("ColonizedStarSystemRepository");
		if (colonizedStarSystemRepository != null && colonizedStarSystemsElement != null)
		{
			XmlTreeSerializer.Read<ColonizedStarSystemRepository>(colonizedStarSystemsElement, colonizedStarSystemRepository);
		}
		Diagnostics.Log("Saved game '{0}' read: turn {1}.", service.GameSaveDescriptor.Title, game.Turn);
		return true;
	}

	public void SaveGame(string title, string fileName, GameSaveOptions options, Action<string> onSaved, Action<Exception> onFailed)
	{
		string directory = ((options & GameSaveOptions.SaveInTempFolder) != GameSaveOptions.None) ? Cyrotor.Unity.Framework.Application.TempDirectory : GameApplication.CurrentGameSaveDirectory;
		string path = GameSerializationService.GetSavePath(directory, fileName);
		try
		{
			IGameService gameService = Services.GetService<IGameService>();
			Game game = (gameService != null) ? gameService.Game as Game : null;
			if (game == null)
			{
				throw new InvalidOperationException("There is no game to save.");
			}
			XElement save = new XElement("GameSave", new XAttribute("Title", title ?? string.Empty), new XAttribute("Turn", game.Turn), new XAttribute("Date", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)));
			ISessionService sessionService = Services.GetService<ISessionService>();
			save.Add(GameSerializationService.WriteLobby(sessionService.Session, game));
			XElement gameElement = new XElement("Game", new XAttribute("Turn", game.Turn));
			for (int index = 0; index < game.Empires.Length; index++)
			{
				gameElement.Add(new XElement("Empire", new XAttribute("Index", index), XmlTreeSerializer.Write<Empire>("Empire", game.Empires[index])));
			}
			for (int index = 0; index < game.Galaxy.GameNodes.Length; index++)
			{
				gameElement.Add(new XElement("Node", new XAttribute("Index", index), XmlTreeSerializer.Write<GameNode>("Node", game.Galaxy.GameNodes[index])));
			}
			ColonizedStarSystemRepository colonizedStarSystemRepository = Services.GetService<IColonizedStarSystemRepositoryService>() as ColonizedStarSystemRepository;
			if (colonizedStarSystemRepository != null)
			{
				gameElement.Add(XmlTreeSerializer.Write<ColonizedStarSystemRepository>("ColonizedStarSystemRepository", colonizedStarSystemRepository));
			}
			gameElement.Add(XmlTreeSerializer.Write<ShipDesignRepository>("ShipDesignRepository", Services.GetService<IShipDesignRepositoryService>() as ShipDesignRepository));
			gameElement.Add(XmlTreeSerializer.Write<PiratesManager>("PiratesManager", Services.GetService<IPiratesManagementService>() as PiratesManager));
			gameElement.Add(XmlTreeSerializer.Write<QuestManager>("QuestManager", Services.GetService<IQuestManagementService>() as QuestManager));
			gameElement.Add(XmlTreeSerializer.Write<VictoryManager>("VictoryManager", Services.GetService<IVictoryManagementService>() as VictoryManager));
			gameElement.Add(XmlTreeSerializer.Write<GuiNotificationManager>("GuiNotificationManager", Services.GetService<IGuiNotificationService>() as GuiNotificationManager));
			foreach (GameAncillary ancillary in GameSerializationService.GetDiplomacyAndMinigames())
			{
				gameElement.Add(XmlTreeSerializer.Write<GameAncillary>(ancillary.GetType().Name, ancillary));
			}
			save.Add(gameElement);
			using (FileStream stream = File.Create(path))
			{
				using (GZipOutputStream gzip = new GZipOutputStream(stream))
				{
					save.Save(gzip);
				}
			}
			this.GameSaveDescriptor = new GameSaveDescriptor(path, title);
			Diagnostics.Log("Game saved @ '{0}' (title '{1}', turn {2}).", path, title, game.Turn);
		}
		catch (Exception exception)
		{
			if (onFailed != null)
			{
				onFailed(exception);
			}
			return;
		}
		if (onSaved != null)
		{
			onSaved(path);
		}
	}

	/// <summary>
	/// Ends the game being played, if any, then opens a lobby like the saved one and launches it;
	/// the saved state is read into the game as it is made.
	/// </summary>
	public void LoadGame(GameSaveDescriptor gameSaveDescriptor)
	{
		XElement save = GameSerializationService.ReadSave(gameSaveDescriptor.SourceFileName);
		this.GameSaveDescriptor = gameSaveDescriptor;
		this.pendingSave = save;
		SessionService sessionService = Services.GetService<ISessionService>() as SessionService;
		Session current = sessionService.Session;
		if (current != null && current.GameClient != null)
		{
			// The game is left first; once its session is closed the save is opened (OpenPendingSave).
			((GameClient)current.GameClient).Disconnect(GameDisconnectionReason.ClientLeft, 0, gameSaveDescriptor, null);
			return;
		}
		this.OpenPendingSave();
	}

	/// <summary>
	/// Opens the lobby of the save being loaded, seated as it was, and has the local player ready.
	/// </summary>
	public void OpenPendingSave()
	{
		if (this.pendingSave == null)
		{
			return;
		}
		Diagnostics.Log("Loading the saved game '{0}'.", this.GameSaveDescriptor.Title);
		SessionService sessionService = Services.GetService<ISessionService>() as SessionService;
		Session session = sessionService.OpenSession(SessionMode.Single, MainMenuScreen.LocalSteamID);
		XElement lobby = this.pendingSave.Element("Lobby");
		foreach (XElement data in lobby.Elements("Data"))
		{
			session.SetLobbyData((string)data.Attribute("Key"), data.Value);
		}
		foreach (XElement slotElement in lobby.Elements("Slot"))
		{
			LobbySlot slot = session.AddSlot();
			slot.IsHuman = (bool)slotElement.Attribute("IsHuman");
			slot.ColorIndex = (int)slotElement.Attribute("ColorIndex");
			slot.FactionName = (string)slotElement.Attribute("FactionName");
			if (slot.IsHuman)
			{
				slot.SteamIDMember = session.SteamIDUser;
			}
		}
		session.LocalPlayerReady = true;
	}

	public GameSaveDescriptor RetrieveGameSaveDescriptor(string fileName)
	{
		string path = GameSerializationService.GetSavePath(GameApplication.CurrentGameSaveDirectory, fileName);
		if (!File.Exists(path))
		{
			return null;
		}
		try
		{
			XElement save = GameSerializationService.ReadSave(path);
			return new GameSaveDescriptor(path, (string)save.Attribute("Title"));
		}
		catch (Exception exception)
		{
			Diagnostics.LogWarning("'{0}' is not a saved game: {1}", path, exception.Message);
			return null;
		}
	}

	/// <summary>
	/// The number of the next save of the series "NAME N" in the directory; the series keeps the
	/// number of saves the gameplay options allow (AutosavesMax), the oldest are deleted.
	/// </summary>
	public int ProcessIncremental(string directoryPath, string fileName)
	{
		List<int> numbers = new List<int>();
		foreach (string path in Directory.GetFiles(directoryPath, fileName + " *" + GameSerializationService.SaveFileExtension))
		{
			int number;
			if (int.TryParse(Path.GetFileNameWithoutExtension(path).Substring(fileName.Length + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				numbers.Add(number);
			}
		}
		numbers.Sort();
		int next = (numbers.Count > 0) ? (numbers[numbers.Count - 1] + 1) : 1;
		int maximum = GameSerializationService.GetAutosavesMax();
		for (int index = 0; index <= numbers.Count - maximum; index++)
		{
			File.Delete(GameSerializationService.GetSavePath(directoryPath, fileName + " " + numbers[index]));
		}
		return next;
	}

	private static int GetAutosavesMax()
	{
		IGameplayOptionsService gameplayOptionsService = Services.GetService<IGameplayOptionsService>();
		if (gameplayOptionsService != null)
		{
			return Math.Max(1, gameplayOptionsService.AutosavesMax);
		}
		Cyrotor.Unity.Options.OptionTypeSliderAttribute option = (Cyrotor.Unity.Options.OptionTypeSliderAttribute)Attribute.GetCustomAttribute(typeof(IGameplayOptionsService).GetProperty("AutosavesMax"), typeof(Cyrotor.Unity.Options.OptionTypeSliderAttribute));
		return Math.Max(1, (int)option.Default);
	}

	private static GameAncillary[] GetDiplomacyAndMinigames()
	{
		return new GameAncillary[] { Services.GetService<IDiplomaticWarRepositoryService>() as GameAncillary, Services.GetService<IDiplomaticTributeService>() as GameAncillary, Services.GetService<IContextualDiplomacyService>() as GameAncillary, Services.GetService<IMinigamesManagementService>() as GameAncillary, Services.GetService<IAllianceRepositoryService>() as GameAncillary };
	}

	private static string GetSavePath(string directory, string fileName)
	{
		string path = Path.Combine(directory, fileName);
		return Path.HasExtension(path) ? path : (path + GameSerializationService.SaveFileExtension);
	}

	private static XElement ReadSave(string path)
	{
		using (FileStream stream = File.OpenRead(path))
		{
			using (GZipInputStream gzip = new GZipInputStream(stream))
			{
				return XElement.Load(gzip);
			}
		}
	}

	// The slots are written with the factions their empires play.
	private static XElement WriteLobby(Session session, Game game)
	{
		XElement lobby = new XElement("Lobby");
		foreach (KeyValuePair<string, string> data in session.LobbyDataItems)
		{
			if (data.Key != LobbyData.Ready)
			{
				lobby.Add(new XElement("Data", new XAttribute("Key", data.Key), data.Value));
			}
		}
		foreach (LobbySlot slot in session)
		{
			lobby.Add(new XElement("Slot", new XAttribute("IsHuman", slot.IsHuman), new XAttribute("ColorIndex", slot.ColorIndex), new XAttribute("FactionName", game.Empires[slot.Index].Faction.Name.ToString())));
		}
		return lobby;
	}
}
