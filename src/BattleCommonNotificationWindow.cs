/*
 * Shared base for battle notification windows, where subclasses supply the encounter, the player
 * and enemy groups and a title format through the virtual properties, which default to null and
 * empty. Refresh picks the large battle disk image by whether the encounter's orbit has any
 * related minigame objectives. It then shows a team icon and tinted circle for each side whose
 * empire belongs to a team in that minigame. The location callback moves the galaxy view to the
 * encounter.
 */
using UnityEngine;

public class BattleCommonNotificationWindow : NotificationWindow
{
	public static string MetaplotBattleLargePath = "Bitmaps/Dynamic/Battle/MetaplotBattleLarge";
	public static string DefaultBattleLargePath = "Bitmaps/Dynamic/Battle/BattleLarge";

	public Transform BattlePlayCardPrefab;

	public AgePrimitiveLabel BattleTitle;

	public BattleGroupInfoPanel LeftBattleGroupInfoPanel;

	public BattleGroupInfoPanel RightBattleGroupInfoPanel;

	public AgeTransform BattleDisk;

	public AgePrimitiveImage BattleDiskIcon;

	public BattlePowerGauge BattlePowerGauge;

	public AgeTooltip ArenaGroupTooltip;

	public AgePrimitiveLabel ArenaNameLabel;

	public AgePrimitiveImage MetaplotTeamIconLeft;

	public AgePrimitiveArc MetaplotTeamIconCircleLeft;

	public AgePrimitiveImage MetaplotTeamIconRight;

	public AgePrimitiveArc MetaplotTeamIconCircleRight;

	protected virtual Encounter Encounter { get { return null; } }

	protected virtual EncounterGroup PlayerEncounterGroup { get { return null; } }

	protected virtual EncounterGroup EnemyEncounterGroup { get { return null; } }

	protected virtual string TitleFormat { get { return string.Empty; } }

	#region Protected methods
	protected override void Refresh()
	{
		base.Refresh();

		// A battle counts as metaplot only when an encounter exists and its orbit lists at least
		// one related minigame objective; otherwise the default disk image is used.
		bool isMetaplotBattle = this.Encounter != null && this.Encounter.Orbit.RelatedMinigameObjectives.Count > 0;
		string battleDiskPath = isMetaplotBattle ? MetaplotBattleLargePath : DefaultBattleLargePath;
		this.BattleDiskIcon.Image = AgeManager.Instance.FindDynamicTexture(battleDiskPath, false, false);

		RefreshMetaplotIcon(this.PlayerEncounterGroup, this.MetaplotTeamIconLeft, this.MetaplotTeamIconCircleLeft);
		RefreshMetaplotIcon(this.EnemyEncounterGroup, this.MetaplotTeamIconRight, this.MetaplotTeamIconCircleRight);
	}

	protected void RefreshMetaplotIcon(EncounterGroup encounterGroup, AgePrimitiveImage icon, AgePrimitiveArc circle)
	{
		// Hidden first so the icon stays hidden whenever any lookup below fails.
		icon.Visible = false;

		if (this.Encounter != null && this.Encounter.Orbit.RelatedMinigameObjectives.Count > 0)
		{
			// Only the first objective's minigame is checked, and encounterGroup must be non-null
			// on this path because its leader's empire is read.
			MinigameTeam team = this.Encounter.Orbit.RelatedMinigameObjectives[0].Minigame.GetTeam(encounterGroup.Leader.Empire);
			if (team != null)
			{
				GuiMinigameTeam guiTeam = Gui.GuiWrapperProviderService.GetGuiMinigameTeam(team.Name);
				if (guiTeam != null)
				{
					icon.Visible = true;
					icon.Image = guiTeam.GetImage(Gui.ImageSize.MediumExtended);
					icon.TintColor = guiTeam.Color;
					icon.AgeTransform.AgeTooltip.Content = Gui.Localize("%NotificationBattleMetaplotTeamDescription", Gui.HighlightText(guiTeam.GetFullTitle(null, false)));
					circle.TintColor = encounterGroup.Leader.Empire.Color;
					// Modifiers are started only when not already running, so repeated refreshes
					// do not restart the circle's animation.
					if (!circle.AgeTransform.ModifiersRunning)
					{
						circle.AgeTransform.StartAllModifiers(true, false);
					}
				}
			}
		}
	}

	protected override void OnShowLocationCb(GameObject obj = null)
	{
		Encounter encounter = this.Encounter;
		// Encounters with fewer than two groups leave the view and the notification untouched.
		if (encounter != null && encounter.Groups.Length >= 2)
		{
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(encounter.Orbit.GalaxyPosition);
			// Passing false toggles the notification after the view request has been issued.
			Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
		}
	}
	#endregion
}
