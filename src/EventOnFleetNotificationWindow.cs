/*
 * Adds a focus button to a simple description notification about a fleet; the button is visible
 * only while the notification's fleet exists and is not destroyed. Clicking it moves the galaxy
 * view to the fleet's position and then toggles the notification.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

/// <summary>
/// Represents a <see cref="SimpleDescriptionNotificationWindow"/> including a focus button
/// </summary>
[OptionalRegisteredGuiElement]
public class EventOnFleetNotificationWindow : SimpleDescriptionNotificationWindow
{
    public AgeControlButton FocusButton;

    public IEventOnFleet NotificationOnFleet
    {
        get
        {
            return this.GuiNotification as IEventOnFleet;
        }
    }

    public Fleet Fleet
    {
        get
        {
            return this.NotificationOnFleet.Fleet;
        }
    }

    protected override void Refresh()
    {
        base.Refresh();

        this.FocusButton.AgeTransform.Visible = this.Fleet != null && !(this.Fleet.IsDestroyed);
    }

    // callback
    private void OnClickFocusCb(UnityEngine.GameObject obj = null)
    {
        // The view moves only when a fleet is set, while the notification is toggled in every
        // case, after any camera request.
        if (this.Fleet != null)
        {
            GalaxyEntity galaxyEntity = GalaxyEntity.GetGalaxyEntity(this.Fleet);
            Gui.AssertNotNull(galaxyEntity);

            // Focus fleet.
            Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(galaxyEntity.transform.position);
        }

        // Close notification panel.
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification);
    }
}
