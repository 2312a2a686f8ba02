/*
 * Shows a hero update with the hero's animated model, or the notification image when no model
 * loads, plus an inspect button. Refresh chooses between model and image, hides the inspect group
 * for heroes of other empires, and sets the button's label and tooltip according to unspent skill
 * points. OnInspectCb opens the inspection window, on the skill tree when points are available,
 * and closes the notification. OnEndHide unbinds the portrait.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class HeroUpdateNotificationWindow : NotificationWindow
	{
		public AnimatedPortraitDisplay PortraitDisplay;

		public AgeTransform InspectGroup;

		public AgeTooltip InspectButtonTooltip;

		public AgePrimitiveLabel InspectLabel;

		public AgeTransform UnspentSkillsGroup;

		public AgePrimitiveLabel UnspentSkillsValue;

		private NotificationHeroUpdate NotificationHeroUpdate
		{
			get;
			set;
		}

		public void OnAcademyCb()
		{
			Gui.GuiNotificationService.ToggleGuiNotification(base.GuiNotification, false);
			Gui.GuiService.ShowWindow<AcademyScreen>(false);
		}

		public void OnInspectCb()
		{
			// Assumes the notification's hero is set; Refresh stores NotificationHeroUpdate before
			// the button can be used.
			Gui.AssertNotNull(this.NotificationHeroUpdate.GuiHero.Hero);
			HeroInspectionModalWindow window = Gui.GuiService.GetWindow<HeroInspectionModalWindow>(true);
			window.Bind(this.NotificationHeroUpdate.GuiHero.Hero);
			Gui.GuiService.ShowWindow(window, false);
			// Opens on the skill tree only when points are available, matching the label that
			// Refresh chose.
			if (this.NotificationHeroUpdate.GuiHero.AvailableSkillPoints > 0)
			{
				window.SwitchHubMode(HeroInspectionModalWindow.HeroHubMode.SkillTree, true);
			}
			Gui.GuiNotificationService.ToggleGuiNotification(base.GuiNotification, false);
		}

		protected override void OnEndHide()
		{
			// Unbinds only a bound portrait, so hiding a window that fell back to the image does
			// nothing here.
			if (this.PortraitDisplay != null && this.PortraitDisplay.IsBinded)
			{
				this.PortraitDisplay.Unbind();
			}
			base.OnEndHide();
		}

		protected override void Refresh()
		{
			this.NotificationHeroUpdate = (base.GuiNotification as NotificationHeroUpdate);
			Gui.Assert(this.NotificationHeroUpdate != null);
			GameObject heroModel = this.NotificationHeroUpdate.GuiHero.LoadModel();
			// A loaded model replaces the notification image with the looping animated portrait;
			// otherwise the image is shown and the portrait hidden.
			if (heroModel != null)
			{
				this.NotificationImage.AgeTransform.Visible = false;
				if (this.PortraitDisplay != null)
				{
					bool loopPose = true;
					bool animated = true;
					this.PortraitDisplay.AgeTransform.Visible = true;
					this.PortraitDisplay.Bind(heroModel, this.NotificationHeroUpdate.GuiHero.Hero, loopPose, animated, null, null, null);
				}
			}
			else
			{
				this.NotificationImage.AgeTransform.Visible = true;
				if (this.PortraitDisplay != null)
				{
					this.PortraitDisplay.AgeTransform.Visible = false;
				}
			}
			base.Refresh();
			// For another empire's hero the inspect group is hidden and UnspentSkillsGroup is left
			// as it was.
			if (this.NotificationHeroUpdate.GuiHero.Hero.Empire != Gui.PlayerEmpire)
			{
				this.InspectGroup.Visible = false;
				return;
			}
			if (this.NotificationHeroUpdate.GuiHero.AvailableSkillPoints > 0)
			{
				this.InspectGroup.Visible = true;
				this.InspectLabel.Text = "%NotificationHeroLevelupAssignSkillsTitle";
				this.InspectButtonTooltip.Content = "%NotificationHeroLevelupAssignSkillsDescription";
				this.UnspentSkillsGroup.Visible = true;
				// For example, 3 available points show the text "3".
				this.UnspentSkillsValue.Text = this.NotificationHeroUpdate.GuiHero.AvailableSkillPoints.ToString();
				return;
			}
			this.InspectGroup.Visible = true;
			this.InspectLabel.Text = "%AcademyScreenInspectButtonTitle";
			this.InspectButtonTooltip.Content = "%AcademyScreenInspectButtonDescription";
			this.UnspentSkillsGroup.Visible = false;
		}
	}
