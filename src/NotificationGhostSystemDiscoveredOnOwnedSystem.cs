/*
 * Notification of a ghost system found on a colonized system. When a colony exists at the node, a
 * hint is appended to the description whose key depends on whether the colony belongs to the
 * player; without a colony the base text stays as it is.
 */
using Cyrotor.Unity.Framework;

public class NotificationGhostSystemDiscoveredOnOwnedSystem : NotificationOnGameNode
{
    public NotificationGhostSystemDiscoveredOnOwnedSystem()
    {
        base.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(base.NotificationWindow);
    }

    public override string GetDescription()
    {
        string text = base.GetDescription();
        IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(service);
        ColonizedStarSystem colonizedStarSystem;
        // TryGetColony is looked up by the notification's node position; if it fails, the base
        // description is returned without a hint.
        if (service.TryGetColony(this.GameNode.NodePosition, out colonizedStarSystem))
        {
            text = text + " " + Gui.Localize((colonizedStarSystem.Empire == Gui.PlayerEmpire) ? "%HowToDestroyGhostOnOwnSystemDescription" : "%HowToDestroyGhostOnOtherSystemDescription");
        }
        return text;
    }
}
