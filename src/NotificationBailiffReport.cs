/*
 * Bind copies the report's auction instructions into a list owned by the notification. The window
 * reads that list through Instructions, and it is saved and loaded as elements.
 */
using System.Collections.Generic;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

/// <summary>
/// Tells what the bailiff sold to cover an empire's debt.
/// </summary>
public class NotificationBailiffReport : GuiNotification
{
	private List<AuctionInstruction> instructions = new List<AuctionInstruction>();

	public NotificationBailiffReport()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<BailiffReportNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public List<AuctionInstruction> Instructions
	{
		get
		{
			return this.instructions;
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventBailiffReport eventBailiffReport = gameEvent as EventBailiffReport;
		if (eventBailiffReport == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		// A new list is made so later changes to the event's list do not reach the notification;
		// the instructions themselves are shared, and a null list gives an empty one.
		this.instructions = new List<AuctionInstruction>(eventBailiffReport.Instructions ?? new List<AuctionInstruction>());
		return true;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.instructions = serializer.SerializeElement<AuctionInstruction>("Instructions", this.instructions);
	}
}
