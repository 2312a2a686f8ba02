/*
 * Base of the analytics game events, written as JSON through Newtonsoft attributes: of this
 * class's members, only the id and name texts go out, and the StaticString fields, flags and
 * context are ignored. Subclasses set EventID and EventName and may override the sending flags.
 * FillCoroutine captures the current game and the active player's empire from the services, so
 * Game and Empire stay null until it has run.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using Newtonsoft.Json;

/// <summary>
/// Base of the game events reported to the analytics service: an id, a name, and the game and
/// active empire the event's fields are filled from.
/// </summary>
public class PrismGameEvent
{
	/// <summary>
	/// Both empty here, for subclasses to hide with their own values.
	/// </summary>
	public static readonly StaticString Id = StaticString.Empty;
	public static readonly StaticString Name = StaticString.Empty;

	/// <summary>
	/// Reads EventID, so a subclass needs to have set it before the event is serialized.
	/// </summary>
	[JsonProperty("eventId")]
	public string EventIdText
	{
		get
		{
			return this.EventID.ToString();
		}
	}

	[JsonProperty("eventName")]
	public string EventNameText
	{
		get
		{
			return this.EventName.ToString();
		}
	}

	[JsonIgnore]
	public StaticString EventID { get; protected set; }

	[JsonIgnore]
	public StaticString EventName { get; protected set; }

	/// <summary>
	/// By default an event is sent at once, not held until the turn ends.
	/// </summary>
	[JsonIgnore]
	public virtual bool SendAtTurnEnd
	{
		get
		{
			return false;
		}
	}

	[JsonIgnore]
	public virtual bool DestroyAfterSending
	{
		get
		{
			return true;
		}
	}

	[JsonIgnore]
	protected global::Game Game { get; private set; }

	[JsonIgnore]
	protected global::Empire Empire { get; private set; }

	public virtual IEnumerator FillCoroutine()
	{
		IGameService gameService = Services.GetService<IGameService>();
		// Game stays null when no game service is registered or its game is not a global::Game.
		this.Game = gameService != null ? gameService.Game as global::Game : null;
		IPlayerControllerRepositoryService playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>();
		// Without an active player controller, Empire keeps its previous value, null on a first
		// fill.
		if (playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null)
		{
			this.Empire = playerControllerRepository.ActivePlayerController.Empire as global::Empire;
		}

		// Finishes in one step; the coroutine form lets overrides wait across frames.
		yield break;
	}
}
