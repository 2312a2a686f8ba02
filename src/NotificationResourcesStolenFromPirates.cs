/*
 * Notification on a game node reporting resources stolen from pirates, with an amount for each
 * resource. Bind copies the resource dictionary from an EventResourcesStolenFromPirates, and
 * SerializeElements stores it. GetDescription formats the dictionary once into a cached string. It
 * passes that string to the localized description together with the node name and the instigator.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using System.Text;

public class NotificationResourcesStolenFromPirates : NotificationOnGameNode
{
	/// <summary>
	/// Built on the first GetDescription call and reused afterwards, even if Resources is later
	/// replaced.
	/// </summary>
	private string formattedResources;

	public Dictionary<StaticString, float> Resources { get; private set; }

	public NotificationResourcesStolenFromPirates()
		: base()
	{
		NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventResourcesStolenFromPirates eventResourcesStolenFromPirates = gameEvent as EventResourcesStolenFromPirates;
		if (eventResourcesStolenFromPirates == null)
		{
			global::Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[2]
			{
				((object)this).GetType().ToString(),
				((object)gameEvent).GetType().ToString()
			});
			return false;
		}
		Resources = eventResourcesStolenFromPirates.Resources;
		return true;
	}

	public override string GetDescription()
	{
		if (formattedResources == null)
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<StaticString, float> resource in Resources)
			{
				// Entries are joined by single spaces, each written as amount then symbol, giving
				// "<amount1><symbol1> <amount2><symbol2>" for two entries; an empty dictionary
				// gives an empty string.
				if (sb.Length > 0)
				{
					sb.AppendFormat(" {0}{1}", global::Gui.FormatAmount(resource.Value, false, true, false), global::Gui.GetSymbolString(resource.Key, true, false));
				}
				else
				{
					sb.AppendFormat("{0}{1}", global::Gui.FormatAmount(resource.Value, false, true, false), global::Gui.GetSymbolString(resource.Key, true, false));
				}
			}
			formattedResources = sb.ToString();
		}
		StaticString raw = GetRawDescription();
		return global::Gui.Localize(raw, global::Gui.HighlightText(GameNode.LocalizedName), InstigatorToString, formattedResources);
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		Resources = serializer.SerializeElement<StaticString, float>("Resources", Resources);
	}
}
