/*
 * Simple description window whose callback closes the notification and opens the population
 * window. It also exposes a settable affinity property.
 */
#region

using Cyrotor;
using Cyrotor.Unity.Gui;

#endregion

public class PopulationCollectionThresholdReachedNotificationWindow : SimpleDescriptionNotificationWindow
{
    public PopulationCollectionThresholdReachedNotificationWindow() {}

    public StaticString PopulationAffinity
    {
        get; set;
    }

    private void OnPopulationScreenCb()
    {
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
        Gui.GuiService.ShowWindow<PopulationModalWindow>(false);
    }
}
