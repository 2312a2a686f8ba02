/*
 * Shows the start of a metaplot: localized lore and effects text, and the leader names of the
 * team's empires. On the first show the lore is typed out by the typewriter modifier; later shows
 * display the whole lore text at once.
 */
using Cyrotor;
using UnityEngine;

public class MetaplotBegunNotificationWindow : NotificationWindow
	{
		public AgePrimitiveLabel LoreDescriptionLabel;

		public AgePrimitiveLabel EffectsDescriptionLabel;

		public AgePrimitiveLabel TeamCompositionDescriptionLabel;

		private AgeModifierTypewriter loreModifier;

		private NotificationMetaplotBegun NotificationMetaplotBegun
		{
			get;
			set;
		}

		protected override void Awake()
		{
			base.Awake();
			// Cached once in Awake because OnBeginShow relies on this component for every show.
			this.loreModifier = this.LoreDescriptionLabel.GetComponent<AgeModifierTypewriter>();
		}

		protected override void OnBeginShow(bool instant)
		{
			base.OnBeginShow(instant);
			this.NotificationMetaplotBegun = (this.GuiNotification as NotificationMetaplotBegun);
			// A mismatched notification triggers the assert and leaves the labels untouched.
			if (this.NotificationMetaplotBegun == null)
			{
				Gui.AssertNotNull(this.NotificationMetaplotBegun);
				return;
			}
			this.LoreDescriptionLabel.Text = Gui.Localize(this.NotificationMetaplotBegun.GetLoreDescription());
			this.EffectsDescriptionLabel.Text = Gui.Localize(this.NotificationMetaplotBegun.GetEffectsDescription());
			GuiMinigameTeam guiMinigameTeam = Gui.GuiWrapperProviderService.GetGuiMinigameTeam(this.NotificationMetaplotBegun.TeamName);
			string text = string.Empty;
			for (int i = 0; i < guiMinigameTeam.GuiEmpires.Count; i++)
			{
				// The four-space separator goes only between names; for example, three leaders
				// give "A    B    C".
				if (!string.IsNullOrEmpty(text))
				{
					text += "    ";
				}
				text += guiMinigameTeam.GuiEmpires[i].GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
			}
			this.TeamCompositionDescriptionLabel.Text = text;
			// The typewriter animation runs on the first show only, starting at character 0 with
			// the speed value 50.
			if (this.FirstShow)
			{
				this.loreModifier.SetupModifier(this.LoreDescriptionLabel.Text, 0, 50f);
				return;
			}
			// Later shows jump the typewriter to its end and reset the label's line and character
			// cursors to -1, then recompute the text so it appears complete.
			this.loreModifier.GetComponent<AgeModifierTypewriter>().ResetToEnd();
			this.LoreDescriptionLabel.CurrentLine = -1;
			this.LoreDescriptionLabel.CurrentCharInLine = -1;
			this.LoreDescriptionLabel.ComputeText();
		}
	}
