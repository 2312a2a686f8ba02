/*
 * Builds the notification for a finished quest, shown as either completed or failed. Bind accepts
 * only an EventQuestCompleted for an active participant and skips deed-category, hidden and
 * instant quests. For metaplot quests it asks Quest.FindMetaplotState and flags a video unless the
 * metaplot is still unfinished. A failed quest switches to a fixed failure title and to inverted
 * icon sizes. ShouldShowVideo hands out the video flag once, and the flag is saved from
 * serialization version 1 onward.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

[SerializationVersion(1u)]
public class NotificationQuestCompleted : NotificationQuest
{
	/// <summary>
	/// Localization key used as the title whenever the quest state is Failed.
	/// </summary>
	public static readonly StaticString QuestFailedTitleLocalization = new StaticString("%NotificationQuestFailedTitle");

	/// <summary>
	/// Set in Bind, cleared by the first ShouldShowVideo call, and persisted so a pending video
	/// survives a save.
	/// </summary>
	private bool showMetaplotVideo;

	public override StaticString NotificationItemIconSize
	{
		get
		{
			Gui.AssertNotNull(Quest);
			if (Quest.State == QuestState.Failed)
			{
				return Gui.ImageSize.SmallInverted;
			}
			return Gui.ImageSize.Small;
		}
	}

	public NotificationQuestCompleted()
		: base()
	{
		NotificationWindow = Gui.GuiService.GetWindow<QuestCompletedNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override Texture2D GetIcon(StaticString imageSize)
	{
		if (imageSize == Gui.ImageSize.Medium)
		{
			// Only the medium size is swapped, to MediumInverted for a failed quest; other sizes
			// pass through unchanged.
			return base.GetIcon((Quest.State != QuestState.Failed) ? Gui.ImageSize.Medium : Gui.ImageSize.MediumInverted);
		}
		return base.GetIcon(imageSize);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventQuestCompleted eventQuestCompleted = gameEvent as EventQuestCompleted;
		if (eventQuestCompleted == null)
		{
			global::Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[2]
			{
				((object)this).GetType().ToString(),
				((object)gameEvent).GetType().ToString()
			});
			return false;
		}
		if (!eventQuestCompleted.Quest.IsParticipantActive)
		{
			return false;
		}
		if (eventQuestCompleted.Quest.QuestDefinition.Name == QuestDefinition.CategoryDeed || eventQuestCompleted.Quest.QuestDefinition.Hidden)
		{
			return false;
		}
		if (eventQuestCompleted.Quest.QuestDefinition.IsInstant)
		{
			return false;
		}
		Quest = eventQuestCompleted.Quest;
		Empire = (eventQuestCompleted.Empire as Empire);
		Gui.AssertNotNull(Empire);
		showMetaplotVideo = false;
		if (Quest.SubCategory == QuestDefinition.SubCategoryMetaplot)
		{
            global::Quest.MetaplotState state = global::Quest.MetaplotState.Unfinished;
            bool lastStatePlayed = false;
			global::Quest.FindMetaplotState(Empire, out state, out lastStatePlayed);
			// Any metaplot state other than Unfinished triggers the video; lastStatePlayed is not
			// consulted here.
			showMetaplotVideo = (state != global::Quest.MetaplotState.Unfinished);
		}
		return true;
	}

	public override string GetTitle()
	{
		StaticString str = GetRawTitle();
		if (Quest.State == QuestState.Failed)
		{
			str = QuestFailedTitleLocalization;
		}
		// The normal and failure titles both get the localized quest type and quest title as
		// format arguments.
		return global::Gui.Localize(str, GuiQuest.LocalizedQuestType, GuiQuest.Title);
	}

	public bool ShouldShowVideo()
	{
		// Read-and-clear: a second call returns false until Bind or deserialization sets the flag
		// again.
		bool result = showMetaplotVideo;
		showMetaplotVideo = false;
		return result;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		uint versionNumber = versionProvider.GetVersionNumber();
		// Saves older than version 1 have no such attribute, so the flag keeps its current value
		// when reading them.
		if (versionNumber >= 1)
		{
			showMetaplotVideo = serializer.SerializeAttribute<bool>("ShowMetaplotVideo", showMetaplotVideo);
		}
	}
}
