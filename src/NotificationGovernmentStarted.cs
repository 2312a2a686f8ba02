/*
 * Announces a new government, keeping only the name of the active government's definition from the
 * event. That name, converted through Gui.GetTitle and localized, fills the title. The description
 * uses it highlighted. The image is the large icon path suffixed with the name, with the base
 * image used when no such texture exists. The name is saved as an element; the attribute override
 * only defers to the base.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using UnityEngine;

public class NotificationGovernmentStarted : GuiNotification
{
    private string newGovernmentDefinitionName;

    public NotificationGovernmentStarted()
    {
        base.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(base.NotificationWindow);
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        // A wrong event type makes binding fail without logging an error, unlike the other
        // notifications.
        EventGovernmentStarted eventGovernmentStarted = gameEvent as EventGovernmentStarted;
        if (eventGovernmentStarted == null)
        {
            return false;
        }
        // Only the definition name is stored; the government object itself is not kept.
        this.newGovernmentDefinitionName = eventGovernmentStarted.ActiveGovernment.Definition.Name;
        return true;
    }

    public override string GetTitle()
    {
        return Gui.Localize(base.GetTitle(), new object[]
        {
            Gui.Localize(Gui.GetTitle(this.newGovernmentDefinitionName))
        });
    }

    public override string GetDescription()
    {
        return Gui.Localize(base.GetDescription(), new object[]
        {
            Gui.HighlightText(Gui.Localize(Gui.GetTitle(this.newGovernmentDefinitionName)))
        });
    }

    public override Texture2D GetImage()
    {
        Texture2D texture2D2 = AgeManager.Instance.FindDynamicTexture(base.guiElement.Icons[Gui.ImageSize.Large] + this.newGovernmentDefinitionName, false, false);
        if (null != texture2D2)
        {
            return texture2D2;
        }
        return base.GetImage();
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // The name is the only state of its own, so saving and loading it is enough to rebuild the
        // title, description and image.
        this.newGovernmentDefinitionName = serializer.SerializeElement<string>("NewGovernmentDefinitionName", this.newGovernmentDefinitionName);
    }
}
