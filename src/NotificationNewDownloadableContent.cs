/*
 * Announces newly available downloadable content. Bind stores only the content's name, and that
 * name is serialized as an element. GetDescription later looks the name up as a GUI element and
 * localizes its ContentDescription, so the text can be rebuilt after a reload without holding the
 * content object.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class NotificationNewDownloadableContent : GuiNotification
{
    public NotificationNewDownloadableContent()
    {
        NotificationWindow = Gui.GuiService.GetWindow<NewDownloadableContentNotificationWindow>(true);
        Gui.AssertNotNull(NotificationWindow);
    }

    public string DownloadableContentName { get; private set; }

    public override int Priority
    {
        get
        {
            // Fixed at -2 for every instance of this notification.
            return -2;
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventNewDownloadableContent eventNewDownloadableContent = gameEvent as EventNewDownloadableContent;
        if (eventNewDownloadableContent == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        // Only the name is kept from the event; it is the lookup key GetDescription uses.
        DownloadableContentName = eventNewDownloadableContent.DownloadableContent.Name;
        return true;
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        DownloadableContentName = serializer.SerializeElement<string>("DownloadableContentName", DownloadableContentName);
    }

    public override string GetDescription()
    {
        // The stored name must match a DownloadableContentGuiElement; any other element type makes
        // the cast give null.
        DownloadableContentGuiElement downloadableContentGuiElement = Gui.GetGuiElement(DownloadableContentName) as DownloadableContentGuiElement;
        // The empty argument array means the description is localized with no placeholders filled.
        return Gui.Localize(downloadableContentGuiElement.ContentDescription, new object[0]);
    }
}
