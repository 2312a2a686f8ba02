/*
 * Shows the end of a deed in its own window and records who won it. Bind takes the quest and
 * empire from an EventDeedCompleted and stores the instigator as an empire index rather than a
 * reference. The Winner getter turns that index back into a GUI empire on each call, so it works
 * the same before and after a save is loaded.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

/// <summary>
/// Tells that a deed of the empire ended, completed or failed. The winner of a failed deed is the
/// event's instigator, when the event names one.
/// </summary>
public class NotificationDeedCompleted : NotificationQuest
{
	/// <summary>
	/// Index into the game's empire array; -1 means no winner was named.
	/// </summary>
	private int winnerIndex = -1;

	public NotificationDeedCompleted()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<DeedCompletedNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	/// <summary>
	/// Looked up every time; no game, a negative index or one past the array end all give null.
	/// </summary>
	public GuiEmpire Winner
	{
		get
		{
			Empire winnerEmpire = null;
			IGameService gameService = Services.GetService<IGameService>();
			Game game = (gameService != null) ? gameService.Game as Game : null;
			if (game != null && this.winnerIndex >= 0 && this.winnerIndex < game.Empires.Length)
			{
				winnerEmpire = game.Empires[this.winnerIndex];
			}
			return (winnerEmpire != null) ? Gui.GuiWrapperProviderService.GetGuiEmpire(winnerEmpire) : null;
		}
	}

	public float WonderRefundAmount { get; private set; }

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventDeedCompleted eventDeedCompleted = gameEvent as EventDeedCompleted;
		if (eventDeedCompleted == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		// The quest and empire setters also record the quest GUID and empire index, so both
		// survive serialization.
		this.Quest = eventDeedCompleted.Quest;
		this.Empire = eventDeedCompleted.Empire as Empire;
		Empire instigator = eventDeedCompleted.Instigator as Empire;
		// An event whose instigator is null or not an Empire leaves no winner.
		this.winnerIndex = (instigator != null) ? instigator.Index : -1;
		// Reset to zero on every bind; only a loaded save sets another value.
		this.WonderRefundAmount = 0f;
		return true;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The index is saved instead of the empire, so Winner can be rebuilt after loading.
		this.winnerIndex = serializer.SerializeElement<int>("WinnerIndex", this.winnerIndex);
		this.WonderRefundAmount = serializer.SerializeElement<float>("WonderRefundAmount", this.WonderRefundAmount);
	}
}
