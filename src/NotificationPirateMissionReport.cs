/*
 * Records the outcome of a pirate attack mission on a node so it can be shown in its own window
 * and kept in saves. Bind reads an EventPirateMissionReport and copies from its attack action the
 * ending cause, ship counts, blockade turns and leeched resources. Every value is stored on the
 * notification itself and saved through SerializeElements, so nothing depends on the action still
 * existing later.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

/// <summary>
/// Report of a pirate attack mission on a node. The cause names how the mission ended as the
/// attack action tells it; the counts and leeched amounts hold what was recorded for the mission.
/// </summary>
public class NotificationPirateMissionReport : NotificationOnGameNode
{
	/// <summary>
	/// The three ending causes are compared by value against InterruptionCause by whatever displays
	/// the report.
	/// </summary>
	public static readonly StaticString CauseInterrupted = new StaticString("Interrupted");

	public static readonly StaticString CauseBountyPaid = new StaticString("BountyPaid");

	public static readonly StaticString CauseEnded = new StaticString("Ended");

	/// <summary>
	/// Resources leeched during the mission, keyed by resource name.
	/// </summary>
	private Dictionary<StaticString, float> rawLeechedResources = new Dictionary<StaticString, float>();

	/// <summary>
	/// Bind never fills this; its content changes only through SerializeElements.
	/// </summary>
	private Dictionary<StaticString, float> playerLeechedResources = new Dictionary<StaticString, float>();

	public NotificationPirateMissionReport()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<PirateMissionReportNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
		// Default cause, kept when the event carries no pirate action.
		this.InterruptionCause = CauseEnded;
	}

	public StaticString InterruptionCause { get; private set; }

	public int DestroyedShipsCount { get; private set; }

	public int DamagedShipsCount { get; private set; }

	public int TurnsSpentBlockading { get; private set; }

	public Dictionary<StaticString, float> RawLeechedResources
	{
		get
		{
			return this.rawLeechedResources;
		}
	}

	public Dictionary<StaticString, float> PlayerLeechedResources
	{
		get
		{
			return this.playerLeechedResources;
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventPirateMissionReport eventPirateMissionReport = gameEvent as EventPirateMissionReport;
		if (eventPirateMissionReport == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		// With a null action Bind still succeeds, leaving the cause, counts and resources as they
		// were before.
		AttackSystemPirateDiplomaticAction pirateAction = eventPirateMissionReport.PirateAction;
		if (pirateAction != null)
		{
			// A paid bounty interrupts the mark too: it is told as paid.
			if (pirateAction.BountyPaid)
			{
				// Checked before HasBeenInterrupted, so an action that is both paid and
				// interrupted reports BountyPaid.
				this.InterruptionCause = CauseBountyPaid;
			}
			else if (pirateAction.HasBeenInterrupted)
			{
				this.InterruptionCause = CauseInterrupted;
			}
			else
			{
				this.InterruptionCause = CauseEnded;
			}
			AttackSystemPirateDiplomaticActionDefinition definition = pirateAction.Definition as AttackSystemPirateDiplomaticActionDefinition;
			// Turns elapsed so far: with a Duration of 10 and 3 RemainingTurns this gives 7; a
			// definition of another type gives 0.
			this.TurnsSpentBlockading = (definition != null) ? definition.Duration - pirateAction.RemainingTurns : 0;
			this.DestroyedShipsCount = pirateAction.DestroyedShipsCount;
			this.DamagedShipsCount = pirateAction.DamagedShipsCount;
			// A new dictionary is built from the action's entries, so later changes to the
			// action's dictionary do not alter the report.
			this.rawLeechedResources = new Dictionary<StaticString, float>(pirateAction.LeechedResources);
		}
		return true;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// On load each value read here replaces the one set by the constructor or by Bind.
		this.InterruptionCause = serializer.SerializeElement<StaticString>("InterruptionCause", this.InterruptionCause);
		this.DestroyedShipsCount = serializer.SerializeElement<int>("DestroyedShipsCount", this.DestroyedShipsCount);
		this.DamagedShipsCount = serializer.SerializeElement<int>("DamagedShipsCount", this.DamagedShipsCount);
		this.TurnsSpentBlockading = serializer.SerializeElement<int>("TurnsSpentBlockading", this.TurnsSpentBlockading);
		this.rawLeechedResources = serializer.SerializeElement<StaticString, float>("RawLeechedResources", this.rawLeechedResources);
		this.playerLeechedResources = serializer.SerializeElement<StaticString, float>("PlayerLeechedResources", this.playerLeechedResources);
	}
}
