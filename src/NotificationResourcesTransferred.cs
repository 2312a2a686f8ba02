/*
 * Notification on a game node for resource transfer events, whose text and textures are all keyed
 * by the event's notification name. Bind reads that name from an EventOnResourcesTransfer, and
 * SerializeElements saves it. The title always gets the node name. The description leaves out the
 * instigator when the name is NotificationAbductionStockEmpty.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationResourcesTransferred : NotificationOnGameNode
{
	public static readonly StaticString NotificationAbductionStarted = new StaticString("NotificationAbductionStarted");

	/// <summary>
	/// Event name whose description takes only the node name, with no instigator.
	/// </summary>
	public static readonly StaticString NotificationAbductionStockEmpty = new StaticString("NotificationAbductionStockEmpty");

	/// <summary>
	/// Key for the title, description, image and icon; set by Bind or restored by serialization.
	/// </summary>
	public StaticString EventName { get; private set; }

	public NotificationResourcesTransferred()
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
		EventOnResourcesTransfer eventOnResourcesTransfer = gameEvent as EventOnResourcesTransfer;
		if (eventOnResourcesTransfer == null)
		{
			global::Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[2]
			{
				((object)this).GetType().ToString(),
				((object)gameEvent).GetType().ToString()
			});
			return false;
		}
		EventName = eventOnResourcesTransfer.NotificationEventName;
		return true;
	}

	public override string GetTitle()
	{
		return global::Gui.Localize(global::Gui.GetTitle(EventName), GameNode.LocalizedName);
	}

	public override string GetDescription()
	{
		if (EventName == NotificationAbductionStockEmpty)
		{
			return global::Gui.Localize(global::Gui.GetDescription(EventName), GameNode.LocalizedName);
		}
		// Default argument order for the description: the instigator first, then the node name.
		return global::Gui.Localize(global::Gui.GetDescription(EventName), InstigatorToString, GameNode.LocalizedName);
	}

	public override Texture2D GetImage()
	{
		// Large texture for the window image; GetIcon uses the same key at the requested size.
		return global::Gui.GetTexture(EventName, Gui.ImageSize.Large, null);
	}

	public override Texture2D GetIcon(StaticString imageSize)
	{
		return global::Gui.GetTexture(EventName, imageSize, null);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		EventName = serializer.SerializeElement<StaticString>("EventName", EventName);
	}
}
