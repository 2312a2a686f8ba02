/*
 * Shows the faction-switch notification and, when the player's current faction name differs from
 * its initial one, reveals a new-population group that waits for the description animation to
 * finish. Load measures that wait from the description's first modifier set, and Refresh copies it
 * into the start delay of every item in the group's modifier set, so Load has to run before
 * Refresh for the delay to be meaningful.
 */
using System.Collections;
using UnityEngine;

public class FactionSwitchedNotificationWindow : NotificationWindow
{
	private NotificationFactionSwitched NotificationFactionSwitched { get; set; }

    public AgeTransform NewPopulationGroup;
    public AgeModifierSet NewPopulationGroupModifierSet;
    public AgePrimitiveLabel PopulationLabel;

    protected override IEnumerator Load()
	{
		yield return base.Load();

        AgeModifierSet modifierSet = NotificationDescription.AgeTransform.AgeFirstModifierSet;
        // Only item zero is read, so an empty ModifierItems array throws here; example: duration
        // 0.5 plus start delay 0.25 gives a delay of 0.75.
        itemDelay = modifierSet.ModifierItems[0].Duration + modifierSet.ModifierItems[0].StartDelay;
	}

    protected override void Refresh()
    {
        base.Refresh();

        this.NotificationFactionSwitched = this.GuiNotification as NotificationFactionSwitched;
        Gui.AssertNotNull(this.NotificationFactionSwitched);

        if (Gui.PlayerEmpire.Faction.Name != Gui.PlayerEmpire.InitialFactionName)
        {
            NewPopulationGroup.Visible = true;
            for (int i = 0; i < NewPopulationGroupModifierSet.ModifierItems.Length; i++)
            {
                NewPopulationGroupModifierSet.ModifierItems[i].StartDelay = itemDelay;
            }

            PopulationLabel.Text = this.NotificationFactionSwitched.MajorGuiPopulation.GetFullTitle(true, true);
            PopulationLabel.AgeTransform.AgeTooltip.Target = this.NotificationFactionSwitched.MajorGuiPopulation;
        }
        else
        {
            NewPopulationGroup.Visible = false;
        }
    }

    private float itemDelay;
}
