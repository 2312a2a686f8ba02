/*
 * Declares a notification window with an empty body that adds nothing to NotificationWindow.
 */
using UnityEngine;
using Cyrotor;

public class GroundBattleOutcomeAppliedNotificationWindow : NotificationWindow
{
}
