/*
 * Collects cancelled laws in one notification that implements IStackableNotification. Each Bind
 * appends the event's law definition, Clear empties the list, and IsRelated returns true for any
 * event. Saves store only the law names; on read they are looked up in the LawDefinition database
 * to rebuild the list.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class NotificationLawCancelled : GuiNotification, IStackableNotification
{
	/// <summary>
	/// Grows by one law per successful Bind until Clear is called.
	/// </summary>
	public List<LawDefinition> CancelledLaws = new List<LawDefinition>();

	public NotificationLawCancelled()
	{
		NotificationWindow = Gui.GuiService.GetWindow<LawCancelledNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventLawCancelled eventLawCancelled = gameEvent as EventLawCancelled;
		if (eventLawCancelled == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		Game.AssertNotNull(CancelledLaws);
		CancelledLaws.Add(eventLawCancelled.LawDefinition);
		return true;
	}

	public bool IsRelated(GameEvent gameEvent)
	{
		return true;
	}

	public void Clear()
	{
		CancelledLaws.Clear();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The names are projected in both modes: when writing they are what gets saved, and when
		// reading the returned list replaces them.
		List<StaticString> list = Enumerable.ToList(Enumerable.Select(CancelledLaws, (LawDefinition law) => law.Name));
		list = serializer.SerializeElement("CancelledLaws", list);
		if (serializer.Mode == Serializer.SerializationMode.Read)
		{
			// Cleared before refilling, so after a read the list holds exactly the saved laws, in
			// saved order.
			CancelledLaws.Clear();
			IDatabase<LawDefinition> database = Databases.GetDatabase<LawDefinition>();
			for (int i = 0; i < list.Count; i++)
			{
				LawDefinition value = null;
				// A name missing from the database leaves value null, which the assert reports.
				database.TryGetValue(list[i], out value);
				Game.AssertNotNull(value);
				CancelledLaws.Add(value);
			}
		}
	}
}
