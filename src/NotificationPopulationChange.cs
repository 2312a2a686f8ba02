/*
 * Base for stacking population notifications: every event bound to one notification adds one entry
 * to its change list, so a single window can list many changes. Bind accepts two event shapes, one
 * tied to a star system and one with only an affinity, and marks the window dirty so it redraws.
 * IsRelated accepts any event, and Clear empties the list. The list is saved element by element
 * through the nested PopulationChange type.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

/// <summary>
/// Stackable notification listing population changes: each related event adds the system and the
/// affinity of the population concerned.
/// </summary>
public abstract class NotificationPopulationChange : GuiNotification, IStackableNotification
{
	/// <summary>
	/// Grows by one entry on each successful Bind; shared across every event stacked into this
	/// notification.
	/// </summary>
	private List<PopulationChange> populationChanges = new List<PopulationChange>();

	protected NotificationPopulationChange()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<PopulationChangeNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public List<PopulationChange> PopulationChanges
	{
		get
		{
			return this.populationChanges;
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		// The star-system form is tried first, so an event that is both types takes that branch.
		EventOnPopulationStarSystem eventOnPopulationStarSystem = gameEvent as EventOnPopulationStarSystem;
		EventOnPopulation eventOnPopulation = gameEvent as EventOnPopulation;
		if (eventOnPopulationStarSystem != null)
		{
			// A null system gives a Zero GUID and a null population gives an empty affinity; the
			// entry is still added.
			GameEntityGUID starSystemGuid = (eventOnPopulationStarSystem.ColonizedStarSystem != null) ? eventOnPopulationStarSystem.ColonizedStarSystem.GUID : GameEntityGUID.Zero;
			StaticString affinity = (eventOnPopulationStarSystem.PopulationStarSystem != null) ? eventOnPopulationStarSystem.PopulationStarSystem.Affinity : StaticString.Empty;
			this.populationChanges.Add(new PopulationChange(starSystemGuid, affinity));
		}
		else if (eventOnPopulation != null)
		{
			// Plain population events have no system, so the GUID is Zero.
			this.populationChanges.Add(new PopulationChange(GameEntityGUID.Zero, eventOnPopulation.Affinity));
		}
		else
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		// Set after the list changes so the window shows the new entry; the error path returns
		// before this.
		this.NotificationWindow.Dirty = true;
		return true;
	}

	/// <summary>
	/// Every event counts as related, so any population event stacks onto this notification.
	/// </summary>
	public bool IsRelated(GameEvent gameEvent)
	{
		return true;
	}

	public void Clear()
	{
		this.populationChanges.Clear();
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Saved as a list of PopulationChange elements; on load the list read here replaces the
		// current one.
		this.populationChanges = serializer.SerializeElement<PopulationChange>("PopulationChanges", this.populationChanges, "PopulationChange");
	}

	/// <summary>
	/// One listed change: a star system GUID, Zero when none, and a population affinity.
	/// </summary>
	public class PopulationChange : ISerializable
	{
		/// <summary>
		/// Parameterless form gives Zero and empty defaults before serialization fills the values
		/// in.
		/// </summary>
		public PopulationChange()
		{
			this.StarSystemGUID = GameEntityGUID.Zero;
			this.PopulationAffinity = StaticString.Empty;
		}

		public PopulationChange(GameEntityGUID starSystemGuid, StaticString populationAffinity)
		{
			this.StarSystemGUID = starSystemGuid;
			this.PopulationAffinity = populationAffinity;
		}

		public GameEntityGUID StarSystemGUID { get; private set; }

		public StaticString PopulationAffinity { get; private set; }

		/// <summary>
		/// Both values are stored as elements, so there are no attributes to write.
		/// </summary>
		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			this.StarSystemGUID = serializer.SerializeElement<GameEntityGUID>("StarSystemGUID", this.StarSystemGUID);
			this.PopulationAffinity = serializer.SerializeElement<StaticString>("PopulationAffinity", this.PopulationAffinity);
		}
	}
}
