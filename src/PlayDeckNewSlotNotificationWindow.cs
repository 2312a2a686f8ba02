/*
 * Simple description window whose callback opens the play card deck window.
 */
#region

using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

public class PlayDeckNewSlotNotificationWindow : SimpleDescriptionNotificationWindow
{
    public PlayDeckNewSlotNotificationWindow() {}

    private void OnOpenDeckPanelCb(GameObject obj = null)
    {
        Gui.GuiService.ShowWindow<PlayCardDeckModalWindow>(false);
    }
}
