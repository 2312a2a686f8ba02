/*
 * Simple description window for a destroyed planet whose replay button closes the notification and
 * replays the destruction in the galaxy view, using the first ship in the destroyer fleet that can
 * destroy planets.
 */
#region

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

#endregion

public class PlanetDestroyedNotificationWindow : SimpleDescriptionNotificationWindow
{
    public AgeControlButton ReplayDestructionButton;

    public PlanetDestroyedNotificationWindow() {}

    public INotificationOnFleet NotificationOnFleet { get { return this.GuiNotification as INotificationOnFleet; } }
    public Fleet Fleet { get { return this.NotificationOnFleet.Fleet; } }

    private void OnClickReplayDestructionCb(GameObject obj = null)
    {
        // The notification is toggled with false before the replay starts.
        var n = this.GuiNotification as NotificationPlanetDestroyed;
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);

        var destroyedPlanet = n.DestroyedPlanet;
        var destroyerFleet = n.DestroyerFleet;
        Ship destroyer = null;
        // Takes the first ship that can destroy planets; destroyer stays null if none can.
        for (int i = 0, count = destroyerFleet.ShipsCount; i < count; i++)
        {
            var ship = destroyerFleet.Ships[i];
            if (ship.CanDestroyPlanets())
            {
                destroyer = ship;
                break;
            }
        }

        var viewService = Services.GetService<IViewService>();
        if (viewService != null)
        {
            var galaxyView = viewService.CurrentView as GalaxyView;
            var entityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();

            GameObject entity;
            // The replay runs only when the planet's galaxy entity is found by GUID.
            if (entityFactoryService != null && entityFactoryService.TryGetValue(destroyedPlanet.GUID, out entity))
            {
                var galaxyPlanet = entity.GetComponent<GalaxyPlanet>();
                galaxyView.PlayPlanetDestruction(galaxyPlanet, destroyer);
            }
        }
    }
}
