/*
 * Shows a message picked by a reference key, optionally tied to a quest. Bind stores the key and
 * the quest instance ID. Load resolves the ID to the first matching quest through the quest
 * management service. When a quest is found, title and description are localized through it;
 * otherwise the plain texts for the key are used. The key also picks the image and icon.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class NotificationInformationMessage : GuiNotification
{
	private StaticString messageReference;

	private ulong questInstanceID;

	private Quest quest;

	public NotificationInformationMessage()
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
		EventInformationMessage eventInformationMessage = gameEvent as EventInformationMessage;
		Gui.AssertNotNull(eventInformationMessage);
		messageReference = eventInformationMessage.MessageReference;
		Gui.AssertNotNull(messageReference);
		questInstanceID = eventInformationMessage.QuestInstanceID;
		return true;
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		// An ID of 0 means no quest, and the lookup is skipped once a quest is cached. When no
		// quest matches, Load still succeeds and the texts fall back to the plain key; only the
		// first match is used.
		if (quest == null && questInstanceID != 0)
		{
			IQuestManagementService service = Services.GetService<IQuestManagementService>();
			Game.AssertNotNull(service);
			List<Quest> questsByInstanceId = service.GetQuestsByInstanceId(questInstanceID);
			if (questsByInstanceId != null && questsByInstanceId.Count > 0)
			{
				quest = questsByInstanceId[0];
			}
		}
		return true;
	}

	public override string GetTitle()
	{
		if (quest != null)
		{
			return quest.Localize(Gui.GetTitle(messageReference));
		}
		return Gui.GetTitle(messageReference);
	}

	public override string GetDescription()
	{
		if (quest != null)
		{
			return quest.Localize(Gui.GetDescription(messageReference));
		}
		return Gui.GetDescription(messageReference);
	}

	public override Texture2D GetImage()
	{
		return Gui.GetTexture(messageReference, Gui.ImageSize.Large);
	}

	public override Texture2D GetIcon(StaticString imageSize)
	{
		return Gui.GetTexture(messageReference, imageSize);
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The quest itself is never saved, only its ID, which Load resolves again.
		questInstanceID = serializer.SerializeAttribute("QuestInstanceID", questInstanceID);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		messageReference = serializer.SerializeElement("MessageReference", messageReference);
	}
}
