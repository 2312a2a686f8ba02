/*
 * Bind maps the alliance event's type to an UpdateType and records the alliance name and the index
 * of each member empire; only the rename event also supplies an old name. The type, the names and
 * the indexes are what gets saved. The GUI empire list is rebuilt lazily from the indexes on first
 * read, and both Bind and loading reset that cache.
 */
using System.Collections.Generic;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

/// <summary>
/// Tells that an alliance was created, joined, left, renamed or destroyed, with its members at that time.
/// </summary>
public class NotificationAllianceUpdate : GuiNotification
{
	/// <summary>
	/// Plain empire indexes are kept so they can be saved and turned back into GUI empires later.
	/// </summary>
	private List<int> allianceEmpireIndexes = new List<int>();

	private List<GuiEmpire> allianceGuiEmpires;

	public NotificationAllianceUpdate()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<AllianceUpdateNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public enum UpdateTypes
	{
		None,
		Create,
		Join,
		Leave,
		Rename,
		Destroy
	}

	public NotificationAllianceUpdate.UpdateTypes UpdateType { get; private set; }

	public string AllianceName { get; private set; }

	public string OldAllianceName { get; private set; }

	public List<GuiEmpire> AllianceGuiEmpires
	{
		get
		{
			// The list is built once per bind or load; later reads return that same list.
			if (this.allianceGuiEmpires == null)
			{
				this.allianceGuiEmpires = new List<GuiEmpire>();
				for (int index = 0; index < this.allianceEmpireIndexes.Count; index++)
				{
					this.allianceGuiEmpires.Add(Gui.GuiWrapperProviderService.GetGuiEmpire(this.allianceEmpireIndexes[index]));
				}
			}
			return this.allianceGuiEmpires;
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		// The alliance stays null for any other event type, and for an event without an alliance,
		// which makes the check below fail.
		Alliance alliance = null;
		if (gameEvent is EventAllianceCreated)
		{
			this.UpdateType = NotificationAllianceUpdate.UpdateTypes.Create;
			alliance = ((EventAllianceCreated)gameEvent).Alliance;
		}
		else if (gameEvent is EventEmpireJoinedAlliance)
		{
			this.UpdateType = NotificationAllianceUpdate.UpdateTypes.Join;
			alliance = ((EventEmpireJoinedAlliance)gameEvent).Alliance;
		}
		else if (gameEvent is EventLeaveAlliance)
		{
			this.UpdateType = NotificationAllianceUpdate.UpdateTypes.Leave;
			alliance = ((EventLeaveAlliance)gameEvent).Alliance;
		}
		else if (gameEvent is EventAllianceRenamed)
		{
			this.UpdateType = NotificationAllianceUpdate.UpdateTypes.Rename;
			alliance = ((EventAllianceRenamed)gameEvent).Alliance;
			// Only a rename sets the old name; other updates leave the property as it was.
			this.OldAllianceName = ((EventAllianceRenamed)gameEvent).LocalizedName;
		}
		else if (gameEvent is EventAllianceDestroyed)
		{
			this.UpdateType = NotificationAllianceUpdate.UpdateTypes.Destroy;
			alliance = ((EventAllianceDestroyed)gameEvent).Alliance;
		}
		if (alliance == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		this.AllianceName = alliance.LocalizedName;
		// Cleared first so that a rebind does not append to the previous members.
		this.allianceEmpireIndexes.Clear();
		foreach (AllianceEmpire allianceEmpire in alliance)
		{
			this.allianceEmpireIndexes.Add(allianceEmpire.Empire.Index);
		}
		// Dropping the cached GUI empires makes the next read reflect the new indexes.
		this.allianceGuiEmpires = null;
		return true;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The update type is saved as an attribute, while the names and the indexes are saved as
		// elements below.
		this.UpdateType = serializer.SerializeAttribute<NotificationAllianceUpdate.UpdateTypes>("UpdateType", this.UpdateType);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.AllianceName = serializer.SerializeElement<string>("AllianceName", this.AllianceName);
		this.OldAllianceName = serializer.SerializeElement<string>("OldAllianceName", this.OldAllianceName);
		this.allianceEmpireIndexes = serializer.SerializeElement<int>("AllianceEmpireIndexes", this.allianceEmpireIndexes);
		this.allianceGuiEmpires = null;
	}
}
