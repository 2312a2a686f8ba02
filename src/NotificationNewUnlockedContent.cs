/*
 * Announces content that has just been unlocked. Bind keeps only the content name from
 * EventNewUnlockedContent, and that name is serialized as an element. GetDescription resolves the
 * name to a ContentGuiElement and localizes its description, so only the name has to survive a
 * reload.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class NotificationNewUnlockedContent : GuiNotification
{
    public NotificationNewUnlockedContent()
    {
        NotificationWindow = Gui.GuiService.GetWindow<NewUnlockedContentNotificationWindow>(true);
        Gui.AssertNotNull(NotificationWindow);
    }

    public string UnlockedContentName { get; private set; }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventNewUnlockedContent eventNewUnlockedContent = gameEvent as EventNewUnlockedContent;
        if (eventNewUnlockedContent == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        // The name is taken directly from the event's UnlockedContentName.
        UnlockedContentName = eventNewUnlockedContent.UnlockedContentName;
        return true;
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        UnlockedContentName = serializer.SerializeElement<string>("UnlockedContentName", UnlockedContentName);
    }

    public override string GetDescription()
    {
        // A name with no GUI element, or with one that is not a ContentGuiElement, leaves
        // contentGuiElement null.
        ContentGuiElement contentGuiElement = Gui.GetGuiElement(UnlockedContentName) as ContentGuiElement;
        return Gui.Localize(contentGuiElement.ContentDescription, new object[0]);
    }
}
