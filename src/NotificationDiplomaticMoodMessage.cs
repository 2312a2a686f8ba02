/*
 * Shows a mood message from another empire in the diplomatic interaction window. Bind keeps the
 * instigating empire and the message ID as a string. Only the empire's index and the message are
 * serialized, and OtherEmpire is resolved from the game's empire list by that index on first
 * access after loading.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Event;


public class NotificationDiplomaticMoodMessage : GuiNotification
{
	#region *** Properties ***

	private Empire privateOtherEmpire;
	private int otherEmpireIndex;
	
	public Empire OtherEmpire
	{
		get
		{
			// Resolves by position in the game's Empires list, so the stored index must be a valid
			// list position.
			if (this.privateOtherEmpire == null)
			{
				IGameService gameService = Services.GetService<IGameService>();
				Game game = gameService.Game as Game;
				this.privateOtherEmpire = game.Empires[this.otherEmpireIndex];
			}
			return this.privateOtherEmpire;
		}
		private set
		{
			this.privateOtherEmpire = value;
			// A null instigator leaves the index unchanged, which is 0 on a new notification.
			if (value != null)
			{
				this.otherEmpireIndex = value.Index;
			}
		}
	}

	public string MoodMessage { get; private set; }

	#endregion
	

	public NotificationDiplomaticMoodMessage()
		: base()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<DiplomaticInteractionNotificationWindow>(creates: true);
	}


	#region *** Bind ***

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventDiplomaticMoodMessage moodTokenEvent = gameEvent as EventDiplomaticMoodMessage;
		if (moodTokenEvent == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		this.OtherEmpire = moodTokenEvent.Instigator as Empire;
		// The message ID is cast to string so it can be serialized as a plain element.
		this.MoodMessage = (string)moodTokenEvent.MoodMessageID;
		
		return true;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// ------ Base --------
		base.SerializeElements(serializer, versionProvider);

		// ------ Notification -----
		this.otherEmpireIndex = serializer.SerializeElement<int>("OtherEmpireIndex", this.otherEmpireIndex);
		this.MoodMessage = serializer.SerializeElement<string>("MoodMessage", this.MoodMessage);
	}
	#endregion
}
