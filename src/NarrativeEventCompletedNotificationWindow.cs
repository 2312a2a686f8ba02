/*
 * Shows the effects of a completed narrative event: each start action preview of the current
 * step's own objective set becomes a GUI string, these are joined into one text, and the quest
 * localizes the result into EffectsLabel.
 */
using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;


public class NarrativeEventCompletedNotificationWindow : NotificationWindow
{
	#region Properties

    public AgePrimitiveLabel EffectsLabel;

	#endregion

	#region Class variables

    NotificationNarrativeEventCompleted notifEventCompleted;

	#endregion


	#region Properties

	/// <summary>
	/// Re-casts GuiNotification on every read, asserts it is non-null and caches it in
	/// notifEventCompleted.
	/// </summary>
	public NotificationNarrativeEventCompleted NotifNarrativeEventCompleted
	{
		get
		{
			notifEventCompleted = GuiNotification as NotificationNarrativeEventCompleted;
			Game.AssertNotNull(notifEventCompleted);
			return notifEventCompleted;
		}
	}

	#endregion

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
        
        QuestStep questStep = NotifNarrativeEventCompleted.Quest.GetCurrentStep();
        QuestObjectiveSet objectiveSet = questStep.GetOwnObjectiveSet();
        string objectiveString = string.Empty;
        bool first = true;

		// A newline goes before every entry but the first, so the text has no leading or trailing
		// line break.
		foreach (QuestActionDescription actionDescription in objectiveSet.StartActionsPreview)
		{
            if (first == false)
            {
                objectiveString = objectiveString + "\n";
            }
            else
                first = false;

            objectiveString = objectiveString + actionDescription.ToGuiString(false);
		}
        EffectsLabel.Text = NotifNarrativeEventCompleted.Quest.Localize(objectiveString);
	}
}
