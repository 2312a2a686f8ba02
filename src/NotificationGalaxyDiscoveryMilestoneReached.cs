/*
 * Notifies that a galaxy discovery milestone was reached, carrying the milestone Ratio from the
 * event. The Ratio is used as the {0} argument of both title and description. It also picks the
 * image: the ratio is appended to the large icon path, e.g. icon path P and ratio 50 look up P50.
 * If that dynamic texture does not exist, the base image is used. Ratio is saved as an element
 * only under serialization version 1 or later; data of version 0 leaves it at 0.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using UnityEngine;

[SerializationVersion(1u)]
public class NotificationGalaxyDiscoveryMilestoneReached : GuiNotification
{
    public int Ratio { get; private set; }

    public NotificationGalaxyDiscoveryMilestoneReached()
    {
        base.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(base.NotificationWindow);

        this.AddLifeIfTurnIsPending();
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventGalaxyDiscoveryMilestoneReached eventGalaxyDiscoveryMilestoneReached = gameEvent as EventGalaxyDiscoveryMilestoneReached;
        if (eventGalaxyDiscoveryMilestoneReached == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        this.Ratio = eventGalaxyDiscoveryMilestoneReached.Ratio;
        return true;
    }

    public override string GetTitle()
    {
        return string.Format(base.GetTitle(), this.Ratio);
    }

    public override string GetDescription()
    {
        return string.Format(base.GetDescription(), this.Ratio);
    }

    public override Texture2D GetImage()
    {
        // The large icon path is suffixed with the ratio, so each milestone can have its own
        // texture.
        Texture2D texture2D2 = AgeManager.Instance.FindDynamicTexture(base.guiElement.Icons[Gui.ImageSize.Large] + this.Ratio, false, false);
        if (null != texture2D2)
        {
            return texture2D2;
        }
        return base.GetImage();
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        uint version = versionProvider.GetVersionNumber();
        // Versions below 1 skip the element, and Ratio keeps its current value.
        if (version >= 1)
        {
            this.Ratio = serializer.SerializeElement<int>("Ratio", this.Ratio);
        }
    }
}
